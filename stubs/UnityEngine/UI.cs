// Stand-in for Unity's UI controls and their events; listeners run at once, and what one throws
// is printed and the others still run.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { calls.Add(call); }

		public void Invoke(T0 arg0)
		{
			foreach (var call in calls.ToList())
				try { call(arg0); } catch (Exception e) { Debug.Log(e); }
		}
	}

	public class UnityEvent
	{
		readonly UnityEvent<object> calls = new UnityEvent<object>();

		public void AddListener(UnityAction call) { calls.AddListener(_ => call()); }
		public void Invoke() { calls.Invoke(null); }
	}
}

namespace UnityEngine.UI
{
	public class Button : Behaviour
	{
		public UnityEvent onClick { get; } = new UnityEvent();
	}

	public class Toggle : Behaviour
	{
		bool on;
		public UnityEvent<bool> onValueChanged { get; } = new UnityEvent<bool>();

		/// <summary>A new value raises onValueChanged; the same value raises nothing.</summary>
		public bool isOn
		{
			get { return on; }
			set { if (on == value) return; on = value; onValueChanged.Invoke(value); }
		}
	}

	public class Slider : Behaviour
	{
		float current;
		public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();

		public float value
		{
			get { return current; }
			set { if (current == value) return; current = value; onValueChanged.Invoke(value); }
		}
	}

	public class InputField : Behaviour
	{
		public string text { get; set; } = "";
	}

	public class Text : Behaviour
	{
		public string text { get; set; } = "";
	}
}
