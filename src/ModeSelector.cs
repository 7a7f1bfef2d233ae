/*
 * Runs at scene start to keep the screen awake and enable a UI canvas and a player component,
 * based on PlayerPrefs set earlier. PlayingMode 0, or any SelectedFile on googlevideo.com, uses
 * the lite UIs with MediaPlayerCtrl; mode 1 with other files uses UI or UIVR with VaRVideoPlayer.
 * The VR canvas is used when VRControl is 1 outside NormalNoVR. A player is enabled only when its
 * UI's Init returns true.
 */
using UnityEngine;

public class ModeSelector : MonoBehaviour {

	public GameObject cvr;
	public GameObject c;
	
	/// <summary>
	/// Overwrites any inspector-assigned canvases with scene objects found by name, which Start
	/// then uses.
	/// </summary>
	void Awake(){
		cvr = GameObject.Find("CanvasVR");
		c = GameObject.Find("Canvas");
	}

	void Start () {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        if (Application.loadedLevelName != "CameraCardboard")
        {
            // Unset PlayingMode defaults to 1; another value with a file outside googlevideo.com
            // matches neither block, so nothing is enabled.
            int playingMode = PlayerPrefs.GetInt("PlayingMode", 1);
            if (playingMode == 0
                        || PlayerPrefs.GetString("SelectedFile").Contains(".googlevideo.com")
					   )
            {
                //MediaPlayerCtrl
                if (PlayerPrefs.GetInt("VRControl") == 1 && Application.loadedLevelName != "NormalNoVR")
                {
                    cvr.GetComponent<UIVRLite>().enabled = true;
                    if (cvr.GetComponent<UIVRLite>().Init())
                    {
                        this.gameObject.GetComponent<MediaPlayerCtrl>().enabled = true;
                    }
                }
                else
                {
                    c.GetComponent<UILite>().enabled = true;
                    if (c.GetComponent<UILite>().Init())
                    {
                        this.gameObject.GetComponent<MediaPlayerCtrl>().enabled = true;
                    }
                }
            }

            // The googlevideo.com test keeps this block exclusive of the first, even in mode 1.
            if (playingMode == 1
                        && !PlayerPrefs.GetString("SelectedFile").Contains(".googlevideo.com")
                        )
            {
                //VaRVideoPlayer
                if (PlayerPrefs.GetInt("VRControl") == 1 && Application.loadedLevelName != "NormalNoVR")
                {
                    cvr.GetComponent<UIVR>().enabled = true;
                    if (cvr.GetComponent<UIVR>().Init())
                    {
                        this.gameObject.GetComponent<VaRVideoPlayer>().enabled = true;
                    }
                }
                else
                {
					c.GetComponent<UI>().enabled = true;
                    if (c.GetComponent<UI>().Init())
                    {
                        this.gameObject.GetComponent<VaRVideoPlayer>().enabled = true;
                    }
                }
            }
        }
        else
        {
            // CameraCardboard gets only a lite UI and no player; the NormalNoVR check and Init's
            // result are not used here.
            if (PlayerPrefs.GetInt("VRControl") == 1)
            {
                cvr.GetComponent<UIVRLite>().enabled = true;
                if (cvr.GetComponent<UIVRLite>().Init())
                {
                }
            }
            else
            {
                c.GetComponent<UILite>().enabled = true;
                if (c.GetComponent<UILite>().Init())
                {
                }
            }
        }
	}
}
