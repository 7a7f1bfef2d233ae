using UnityEngine;

/// <summary>
/// Flat player interface of the lite playing mode and of images. ModeSelector enables it and starts playback only when
/// Init succeeds.
/// </summary>
public class UILite : MonoBehaviour {

	/// <summary>
	/// Initialises the interface for the chosen file; false when no file is selected.
	/// </summary>
	public bool Init(){
		return PlayerPrefs.GetString("SelectedFile") != "";
	}
}
