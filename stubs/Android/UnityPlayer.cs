// Stand-in for Unity's Android player class: currentActivity stands for the app's activity.
using UnityEngine;

namespace com.unity3d.player
{
	public class UnityPlayerActivity { }

	public static class UnityPlayer
	{
		public static AndroidJavaObject currentActivity = new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity");
	}
}
