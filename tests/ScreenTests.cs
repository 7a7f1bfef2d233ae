/*
 * Drives the app's scenes through text commands sent to Program.Command, then checks PlayerPrefs,
 * the loaded level, enabled components and captured console output. Before each test the
 * constructor calls Player.Quit and clears PlayerPrefs, so no test sees another's state. Run, Get,
 * X and Until are shorthand over the engine, and Until advances frames while the test waits on
 * asynchronous work. Serve starts a local HTTP server on a background thread, and ServeYouTube
 * uses it to hand the scripts a sample watch page through YOUTUBE_URL.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using PerformanceMT;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The scripts share the engine's static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each job driven as the example's commands drive it, from a fresh engine.</summary>
public class ScreenTests
{
	/// <summary>
	/// Collects everything written to the console. Assertions use Contains on the whole accumulated
	/// text, so a match can come from any earlier command in the same test.
	/// </summary>
	readonly StringWriter output = new StringWriter();

	/// <summary>
	/// xUnit builds a new instance for every fact, so this reset runs before each test.
	/// </summary>
	public ScreenTests()
	{
		Player.Quit();
		PlayerPrefs.DeleteAll();
		// Console.SetOut is process-wide, which is only sound because parallel runs are disabled
		// above.
		Console.SetOut(output);
	}

	/// <summary>
	/// Commands run in the order given, each through the same entry point the example uses.
	/// </summary>
	static void Run(params string[] commands) { foreach (var command in commands) Program.Command(command); }

	static T Get<T>(string name) { return GameObject.Find(name).GetComponent<T>(); }

	/// <summary>
	/// Used to read the horizontal slide position of panels.
	/// </summary>
	static float X(string name) { return GameObject.Find(name).transform.localPosition.x; }

	/// <summary>Runs frames until the condition holds, for at most ten seconds.</summary>
	static void Until(Func<bool> condition)
	{
		// The condition is checked before each frame. On timeout it returns silently, so a failure
		// surfaces in the assertion that follows.
		for (var end = DateTime.Now.AddSeconds(10); !condition() && DateTime.Now < end;) Player.Frame();
	}

	static int FreePort()
	{
		// Port 0 makes the OS pick an unused port. The listener is stopped at once so the port is
		// free for the caller, or stays unused as an address with nothing listening.
		var socket = new TcpListener(IPAddress.Loopback, 0);
		socket.Start();
		int port = ((IPEndPoint)socket.LocalEndpoint).Port;
		socket.Stop();
		return port;
	}

	/// <summary>An HTTP server on 127.0.0.1 for the rest of the run; returns its address.</summary>
	static string Serve(Func<HttpListenerRequest, (int status, string body)> answer)
	{
		var listener = new HttpListener();
		// HttpListener prefixes must end with a slash, so the returned address does too.
		string site = "http://127.0.0.1:" + FreePort() + "/";
		listener.Prefixes.Add(site);
		listener.Start();
		// The loop never exits. The background flag keeps it from holding the test process open,
		// and requests are answered one at a time on this thread.
		new Thread(() =>
		{
			while (true)
			{
				var context = listener.GetContext();
				var (status, body) = answer(context.Request);
				context.Response.StatusCode = status;
				context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(body));
				context.Response.Close();
			}
		}) { IsBackground = true }.Start();
		return site;
	}

	/// <summary>Serves the sample watch page as YOUTUBE_URL: video id "no360" has no 360p MP4,
	/// "noaudio" no entry with audio.</summary>
	static void ServeYouTube([CallerFilePath] string path = "")
	{
		// CallerFilePath gives this source file's path, so the stub is found relative to the tests
		// folder whatever the working directory is.
		string sample = File.ReadAllText(Path.Combine(Path.GetDirectoryName(path), "../stubs/youtube/watch"));
		// The "v" query value picks the variant by plain text replacement on the sample. The
		// trailing slash is trimmed so YOUTUBE_URL is a bare base address. Each call starts a new
		// server and overwrites the variable.
		Environment.SetEnvironmentVariable("YOUTUBE_URL", Serve(request => (200, request.QueryString["v"] switch
		{
			"no360" => sample.Replace("\"height\": 360", "\"height\": 240"),
			"noaudio" => sample.Replace("mp4a.40.2", "avc1"),
			_ => sample
		})).TrimEnd('/'));
	}

	[Fact]
	public void LauncherStaysSingle()
	{
		// Loading MainMenu twice and then another scene must still leave exactly one
		// LauncherManager among all objects.
		Run("load MainMenu", "load MainMenu", "load BrowserMode");
		Assert.Single(Player.Objects.SelectMany(g => g.GetComponents<LauncherManager>()));
	}

	[Fact]
	public void LauncherSetsVSyncByScene()
	{
		Run("load MainMenu");
		// Each player scene comes after a BrowserMode load, so every pass shows vSync going from 2
		// to 1 again.
		foreach (var scene in new[] { "Normal", "NormalNoVR", "VR" })
		{
			Run("load BrowserMode");
			Assert.Equal(2, QualitySettings.vSyncCount);
			Run("load " + scene);
			Assert.Equal(1, QualitySettings.vSyncCount);
		}
	}

	[Fact]
	public void LauncherPicksHandedOverFile()
	{
		// The %20 is decoded, the directory is everything up to the last slash, and the launcher
		// then moves to SelectMode.
		Run("load MainMenu", "send LauncherManager PickFile http://host/videos/a%20b.mp4");
		Assert.Equal("http://host/videos/a b.mp4", PlayerPrefs.GetString("SelectedFile"));
		Assert.Equal("a b.mp4", PlayerPrefs.GetString("FileName"));
		Assert.Equal("http://host/videos/", PlayerPrefs.GetString("CurrentNetworkDir"));
		Assert.Equal("Gallery", PlayerPrefs.GetString("BrowserMode"));
		Assert.Equal("SelectMode", Application.loadedLevelName);

		Run("send LauncherManager PickFile /sdcard/v.mkv");
		Assert.Equal("file:///sdcard/v.mkv", PlayerPrefs.GetString("SelectedFile"));
		Run("content /sdcard/Download/c.mp4", "send LauncherManager PickFile content://media/1");
		Assert.Equal("file:///sdcard/Download/c.mp4", PlayerPrefs.GetString("SelectedFile"));

		Run("load Normal");
		var vlc = UnityEngine.Object.FindObjectOfType<VaRVLCAndroid>();
		// An image picked while in a player scene disables the VLC player, switches to
		// CameraCardboard and stores the URL with only "file:" removed.
		Run("send LauncherManager PickFile file:///sdcard/DCIM/a.jpg");
		Assert.False(vlc.enabled);
		Assert.Equal("CameraCardboard", Application.loadedLevelName);
		Assert.Equal("//sdcard/DCIM/a.jpg", PlayerPrefs.GetString("SelectedFile"));
	}

	[Fact]
	public void ModeSelectorEnablesInterfaceAndPlayer()
	{
		// Sets the three prefs, loads the scene and names the enabled behaviours on the three
		// objects in order. ModeSelector and VaRVLCAndroid are left out of the list.
		string Play(string scene, int playingMode, int vrControl, string file)
		{
			PlayerPrefs.SetInt("PlayingMode", playingMode);
			PlayerPrefs.SetInt("VRControl", vrControl);
			PlayerPrefs.SetString("SelectedFile", file);
			Run("load " + scene);
			return string.Join(" ", new[] { "VideoScreen", "Canvas", "CanvasVR" }.SelectMany(n => GameObject.Find(n).GetComponents<Behaviour>())
				.Where(b => b.enabled && !(b is ModeSelector || b is VaRVLCAndroid)).Select(b => b.GetType().Name));
		}
		// Lite mode and VR give the lite players. A googlevideo URL uses MediaPlayerCtrl even in
		// full mode, and NormalNoVR ignores VRControl. An image or an empty file leaves only an
		// interface.
		Assert.Equal("MediaPlayerCtrl UIVRLite", Play("VR", 0, 1, "file:///v.mp4"));
		Assert.Equal("VaRVideoPlayer UI", Play("Normal", 1, 0, "file:///v.mp4"));
		Assert.Equal("MediaPlayerCtrl UILite", Play("Normal", 1, 0, "https://r1.googlevideo.com/videoplayback"));
		Assert.Equal("VaRVideoPlayer UI", Play("NormalNoVR", 1, 1, "file:///v.mp4"));
		Assert.Equal("UIVRLite", Play("CameraCardboard", 1, 1, "/sdcard/a.jpg"));
		Assert.Equal("UI", Play("Normal", 1, 0, ""));
	}

	[Fact]
	public void PerformanceSceneSpawnsSpheres()
	{
		// Set to 30 first, so the later check of -1 shows the scene changed it.
		Application.targetFrameRate = 30;
		Run("load PerformanceMT", "wait 0.2");
		var spheres = Player.Objects.Where(g => g.name == "Sphere").ToList();
		Assert.Equal(150, spheres.Count);
		Assert.NotNull(Assert.Single(spheres.Select(s => s.transform.parent).Distinct()));
		// Trial division. For 2 the range is empty, so All is true, and values below 2 are false.
		// 9 fails at 3.
		bool IsPrime(int n) => n > 1 && Enumerable.Range(2, n - 2).All(d => n % d != 0);
		Assert.All(spheres, s => Assert.True(IsPrime(s.GetComponent<DoSomethingHeavy2>().largestPrime)));
		Assert.Equal(-1, Application.targetFrameRate);
		Assert.Equal(0, QualitySettings.vSyncCount);
	}

	[Fact]
	public void TestLoadSettingsFindsThe360pMp4()
	{
		ServeYouTube();
		// The 360p MP4 is itag 18. The no360 page must log an InvalidOperationException while the
		// level stays loaded.
		Run("load TestLoadSettings https://www.youtube.com/watch?v=abc");
		Assert.Contains("The mp4 is: https://sample.googlevideo.com/videoplayback?itag=18", output.ToString());
		Run("load TestLoadSettings https://youtu.be/no360");
		Assert.Contains("System.InvalidOperationException", output.ToString());
		Assert.Equal("TestLoadSettings", Application.loadedLevelName);
	}

	[Fact]
	public void TestLoadSettingsAddsToSettingsFile()
	{
		string file = Path.Combine(Application.persistentDataPath, "settings.json");
		// The file is removed first so the first count is exactly 1.
		File.Delete(file);
		int Entries()
		{
			Run("load TestLoadSettings");
			// The settings file is read only after Player.Quit. Each load then adds one entry,
			// giving 1 and then 2.
			Player.Quit();
			return JsonUtility.FromJson<TestLoadSettings.VideoSettingsDB>(File.ReadAllText(file)).videoSettingsDB.Count;
		}
		Assert.Equal(1, Entries());
		Assert.Equal(2, Entries());
	}

	[Fact]
	public void TestUIVREscapesReservedCharacters()
	{
		Run("load TestUIVR");
		// Both the reserved-character path and the file name must appear in their escaped forms.
		Assert.Contains("/Public/!%23%24%25%26'()%2B%2C-.0123456789%3B%3D%40ABC", output.ToString());
		Assert.Contains("VID-20160914-WA0002+(++++++++%2b+", output.ToString());
	}

	[Fact]
	public void BrowserHttpSavesPlainLink()
	{
		// A non-YouTube link is stored unchanged under HttpBrowser.
		Run("load BrowserHttp", "type urlInput http://host/v.mp4", "click ok");
		Assert.Equal("http://host/v.mp4", PlayerPrefs.GetString("SelectedFile"));
		Assert.Equal("HttpBrowser", PlayerPrefs.GetString("BrowserMode"));
		Assert.Equal("SelectMode", Application.loadedLevelName);
	}

	[Fact]
	public void BrowserHttpResolvesYouTubeLink()
	{
		ServeYouTube();
		Run("load BrowserHttp", "type urlInput https://www.youtube.com/watch?v=abc", "click ok");
		// YouTube resolution is asynchronous, so frames run until SelectMode loads. The chosen
		// stream is itag 22 with its signature, and FileName is the video title.
		Until(() => Application.loadedLevelName == "SelectMode");
		Assert.Equal("https://sample.googlevideo.com/videoplayback?itag=22&sig=A1B2C3", PlayerPrefs.GetString("SelectedFile"));
		Assert.Equal("Sample video", PlayerPrefs.GetString("FileName"));

		// With no audio stream the invalid notice shows, the checking notice hides and the scene
		// stays.
		Run("load BrowserHttp", "type urlInput https://youtu.be/noaudio", "click ok");
		Until(() => GameObject.Find("invalidUrl") != null);
		Assert.Null(GameObject.Find("checkingUrl"));
		Assert.Equal("BrowserHttp", Application.loadedLevelName);

		Run("load BrowserHttp", "type urlInput https://www.youtube.com/feed", "click ok");
		// A page that is not a video logs an ArgumentException. The extra wait shows the scene
		// stays and the checking notice is still shown.
		Until(() => output.ToString().Contains("ArgumentException"));
		Run("wait 0.1");
		Assert.Contains("ArgumentException", output.ToString());
		Assert.Equal("BrowserHttp", Application.loadedLevelName);
		Assert.NotNull(GameObject.Find("checkingUrl"));
	}

	[Fact]
	public void BrowserHttpPastesClipboard()
	{
		// The clip command fills the clipboard that the paste button copies into the field.
		Run("load BrowserHttp", "clip http://host/clip.mp4", "click paste");
		Assert.Equal("http://host/clip.mp4", Get<InputField>("urlInput").text);
	}

	[Fact]
	public void BrowserHttpGoesBackAndSpinsIcon()
	{
		Run("load BrowserHttp", "click back");
		Assert.Equal("BrowserMode", Application.loadedLevelName);
		Run("load BrowserHttp", "key Escape");
		Assert.Equal("BrowserMode", Application.loadedLevelName);

		Run("load BrowserHttp");
		var icon = GameObject.Find("checkingUrlIcon").transform;
		// Rotation is averaged over 20 frames and must come out at 180 degrees per second. For
		// example, 0.5 s of frames must turn the icon by 90 degrees.
		float start = icon.localEulerAngles.z, time = 0;
		for (int i = 0; i < 20; i++)
		{
			Player.Frame();
			time += Time.deltaTime;
		}
		Assert.InRange((icon.localEulerAngles.z - start) / time, 179.9f, 180.1f);
	}

	[Fact]
	public void ValidURLAcceptsServedVideoOnly()
	{
		// Counted on the server thread. Three local checks make only two requests, because the
		// .txt address is refused without a request.
		int requests = 0;
		string site = Serve(request =>
		{
			requests++;
			return (request.Url.AbsolutePath == "/v.mp4" ? 200 : 404, "");
		});
		Run("load BrowserHttp");
		var ui = UnityEngine.Object.FindObjectOfType<UIBrowserHttp>();
		Assert.True(ui.ValidURL(site + "v.mp4"));
		Assert.False(ui.ValidURL(site + "gone.mp4"));
		Assert.False(ui.ValidURL(site + "v.txt"));
		Assert.Equal(2, requests);
		// A free port has no listener, so the check must fail.
		Assert.False(ui.ValidURL("http://127.0.0.1:" + FreePort() + "/v.mp4"));
	}

	[Fact]
	public void CertificateCallbacksRefuseUntrustedMismatchedAndMissingCertificates()
	{
		// A self-signed EC certificate valid from yesterday to tomorrow. The chain.Build assertion
		// confirms it is untrusted before it is handed to the callbacks.
		var untrusted = new CertificateRequest("CN=127.0.0.1", System.Security.Cryptography.ECDsa.Create(), System.Security.Cryptography.HashAlgorithmName.SHA256)
			.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
		Run("load BrowserHttp");
		var http = UnityEngine.Object.FindObjectOfType<UIBrowserHttp>();
		Run("load TestLoadSettings");
		var test = UnityEngine.Object.FindObjectOfType<TestLoadSettings>();
		foreach (var check in new Func<object, X509Certificate, X509Chain, SslPolicyErrors, bool>[] { http.MyRemoteCertificateValidationCallback, test.MyRemoteCertificateValidationCallback })
		{
			// Both callbacks accept only SslPolicyErrors.None.
			Assert.True(check(null, null, null, SslPolicyErrors.None));
			Assert.False(check(null, null, null, SslPolicyErrors.RemoteCertificateNameMismatch));
			Assert.False(check(null, null, null, SslPolicyErrors.RemoteCertificateNotAvailable));
			var chain = new X509Chain();
			Assert.False(chain.Build(untrusted));
			Assert.False(check(null, untrusted, chain, SslPolicyErrors.RemoteCertificateChainErrors));
		}
	}

	[Fact]
	public void BrowserModeNavigates()
	{
		foreach (var (button, scene) in new[] { ("browse", "Browser"), ("back", "MainMenu"), ("youtube", "Youtube"),
			("network", "BrowserNetwork"), ("http", "BrowserHttp"), ("settings", "Settings") })
		{
			// Each button is pressed from a fresh BrowserMode load.
			Run("load BrowserMode", "click " + button);
			Assert.Equal(scene, Application.loadedLevelName);
		}
		// The -1 default tells a missing key apart from the 0 the settings button stores.
		Assert.Equal(0, PlayerPrefs.GetInt("SettingsBack", -1));
		Run("load BrowserMode", "key Escape");
		Assert.Equal("MainMenu", Application.loadedLevelName);
	}

	[Fact]
	public void BrowserModeSlidesPanels()
	{
		// After the one-second slide, the active panel sits at x 0 and the hidden one at 1000.
		Run("load BrowserMode", "click gallery", "wait 1");
		Assert.Equal(1000, X("panelSelectMode"));
		Assert.Equal(0, X("panelPicker"));
		Run("click backPicker", "wait 1");
		Assert.Equal(0, X("panelSelectMode"));
		Assert.Equal(1000, X("panelPicker"));
		Run("click gallery", "wait 1", "click backSettings", "wait 1");
		Assert.Equal(0, X("panelSelectMode"));
		Assert.Equal(1000, X("panelSettings"));
	}

	[Fact]
	public void BrowserModeOpensPickerAndTakesItsFile()
	{
		// Each picker button logs that the picker opened for its media type.
		Run("load BrowserMode", "click video", "click image");
		Assert.Contains("File picker opened for a video", output.ToString());
		Assert.Contains("File picker opened for an image", output.ToString());
		Run("send UIBrowserMode OnVideoSelected /sdcard/Movies/v.mp4");
		Assert.Equal("file:///sdcard/Movies/v.mp4", PlayerPrefs.GetString("SelectedFile"));
		Assert.Equal("v.mp4", PlayerPrefs.GetString("FileName"));
		Assert.Equal("Gallery", PlayerPrefs.GetString("BrowserMode"));
		Assert.Equal("SelectMode", Application.loadedLevelName);

		Run("load BrowserMode");
		// Taken before the image is sent, because the spinner shows at once while the scene change
		// comes frames later. The image path is stored without a prefix.
		var loading = UnityEngine.Object.FindObjectOfType<UIBrowserMode>().loading;
		Run("send UIBrowserMode OnImageSelected /sdcard/DCIM/p.jpg");
		Assert.True(loading.activeSelf);
		Until(() => Application.loadedLevelName == "CameraCardboard");
		Assert.Equal("/sdcard/DCIM/p.jpg", PlayerPrefs.GetString("SelectedFile"));
	}

	[Fact]
	public void BrowserModeRestoresAndFlipsToggles()
	{
		// Each row gives the toggle, its pref key, the stored value and, where there is one, the
		// description label with its text before and after flipping.
		var toggles = new (string toggle, string key, int stored, string description, string whenStored, string whenFlipped)[]
		{
			("vrControl", "VRControl", 1, null, null, null),
			("imageSettings", "ImageSettings", 0, "ImageSettingsDescription", "Brightness, Color and Contrast settings", "Disable to increase performance"),
			("lensDistortion", "LensDistortion", 0, "LensDistortionDescription", "Real time lens correction", "Disable to increase performance"),
			("hardwareAcceleration", "HardwareAcceleration", 0, "HWDescription", "Enable to increase performance", "Disable if there is pixelation or artifacts"),
		};
		foreach (var t in toggles) PlayerPrefs.SetInt(t.key, t.stored);
		Run("load BrowserMode");
		foreach (var t in toggles)
		{
			Assert.Equal(t.stored == 1, Get<Toggle>(t.toggle).isOn);
			if (t.description != null) Assert.Equal(t.whenStored, Get<Text>(t.description).text);
			Run("toggle " + t.toggle);
			// Flipping writes 1 - stored. The -1 default exposes a key that was never written.
			Assert.Equal(1 - t.stored, PlayerPrefs.GetInt(t.key, -1));
			Assert.Equal(t.stored == 0, Get<Toggle>(t.toggle).isOn);
			if (t.description != null) Assert.Equal(t.whenFlipped, Get<Text>(t.description).text);
		}
	}

	[Fact]
	public void BrowserModeCyclesModes()
	{
		void Shows(string key, int stored, string name, string description)
		{
			Assert.Equal(stored, PlayerPrefs.GetInt(key, -1));
			// The label names come from the key: CurrentVideoMode or CurrentPlayingMode, each with
			// a matching Description label.
			string mode = key == "VideoMode" ? "CurrentVideoMode" : "CurrentPlayingMode";
			Assert.Equal(name, Get<Text>(mode).text);
			Assert.Equal(description, Get<Text>(mode + "Description").text);
		}
		Run("load BrowserMode", "click previousVideoMode");
		Shows("VideoMode", 0, "FORMAT:RGB24", "Best quality");
		// Going back from 0 wraps to 2 and forward from 2 wraps to 0. Playing mode has two values,
		// so both directions alternate.
		Run("click previousVideoMode");
		Shows("VideoMode", 2, "FORMAT:YUV", "Best performance");
		Run("click nextVideoMode");
		Shows("VideoMode", 0, "FORMAT:RGB24", "Best quality");
		Run("click nextPlayingMode");
		Shows("PlayingMode", 0, "MODE:LITE", "Max performance, no codecs, no subtitles");
		Run("click previousPlayingMode");
		Shows("PlayingMode", 1, "MODE:FULL", "All options");
		Run("click previousPlayingMode");
		Shows("PlayingMode", 0, "MODE:LITE", "Max performance, no codecs, no subtitles");
	}

	[Fact]
	public void BrowserModeSavesNetworkCaching()
	{
		PlayerPrefs.SetFloat("NetworkCaching", 7);
		Run("load BrowserMode");
		// Whole seconds show without decimals, and 1.5 shows as "1.5s".
		Assert.Equal("7s", Get<Text>("networkCachingText").text);
		Run("slide networkCaching 1.5");
		Assert.Equal(1.5f, PlayerPrefs.GetFloat("NetworkCaching"));
		Assert.Equal("1.5s", Get<Text>("networkCachingText").text);
	}

	[Fact]
	public void BrowserModeRepeatsNoGyroscopeNotice()
	{
		Run("load BrowserMode");
		var size = GameObject.Find("selectMedia").GetComponent<RectTransform>().sizeDelta;
		Assert.Equal((480f, 30f), (size.x, size.y));
		var notice = Get<CanvasGroup>("giroscopio");
		int rises = 0;
		// The notice counts as shown above 0.9 alpha and stays shown until it drops to 0.1 or
		// below. Flicker around 0.9 is then not counted as a new rise.
		bool shown = false;
		for (var end = DateTime.Now.AddSeconds(5); DateTime.Now < end;)
		{
			Player.Frame();
			if (!shown && notice.alpha > 0.9f) rises++;
			shown = notice.alpha > 0.9f || shown && notice.alpha > 0.1f;
		}
		// At least two separate fade-ins must occur in five seconds.
		Assert.True(rises >= 2, rises + " rises");
	}
}
