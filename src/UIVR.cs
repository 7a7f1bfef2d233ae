using UnityEngine;

/// <summary>
/// VR player interface of the full playing mode. ModeSelector enables it and starts playback only when
/// Init succeeds.
/// </summary>
public class UIVR : MonoBehaviour {

	/// <summary>
	/// Initialises the interface for the chosen file; false when no file is selected.
	/// </summary>
	public bool Init(){
		return PlayerPrefs.GetString("SelectedFile") != "";
	}
}
