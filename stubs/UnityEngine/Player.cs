// Stand-in for Unity's player loop, facing the host that plays Unity's part: it builds the scenes
// that Application.LoadLevel asks for, runs frames with their script messages and coroutines, and
// passes on keys.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
	public static class Player
	{
		class Routine { public MonoBehaviour owner; public IEnumerator steps; public int frame; public double until; }

		/// <summary>The host's builder of each scene's objects, by scene name.</summary>
		public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
		internal static bool building;
		internal static string pendingLevel;
		internal static HashSet<KeyCode> down = new HashSet<KeyCode>();
		static HashSet<KeyCode> pressed = new HashSet<KeyCode>();
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static double lastFrame;
		static int frameCount;
		static readonly List<Routine> routines = new List<Routine>();
		static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();

		public static IEnumerable<GameObject> Objects => GameObject.all;
		public static IReadOnlyDictionary<string, object> Prefs => PlayerPrefs.values;

		/// <summary>Makes Input.GetKeyDown(key) true in the next frame.</summary>
		public static void Press(KeyCode key) { pressed.Add(key); }

		/// <summary>Runs one frame: Start, Update, coroutines, then a level load asked for during
		/// it. True when it loaded a level.</summary>
		public static bool Frame()
		{
			double wait = lastFrame + 1.0 / 60 - clock.Elapsed.TotalSeconds;
			if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
			double now = clock.Elapsed.TotalSeconds;
			// Capped as Unity's Time.maximumDeltaTime does, so a frame after a pause is not one long jump.
			Time.deltaTime = (float)Math.Min(now - lastFrame, 1.0 / 3);
			lastFrame = now;
			frameCount++;
			down = pressed;
			pressed = new HashSet<KeyCode>();
			var behaviours = GameObject.all.SelectMany(g => g.components).OfType<Behaviour>().ToList();
			foreach (var b in behaviours)
				if (b.Running && !b.started) { b.started = true; b.Call("Start"); }
			foreach (var b in behaviours)
				if (b.Running && b.started) b.Call("Update");
			while (posted.TryDequeue(out var action)) action();
			foreach (var r in routines.ToList())
				if (r.frame < frameCount && r.until <= now) Step(r);
			var level = pendingLevel;
			pendingLevel = null;
			return level != null && Load(level);
		}

		/// <summary>Unloads every object, as on quitting, so their OnDisable handlers run.</summary>
		public static void Quit()
		{
			foreach (var g in GameObject.all.ToList()) g.Destroy();
			routines.Clear();
			posted.Clear();
			pendingLevel = null;
		}

		/// <summary>Runs an action of another thread's inside the next frame.</summary>
		internal static void Post(Action action) { posted.Enqueue(action); }

		internal static void Run(MonoBehaviour owner, IEnumerator steps) { Step(new Routine { owner = owner, steps = steps }); }

		static void Step(Routine r)
		{
			routines.Remove(r);
			if (!r.owner) return;
			try { if (!r.steps.MoveNext()) return; }
			catch (Exception e) { Debug.Log(e); return; }
			r.frame = frameCount;
			r.until = r.steps.Current is WaitForSeconds w ? clock.Elapsed.TotalSeconds + w.seconds : 0;
			routines.Add(r);
		}

		static bool Load(string name)
		{
			if (!Scenes.TryGetValue(name, out var build))
			{
				Debug.Log("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return false;
			}
			foreach (var g in GameObject.all.Where(g => !g.kept).ToList()) g.Destroy();
			Application.loadedLevelName = name;
			building = true;
			try { build(); }
			finally { building = false; }
			foreach (var g in GameObject.all.ToList()) g.Wake();
			foreach (var c in GameObject.all.SelectMany(g => g.components).ToList())
				if (c) c.Call("OnLevelWasLoaded");
			return true;
		}
	}
}
