/*
 * Lets the user type or paste a web address and hands it to the next scene through PlayerPrefs
 * keys "SelectedFile" and "BrowserMode". Each button calls Click. For YouTube links, ok resolves a
 * direct stream address on a background thread through StartCoroutineAsync. Ninja.JumpToUnity then
 * returns to the main thread before PlayerPrefs are written or a scene is loaded. The task field
 * holds the running background job so that a new check can cancel the previous one. CheckURL and
 * ValidURL probe an address by extension and HTTP status, and InvalidURL shows a one-second
 * notice.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Net;
using UnityEngine.UI;
using System;
using CielaSpike;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using YoutubeExtractor;

public class UIBrowserHttp : MonoBehaviour {

	public Button back;
	public Button ok;
	public Button paste;

	public InputField urlInput;

	public GameObject loading;
	public GameObject invalidUrl;
	public GameObject checkingUrl;
	public GameObject checkingUrlIcon;

	/// <summary>
	/// Handle of the background coroutine started by StartCoroutineAsync; Click cancels it before
	/// starting another, and the checks cancel it once they are back on the Unity thread.
	/// </summary>
	private Task task;
	/// <summary>
	/// Last request created by CheckURL, kept so that it can be aborted before a new one replaces
	/// it.
	/// </summary>
	private WebRequest wr;
	/// <summary>
	/// Java VideoPlayer object whose static GetClipboardText serves the paste button, with
	/// s_ActivityContext passed as its argument; both are set in Start.
	/// </summary>
	private AndroidJavaObject m_Video;
	private AndroidJavaObject s_ActivityContext;

	private void Start()
	{
		back.onClick.AddListener (() => {
			Click (back);
		});
		ok.onClick.AddListener (() => {
			Click (ok);
		});
		paste.onClick.AddListener (() => {
			Click (paste);
		});

		// The current activity from UnityPlayer is the context used for the clipboard call, so
		// paste depends on both fields being assigned here.
		AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		if (jc != null) 
		{
			s_ActivityContext = jc.GetStatic<AndroidJavaObject>("currentActivity");
			m_Video = new AndroidJavaObject ("com.EasyMovieTexture.VideoPlayer");
		}


	}

	private void Update()
	{
		// Turns the checking icon 180 degrees per second about Z, independent of frame rate; at 60
		// fps each frame adds 3 degrees.
		RectTransform loader = this.checkingUrlIcon.GetComponent<RectTransform> ();
		loader.localEulerAngles += Vector3.forward * Time.deltaTime * 180;

		// Escape, which Unity reports for the Android back key, leaves to BrowserMode just as the
		// back button does.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Application.LoadLevel ("BrowserMode");
		}
	}

	private void Click(Button go)
	{
		if (go == back) 
		{
			Application.LoadLevel ("BrowserMode");
		}

		if (go == ok) 
		{
			// Shows the checking indicator first and cancels any earlier job, so only the newest
			// check can load a scene.
			checkingUrl.SetActive (true);
			if (task != null) 
			{
				task.Cancel ();
			}

			// Matching is case-sensitive, so "YOUTUBE.COM/watch" takes the direct path below.
			if (urlInput.text.Contains ("youtu.be/") || urlInput.text.Contains ("www.youtube") || urlInput.text.Contains ("youtube.com/")) 
			{
				this.StartCoroutineAsync (CheckYouTube (urlInput.text), out task);
			} 
			else 
			{
				// The direct path stores the text unchecked for the SelectMode scene.
				PlayerPrefs.SetString ("SelectedFile", urlInput.text);
				PlayerPrefs.SetString ("BrowserMode", "HttpBrowser");
				Application.LoadLevel ("SelectMode");
			}
		}

		if (go == paste) 
		{
			urlInput.text = m_Video.CallStatic<string>("GetClipboardText", s_ActivityContext);
		}
	}

	/// <summary>
	/// Runs on a worker thread. The loop repeats resolution only while the returned list is empty.
	/// </summary>
	private IEnumerator CheckYouTube(string url)
	{
		VideoInfo video = null;
		List<VideoInfo> videoInfos = new List<VideoInfo> ();

		while (videoInfos.Count <= 0) 
		{
			// ServicePointManager is static, so this validator is installed for the whole process
			// and applies to other HTTPS requests as well, not only this resolution.
			ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(
				MyRemoteCertificateValidationCallback);
			// The chosen entry is decrypted separately below, and only when it requires it.
			IEnumerable<VideoInfo> videos = DownloadUrlResolver.GetDownloadUrls (url, false);
			videoInfos = videos.ToList ();

			foreach (VideoInfo v in videoInfos) 
			{
				Debug.Log ("Resolution " + v.Resolution);
				Debug.Log ("VideoType " + v.VideoType);
				Debug.Log ("VideoExtension " + v.VideoExtension);
				Debug.Log ("AudioBitrate " + v.AudioBitrate);
				Debug.Log ("AudioExtension " + v.AudioExtension);
				Debug.Log ("AdaptiveType " + v.AdaptiveType);
				Debug.Log ("CanExtractAudio " + v.CanExtractAudio);
			}

			// Picks the highest resolution among entries with audio, e.g. a 1080 video-only entry
			// and a 720 entry with audio give 720; null if no entry has audio.
			video = videos
				.OrderByDescending(v => v.Resolution)
				.FirstOrDefault(info => info.AudioExtension != null);
			// continue jumps to the loop condition; the list is already non-empty, so the loop
			// ends with video null and the user sees InvalidURL.
			if (video == null) 
			{
				continue;
			}

			Debug.Log (video.Resolution);
			Debug.Log (video.AudioExtension);
				if (video.RequiresDecryption) 
				{
					DownloadUrlResolver.DecryptDownloadUrl (video);
				}
		}

		// PlayerPrefs, StartCoroutine and scene loading must run on the main thread, so execution
		// switches back before any of them.
		yield return Ninja.JumpToUnity;
		if (video == null) 
		{
			StartCoroutine (InvalidURL ());
			yield break;
		}
		task.Cancel ();
		PlayerPrefs.SetString ("SelectedFile", video.DownloadUrl);
		// The resolved title is stored under FileName for the next scene.
		PlayerPrefs.SetString ("FileName", video.Title);
		PlayerPrefs.SetString ("BrowserMode", "HttpBrowser");
		Application.LoadLevel ("SelectMode");
	}

	/// <summary>
	/// Any chain status other than RevocationStatusUnknown triggers a rebuild with online
	/// revocation checks over the whole chain, and any failed rebuild rejects the certificate. A
	/// chain whose only problem is unknown revocation status is accepted.
	/// </summary>
	public bool MyRemoteCertificateValidationCallback(System.Object sender,
		X509Certificate certificate, 
		X509Chain chain, 
		SslPolicyErrors sslPolicyErrors)
	{
		bool isOk = true;
		// A missing certificate or a certificate issued for another host is never accepted.
		if ((sslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateNotAvailable)) != 0) 
		{
			return false;
		}
		// If there are errors in the certificate chain, look at each error to determine the cause.
		if (sslPolicyErrors != SslPolicyErrors.None) 
		{
			for (int i=0; i<chain.ChainStatus.Length; i++) 
			{
				// In all other cases, return false.
				if (chain.ChainStatus [i].Status != X509ChainStatusFlags.RevocationStatusUnknown) 
				{
					chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
					chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
					// One minute for fetching revocation data.
					chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan (0, 1, 0);
					chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;

					bool chainIsValid = chain.Build ((X509Certificate2)certificate);
					if (!chainIsValid) 
					{
						isOk = false;
					}
				}
			}
		}
		return isOk;
	}

	/// <summary>
	/// Blocks the caller until the response or an exception arrives. Returns true only for a listed
	/// extension, a parsable URI and a 200 status. This list lacks ".divx", which CheckURL accepts.
	/// </summary>
	public bool ValidURL(string url)
	{

		if (url.EndsWith (".jpg", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".png", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".jpeg", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".3gp", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".asf", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".avi", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".flv", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".mkv", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".mov", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".mp4", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".mpg", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".mpeg", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".ts", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".vob", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".webm", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".wmv", StringComparison.CurrentCultureIgnoreCase)) 
		{

			Uri uri;
			if (Uri.TryCreate (url, UriKind.Absolute, out uri) || Uri.TryCreate ("http://" + url, UriKind.Absolute, out uri)) 
			{
				Debug.Log (uri.IsWellFormedOriginalString ());
				Debug.Log (uri.ToString ());
				WebRequest request = WebRequest.Create (uri);
				try 
				{
					// GetResponse throws on error statuses, so 404 or 500 reach the catch, while
					// other non-200 responses return false here.
					using (HttpWebResponse response = (HttpWebResponse)request.GetResponse ()) 
					{
						if (response.StatusCode == HttpStatusCode.OK) 
						{
							Debug.Log ("OK");
							return true;
						} 
						else 
						{
							return false;
						}
					}
				} 
				catch (Exception e) 
				{
					Debug.Log (e);
					return false;
				}
			}
			else 
			{
				return false;
			}
		} 
		else 
		{
			return false;
		}
	}

	/// <summary>
	/// Coroutine form of ValidURL meant for the worker thread; every failure branch jumps to the
	/// Unity thread before starting InvalidURL.
	/// </summary>
	private IEnumerator CheckURL(string url)
	{
		if (url.EndsWith (".jpg", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".png", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".jpeg", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".3gp", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".asf", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".avi", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".divx", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".flv", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".mkv", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".mov", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".mp4", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".mpg", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".mpeg", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".ts", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".vob", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".webm", StringComparison.CurrentCultureIgnoreCase) ||
			url.EndsWith (".wmv", StringComparison.CurrentCultureIgnoreCase)) 
		{

			Uri uri;
			if (Uri.TryCreate (url, UriKind.Absolute, out uri) || Uri.TryCreate ("http://" + url, UriKind.Absolute, out uri)) 
			{
				Debug.Log (uri.IsWellFormedOriginalString ());
				Debug.Log (uri.ToString ());

				// Abort cancels the previous request before a new one replaces it.
				if (wr != null) 
				{
					wr.Abort ();
				}
				wr = WebRequest.Create (uri);
				bool validUrl;
				try
				{
					using (HttpWebResponse response = (HttpWebResponse)wr.GetResponse()) 
					{
						if (response.StatusCode == HttpStatusCode.OK) 
						{
							validUrl = true;
						} 
						else 
						{
							validUrl = false;
							Debug.Log ("Fail");
						}
					}
				} 
				catch (Exception e)
				{
					validUrl = false;
					Debug.Log (e);
				}

				if (validUrl) 
				{
					yield return Ninja.JumpToUnity;
					// Images open CameraCardboard behind the loading overlay; every other accepted
					// extension goes to SelectMode.
					if (url.EndsWith (".jpg", StringComparison.CurrentCultureIgnoreCase) ||
						url.EndsWith (".png", StringComparison.CurrentCultureIgnoreCase) ||
						url.EndsWith (".jpeg", StringComparison.CurrentCultureIgnoreCase)) 
					{

						task.Cancel ();
						loading.SetActive (true);
						PlayerPrefs.SetString ("SelectedFile", url);
						PlayerPrefs.SetString ("BrowserMode", "HttpBrowser");
						Application.LoadLevel ("CameraCardboard");

					} 
					else 
					{
						task.Cancel ();
						PlayerPrefs.SetString ("SelectedFile", url);
						PlayerPrefs.SetString ("BrowserMode", "HttpBrowser");
						Application.LoadLevel ("SelectMode");
					}
				} 
				else 
				{
					yield return Ninja.JumpToUnity;
					StartCoroutine (InvalidURL ());
				}
			} 
			else 
			{
				yield return Ninja.JumpToUnity;
				StartCoroutine (InvalidURL ());
			}
		} else 
		{
			yield return Ninja.JumpToUnity;
			StartCoroutine (InvalidURL ());
		}
	}

	/// <summary>
	/// Hides the checking indicator and shows the invalid notice for one second, after which
	/// neither is visible.
	/// </summary>
	private IEnumerator InvalidURL()
	{
		checkingUrl.SetActive (false);
		invalidUrl.SetActive (true);
		yield return new WaitForSeconds (1);
		invalidUrl.SetActive (false);
	}

	/// <summary>
	/// Only logs focus changes; no state depends on them.
	/// </summary>
	private void OnApplicationFocus(bool focusStatus)
	{
		Debug.Log ("focus " + focusStatus);
	}
}
