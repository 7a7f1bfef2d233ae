// Stand-in for Thread Ninja: a coroutine whose steps run on a background thread until it yields
// Ninja.JumpToUnity, and after that on the main thread inside frames.
using System;
using System.Collections;
using System.Threading;
using UnityEngine;

namespace CielaSpike
{
	public static class Ninja
	{
		public static readonly object JumpToUnity = new object();
	}

	public class Task
	{
		volatile bool cancelled;

		internal Task(MonoBehaviour owner, IEnumerator routine)
		{
			new Thread(() =>
			{
				try
				{
					while (!cancelled && routine.MoveNext())
						if (routine.Current == Ninja.JumpToUnity)
						{
							Player.Post(() => { if (owner) owner.StartCoroutine(OnUnity(routine)); });
							return;
						}
				}
				catch (Exception e) { Debug.Log(e); }
			}) { IsBackground = true }.Start();
		}

		/// <summary>Stops the task after the step that is running.</summary>
		public void Cancel() { cancelled = true; }

		IEnumerator OnUnity(IEnumerator routine)
		{
			while (!cancelled && routine.MoveNext()) yield return routine.Current;
		}
	}

	public static class ThreadNinjaMonoBehaviourExtensions
	{
		public static void StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine, out Task task)
		{
			task = new Task(behaviour, routine);
		}
	}
}
