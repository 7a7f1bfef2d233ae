// Stand-ins for the video renderers: MediaPlayerCtrl (Android's movie-texture player),
// VaRVideoPlayer and VaRVLCAndroid (the VLC-based player). They draw nothing.
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour { }

public class VaRVideoPlayer : MonoBehaviour { }

public class VaRVLCAndroid : MonoBehaviour
{
	/// <summary>Stops the player.</summary>
	public void Unload() { enabled = false; }
}
