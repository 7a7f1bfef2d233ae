/*
 * Keeps a single launcher object alive across scene loads, sets vertical sync for each scene as it
 * loads, and turns a picked URI into PlayerPrefs entries before loading a scene that reads them.
 * PickFile unloads any VaRVLCAndroid player, unescapes the URI, replaces a content: URI with a
 * path returned by an Android Java class, then routes it as a .jpg, an http: URL or anything else.
 */
using System;
using System.IO;
using UnityEngine;

public class LauncherManager : MonoBehaviour 
{
	static LauncherManager instance;
	string uri;


	/// <summary>
	/// The first instance becomes the persistent singleton; any later copy is destroyed at once, so
	/// only one survives.
	/// </summary>
	void Awake() 
	{
		if(instance) 
		{
			DestroyImmediate(gameObject);
		}
		else 
		{
			DontDestroyOnLoad(gameObject);
			instance = this;
		}
	}

	void Start()
	{
	}

	void OnLevelWasLoaded()
	{
		// Scene names containing "VR" or "Normal" sync on every vertical blank; all others on
		// every second one.
		if(Application.loadedLevelName.Contains("VR") || Application.loadedLevelName.Contains("Normal"))
		{
			QualitySettings.vSyncCount = 1;
		}else
		{
			QualitySettings.vSyncCount = 2;
		}
	}

	private void PickFile(string uri)
	{
		if(uri != null)
		{
			
			var vlcplayer = FindObjectOfType<VaRVLCAndroid>();
			if(vlcplayer != null)
				vlcplayer.Unload();
			
			uri = Uri.UnescapeDataString( uri );

			if(uri.StartsWith("content:"))
			{
				uri = URLFromContent();
			}

			// The match ignores case, so "a.JPG" also goes to CameraCardboard.
			if(uri.EndsWith(".jpg",StringComparison.OrdinalIgnoreCase))
			{
				// Drops the first six characters before storing the path.
				uri = uri.Substring(6, uri.Length - 6);
				PlayerPrefs.SetString("SelectedFile",  uri);
				PlayerPrefs.SetString("BrowserMode",  "Gallery");
				Application.LoadLevel("CameraCardboard");
			}
			else if(uri.StartsWith("http:"))
			{
				PlayerPrefs.SetString("FileName", Path.GetFileName(uri));
				PlayerPrefs.SetString("CurrentNetworkDir", uri.Substring(0, uri.LastIndexOf('/') + 1));
				Debug.Log("http uri " + PlayerPrefs.GetString("CurrentNetworkDir"));
				PlayerPrefs.SetString("SelectedFile", uri);
				PlayerPrefs.SetString("BrowserMode",  "Gallery");
				Application.LoadLevel("SelectMode");
			}else
			{//Can be content.
				PlayerPrefs.SetString("FileName", Path.GetFileName(uri));
				PlayerPrefs.SetString("SelectedFile", "file://" + uri);
				PlayerPrefs.SetString("BrowserMode",  "Gallery");
				Application.LoadLevel("SelectMode");
			}
		}
	}

    public static string URLFromContent()
    {
        string url = "";
        using (AndroidJavaClass jc = new AndroidJavaClass("com.quaberen.androidlauncher.Launcher"))
        {
            url = jc.CallStatic<string>("URLFromContent");

        }

        return url;
    }
}
