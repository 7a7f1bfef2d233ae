// Stand-in for Unity's player and the scenes: builds each scene's objects, runs frames and passes
// on what a user's taps and keys and the Android side would, one command a line from standard
// input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using com.EasyMovieTexture;
using com.quaberen.androidlauncher;
using PerformanceMT;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene builders are registered in the static constructor, which runs before Main. Command then
/// drives everything: each input line becomes one command followed by one or two frames.
/// </summary>
public static class Program
{
	/// <summary>The link that the TestLoadSettings scene holds, given with load.</summary>
	static string urlOrId = "";

	/// <summary>
	/// Each builder runs inside Player.Load while Player.building is true, so AddComponent does not
	/// awaken anything yet. Awake reaches every new object only after the whole scene exists, so
	/// scripts can find their siblings in Awake.
	/// </summary>
	static Program()
	{
		Player.Scenes["MainMenu"] = () => Add<LauncherManager>("LauncherManager");
		Player.Scenes["BrowserMode"] = () =>
		{
			// Wire gives every public GameObject or component field of UIBrowserMode a fresh
			// object named after the field. That is why ui.giroscopio and the panels are not null
			// on the next lines.
			var ui = Wire(Add<UIBrowserMode>("UIBrowserMode"));
			ui.giroscopio.AddComponent<CanvasGroup>();
			// Both panels start at x 1000, and show prints them as "at (1000.0, 0.0, 0.0)".
			ui.panelPicker.transform.localPosition = ui.panelSettings.transform.localPosition = new Vector3(1000, 0, 0);
			// Split on single spaces, giving seven Text objects, one per word, reachable by name
			// through GameObject.Find.
			foreach (var name in ("CurrentVideoMode CurrentVideoModeDescription CurrentPlayingMode CurrentPlayingModeDescription "
				+ "ImageSettingsDescription LensDistortionDescription HWDescription").Split(' '))
				Add<Text>(name);
		};
		Player.Scenes["BrowserHttp"] = () =>
		{
			var ui = Wire(Add<UIBrowserHttp>("UIBrowserHttp"));
			// These three objects start inactive, so GameObject.Find misses them and their
			// components get no Awake until SetActive(true).
			foreach (var hidden in new[] { ui.checkingUrl, ui.invalidUrl, ui.loading }) hidden.SetActive(false);
		};
		// The four video scenes share one builder, so they differ only in
		// Application.loadedLevelName.
		foreach (var scene in new[] { "Normal", "NormalNoVR", "VR", "CameraCardboard" })
			Player.Scenes[scene] = () =>
			{
				var screen = Add<ModeSelector>("VideoScreen").gameObject;
				// Setting enabled to false while building sends no OnDisable, because nothing is
				// awoken yet. Frames give a disabled script no Start or Update until something
				// enables it.
				screen.AddComponent<MediaPlayerCtrl>().enabled = false;
				screen.AddComponent<VaRVideoPlayer>().enabled = false;
				screen.AddComponent<VaRVLCAndroid>();
				var canvas = new GameObject("Canvas");
				canvas.AddComponent<UI>().enabled = false;
				canvas.AddComponent<UILite>().enabled = false;
				var canvasVR = new GameObject("CanvasVR");
				canvasVR.AddComponent<UIVR>().enabled = false;
				canvasVR.AddComponent<UIVRLite>().enabled = false;
			};
		Player.Scenes["PerformanceMT"] = () => Add<SpawnObjectsMT>("SpawnObjectsMT");
		Player.Scenes["TestLoadSettings"] = () =>
		{
			// urlOrId is the load command's text after the scene name, so "load TestLoadSettings
			// abc" passes "abc".
			var test = Add<TestLoadSettings>("TestLoadSettings");
			test.urlOrId = urlOrId;
			test.JSONdb = new TestLoadSettings.VideoSettingsDB { videoSettingsDB = new List<TestLoadSettings.VideoSettings>() };
		};
		Player.Scenes["TestUIVR"] = () => Add<TestUIVR>("TestUIVR");
		// An empty builder still destroys every object not marked DontDestroyOnLoad, so only kept
		// objects remain.
		foreach (var scene in new[] { "SelectMode", "Browser", "BrowserNetwork", "Youtube", "Settings" })
			Player.Scenes[scene] = () => { };
	}

	/// <summary>
	/// MainMenu is loaded before any input is read. End of input or "quit" then ends the loop, and
	/// Player.Quit destroys everything so OnDisable handlers run.
	/// </summary>
	public static void Main()
	{
		Command("load MainMenu");
		string line;
		while ((line = Console.ReadLine()) != null && line.Trim() != "quit") Command(line);
		Player.Quit();
	}

