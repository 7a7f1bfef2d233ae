// Stand-in for Unity's engine: objects, components and the messages Unity sends to scripts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;

		public string name { get; set; }

		public static implicit operator bool(Object o) { return o != null && !o.destroyed; }

		/// <summary>
		/// Only a GameObject is destroyed here. A component passed in is left in place, whereas
		/// Unity removes it.
		/// </summary>
		public static void DestroyImmediate(Object o)
		{
			(o as GameObject)?.Destroy();
		}

		public static void DontDestroyOnLoad(Object o) { ((o as Component)?.gameObject ?? (GameObject)o).kept = true; }

		public static T FindObjectOfType<T>() where T : Object
		{
			return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().FirstOrDefault();
		}
	}

	public enum PrimitiveType { Sphere }

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		internal bool kept;

		public GameObject(string name = "New Game Object")
		{
			this.name = name;
			all.Add(this);
			// Every object gets a RectTransform as components[0], where Unity gives most objects a
			// plain Transform.
			AddComponent<RectTransform>();
		}

		public bool activeSelf { get; private set; } = true;
		internal bool activeInHierarchy => activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		public Transform transform => (Transform)components[0];

		public static GameObject Find(string name) { return all.FirstOrDefault(g => g.name == name && g.activeInHierarchy); }

		public static GameObject CreatePrimitive(PrimitiveType type) { return new GameObject(type.ToString()); }

		public void SetActive(bool value)
		{
			if (value == activeSelf) return;
			if (!value) foreach (var c in components.ToList()) c.Disable();
			activeSelf = value;
			// Reactivating sends Awake to components not yet awoken, but no OnEnable, unlike
			// Unity.
			if (value) Wake();
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

		public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			if (!Player.building) Wake();
			return c;
		}

		public void SendMessage(string methodName, object value)
		{
			bool received = false;
			foreach (var c in components.ToList()) received |= c.Call(methodName, value);
			if (!received) Debug.Log("SendMessage " + methodName + " has no receiver!");
		}

		/// <summary>Awake for each component not yet awoken, once the object is active.</summary>
		internal void Wake()
		{
			foreach (var c in components.ToList())
				if (!c.awoken && activeInHierarchy) { c.awoken = true; c.Call("Awake"); }
		}

		internal void Destroy()
		{
			if (destroyed) return;
			// Components get OnDisable but no OnDestroy, which Unity also sends.
			foreach (var c in components.ToList()) { c.Disable(); c.destroyed = true; }
			destroyed = true;
			all.Remove(this);
		}
	}

	public class Component : Object
	{
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		internal bool awoken;

		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

		internal virtual void Disable() { }

		/// <summary>Calls this script's method of that name, whatever its access, as Unity does;
		/// false when there is none. What it throws is printed.</summary>
		internal bool Call(string method, params object[] args)
		{
			var key = (GetType(), method);
			if (!methods.TryGetValue(key, out var m))
				methods[key] = m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (m == null) return false;
			try { m.Invoke(this, args.Take(m.GetParameters().Length).ToArray()); }
			catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
			return true;
		}
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;
		internal bool started;

		public bool enabled
		{
			get { return isEnabled; }
			// Turning a script on sends no OnEnable, unlike Unity.
			set { if (!value) Disable(); isEnabled = value; }
		}

		internal bool Running => isEnabled && awoken && !destroyed && gameObject.activeInHierarchy;

		internal override void Disable() { if (Running) Call("OnDisable"); }
	}

	public class MonoBehaviour : Behaviour
	{
		public void StartCoroutine(IEnumerator routine) { Player.Run(this, routine); }
	}

	public class Transform : Component
	{
		public Transform parent { get; set; }
		public Vector3 localPosition { get; set; }
		public Vector3 localEulerAngles { get; set; }
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta { get; set; }
	}

	public class CanvasGroup : Component
	{
		public float alpha { get; set; } = 1;
	}
}
