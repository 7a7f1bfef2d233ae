// Stand-in for the movie-texture plug-in's Android class: the device clipboard, set by the host.
using UnityEngine;

namespace com.EasyMovieTexture
{
	public static class VideoPlayer
	{
		public static string clipboard = "";

		public static string GetClipboardText(AndroidJavaObject activity) { return clipboard; }
	}
}