	/// <summary>Does one command, then runs a frame, and one more when that frame loaded a scene.</summary>
	public static void Command(string line)
	{
		// The split gives at most three parts, so the last keeps its spaces. For example, "send
		// Canvas OnMsg a b" gives "send", "Canvas" and "OnMsg a b". An empty line gives one empty
		// word, reported as an unknown command, and a frame still runs.
		var words = line.Trim().Split(' ', 3);
		string name = words.Length > 1 ? words[1] : "", rest = words.Length > 2 ? words[2] : "";
		// Joins name and rest, so "clip a b" sets the clipboard to "a b".
		string text = (name + " " + rest).Trim();
		switch (words[0])
		{
			// LoadLevel only records the name. The scene is built at the end of the frame run
			// below, and urlOrId is stored whatever the scene is.
			case "load": urlOrId = rest; Application.LoadLevel(name); break;
			case "click": Control<Button>(name)?.onClick.Invoke(); break;
			case "toggle": if (Control<Toggle>(name) is Toggle toggle) toggle.isOn = !toggle.isOn; break;
			// The value is parsed with the invariant culture, so "0.5" works whatever the
			// machine's locale. Slider raises onValueChanged only when the value changes.
			case "slide": if (Control<Slider>(name) is Slider slider) slider.value = float.Parse(rest, CultureInfo.InvariantCulture); break;
			case "type": if (Control<InputField>(name) is InputField field) field.text = rest; break;
			case "key":
				// Enum.TryParse takes a name or a number, so "key Escape" and "key 27" both press
				// Escape for the next frame.
				if (Enum.TryParse(name, out KeyCode key)) Player.Press(key);
				else Console.WriteLine("No key " + name);
				break;
			case "send":
				var message = rest.Split(' ', 2);
				// The first word is the method name and the rest is one string argument, or null
				// when absent. Call passes only as many arguments as the method declares.
				Control<Transform>(name)?.gameObject.SendMessage(message[0], message.Length > 1 ? message[1] : null);
				break;
			case "clip": VideoPlayer.clipboard = text; break;
			case "content": Launcher.content = text; break;
			case "wait":
				// Frames run back to back until the time is up. Player.Frame paces them at about
				// 60 per second, and a scene loaded in any of them is printed.
				var until = DateTime.Now.AddSeconds(double.Parse(name, CultureInfo.InvariantCulture));
				while (DateTime.Now < until) Frame();
				break;
			case "show": Show(); break;
			default: Console.WriteLine("Unknown command " + words[0]); break;
		}
		// A frame that loaded a scene has already passed its Start pass, so the extra frame gives
		// the new scene its Start and first Update.
		if (Frame()) Frame();
	}

	static bool Frame()
	{
		bool loaded = Player.Frame();
		if (loaded) Console.WriteLine("[scene " + Application.loadedLevelName + "]");
		return loaded;
	}

	static T Add<T>(string name) where T : Component { return new GameObject(name).AddComponent<T>(); }

	/// <summary>Gives each public GameObject or component field of the script an object of the
	/// field's name, as the scene's wiring does.</summary>
	static T Wire<T>(T script)
	{
		// Fields of any other type are left as they are.
		foreach (var field in typeof(T).GetFields())
			if (field.FieldType == typeof(GameObject)) field.SetValue(script, new GameObject(field.Name));
			else if (field.FieldType.IsSubclassOf(typeof(Component))) field.SetValue(script, new GameObject(field.Name).AddComponent(field.FieldType));
		return script;
	}

	static T Control<T>(string name) where T : Component
	{
		// Find sees only active objects and returns the first with that name. A missing object or
		// component is printed and gives null, so the command changes nothing, but its frame still
		// runs.
		var control = GameObject.Find(name)?.GetComponent<T>();
		if (control == null) Console.WriteLine("No " + typeof(T).Name + " " + name + " in the scene");
		return control;
	}

	static void Show()
	{
		Console.WriteLine("scene " + Application.loadedLevelName + ", vSyncCount " + QualitySettings.vSyncCount
			+ ", targetFrameRate " + Application.targetFrameRate + ", sleepTimeout " + Screen.sleepTimeout);
		foreach (var pref in Player.Prefs) Console.WriteLine("  " + pref.Key + " = " + pref.Value);
		foreach (var go in Player.Objects)
		{
			var position = go.transform.localPosition;
			var rotation = go.transform.localEulerAngles;
			// Skip(1) leaves out the RectTransform that every object gets first. Zero positions
			// and rotations are omitted. Text matches before Behaviour, so a Text shows its text
			// rather than its enabled state.
			Console.WriteLine(go.name + (go.activeSelf ? "" : " (inactive)")
				+ (position.Equals(default(Vector3)) ? "" : " at " + position)
				+ (rotation.Equals(default(Vector3)) ? "" : " turned " + rotation)
				+ string.Concat(go.GetComponents<Component>().Skip(1).Select(c => ", " + c.GetType().Name + c switch
				{
					Text t => " \"" + t.text + "\"",
					InputField f => " \"" + f.text + "\"",
					Toggle t => " isOn " + t.isOn,
					Slider s => " value " + s.value,
					CanvasGroup g => " alpha " + g.alpha,
					Behaviour b => b.enabled ? " enabled" : " disabled",
					_ => ""
				})));
		}
	}
}
