// Stand-in for the Unity engine (UnityEngine): the player's frame loop (Start/Update/LateUpdate, Invoke, coroutines, delayed Destroy), Time and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float timeSinceLevelLoad { get { return time - PlayerLoop.LevelLoadTime; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }
		public static float realtimeSinceStartup { get { return (float)PlayerLoop.Clock.Elapsed.TotalSeconds; } }
	}

	// The stand-in's main loop: the player program calls RunFrame once per frame.
	public static class PlayerLoop
	{
		internal static readonly Stopwatch Clock = Stopwatch.StartNew();
		internal static float LevelLoadTime;
		private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		private static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
		private static readonly List<KeyValuePair<Object, float>> s_destroyLater = new List<KeyValuePair<Object, float>>();
		private static readonly List<Object> s_destroyEndOfFrame = new List<Object>();
		private static readonly Queue<Action> s_endOfFrame = new Queue<Action>();
		private static double s_lastFrame = -1.0;

		internal sealed class InvokeEntry
		{
			public MonoBehaviour Target;
			public string Method;
			public float Next;
			public float Rate;
			public bool Cancelled;
		}

		// Runs each frame after Start and before FixedUpdate/Update (the uLink stand-in handles its network messages here).
		internal static event Action BeforeUpdate;

		// Set by Application.Quit; the player program stops its loop when it is set.
		public static bool QuitRequested { get; internal set; }

		internal static void AddCoroutine(Coroutine c)
		{
			s_coroutines.Add(c);
		}

		internal static void AddInvoke(MonoBehaviour target, string method, float time, float rate)
		{
			InvokeEntry e = new InvokeEntry { Target = target, Method = method, Next = Time.time + Mathf.Max(0f, time), Rate = rate };
			target.m_invokes.Add(e);
			s_invokes.Add(e);
		}

		internal static void DestroyLater(Object obj, float at)
		{
			s_destroyLater.Add(new KeyValuePair<Object, float>(obj, at));
		}

		internal static void DestroyAtEndOfFrame(Object obj)
		{
			s_destroyEndOfFrame.Add(obj);
		}

		// Runs an action after the current frame's LateUpdate (scene loads and the like).
		internal static void AtEndOfFrame(Action a)
		{
			s_endOfFrame.Enqueue(a);
		}

		// Runs one frame with the real time elapsed since the previous one.
		public static void RunFrame()
		{
			double now = Clock.Elapsed.TotalSeconds;
			float dt = s_lastFrame < 0.0 ? 0.02f : (float)(now - s_lastFrame);
			s_lastFrame = now;
			RunFrame(dt);
		}

		// Runs one frame of the given length in seconds.
		public static void RunFrame(float unscaledDelta)
		{
			unscaledDelta = Mathf.Min(unscaledDelta, Time.maximumDeltaTime);
			Time.frameCount++;
			Time.unscaledDeltaTime = unscaledDelta;
			Time.unscaledTime += unscaledDelta;
			Time.deltaTime = unscaledDelta * Time.timeScale;
			Time.time += Time.deltaTime;

			List<MonoBehaviour> live = ActiveBehaviours();
			foreach (MonoBehaviour b in live)
			{
				if (!b.m_started && Alive(b))
				{
					b.m_started = true;
					Messages.Send(b, "Start");
				}
			}
			if (BeforeUpdate != null)
			{
				BeforeUpdate();
			}
			live = ActiveBehaviours();
			// FixedUpdate is sent exactly once per frame, right before Update, whatever the
			// frame's length. Unity instead runs zero or more FixedUpdate steps per frame, each of
			// fixedDeltaTime, to keep up with elapsed time.
			Send(live, "FixedUpdate");
			Send(live, "Update");
			RunInvokes();
			StepCoroutines(false);
			Send(ActiveBehaviours(), "LateUpdate");
			StepCoroutines(true);
			while (s_endOfFrame.Count > 0)
			{
				s_endOfFrame.Dequeue()();
			}
			RunDestroys();
			Input.EndFrame();
		}

		private static bool Alive(Behaviour b)
		{
			return !b.m_destroyed && b.enabled && b.gameObject != null && b.gameObject.activeInHierarchy;
		}

		private static List<MonoBehaviour> ActiveBehaviours()
		{
			List<MonoBehaviour> result = new List<MonoBehaviour>();
			foreach (GameObject go in GameObject.AllLive())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				foreach (Component c in go.m_components)
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && mb.enabled)
					{
						result.Add(mb);
					}
				}
			}
			return result;
		}

		private static void Send(List<MonoBehaviour> list, string message)
		{
			foreach (MonoBehaviour b in list)
			{
				if (!b.m_started || !Alive(b))
				{
					continue;
				}
				Messages.Send(b, message);
			}
		}

		// Sends a message to every active behaviour (OnApplicationQuit, OnLevelWasLoaded ...).
		public static void SendToAll(string message, params object[] args)
		{
			foreach (MonoBehaviour b in ActiveBehaviours())
			{
				if (args.Length == 0)
				{
					Messages.Send(b, message);
				}
				else
				{
					Messages.SendWithValue(b, message, args[0], true);
				}
			}
		}

		private static void RunInvokes()
		{
			foreach (InvokeEntry e in s_invokes.ToArray())
			{
				if (e.Cancelled || e.Target.m_destroyed)
				{
					s_invokes.Remove(e);
					continue;
				}
				if (Time.time < e.Next)
				{
					continue;
				}
				if (e.Rate > 0f)
				{
					e.Next += e.Rate;
				}
				else
				{
					s_invokes.Remove(e);
					e.Target.m_invokes.Remove(e);
				}
				if (!e.Target.m_gameObject.activeInHierarchy)
				{
					continue;
				}
				if (!Messages.Send(e.Target, e.Method))
				{
					Debug.LogError("Trying to Invoke method: " + e.Target.GetType().Name + "." + e.Method + " couldn't be called.");
				}
			}
		}

		private static void StepCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in s_coroutines.ToArray())
			{
				if (c.Done)
				{
					s_coroutines.Remove(c);
					continue;
				}
				if (c.IsReady(endOfFrame))
				{
					c.Step();
				}
				if (c.Done)
				{
					s_coroutines.Remove(c);
				}
			}
		}

		private static void RunDestroys()
		{
			foreach (KeyValuePair<Object, float> p in s_destroyLater.ToArray())
			{
				if (Time.time >= p.Value)
				{
					s_destroyLater.Remove(p);
					Object.DestroyNow(p.Key);
				}
			}
			Object[] now = s_destroyEndOfFrame.ToArray();
			s_destroyEndOfFrame.Clear();
			foreach (Object o in now)
			{
				Object.DestroyNow(o);
			}
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		private readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		private object m_wait;
		private float m_resumeAt;
		private int m_frame;
		internal readonly MonoBehaviour Owner;
		internal readonly IEnumerator Root;
		internal string MethodName;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Owner = owner;
			Root = routine;
			MethodName = methodName;
			m_stack.Push(routine);
		}

		internal bool Done { get; private set; }

		internal void Stop()
		{
			Done = true;
			Owner.m_coroutines.Remove(this);
		}

		internal bool IsReady(bool endOfFrame)
		{
			if (Done)
			{
				return false;
			}
			object w = m_wait;
			if (w is WaitForEndOfFrame)
			{
				return endOfFrame;
			}
			if (endOfFrame)
			{
				return false;
			}
			// A yielded WaitForFixedUpdate resumes in the next frame's step after Update, just
			// like yield null. Unity resumes it right after the next FixedUpdate step instead.
			if (w == null || w is WaitForFixedUpdate)
			{
				return Time.frameCount > m_frame;
			}
			if (w is WaitForSeconds)
			{
				return Time.time >= m_resumeAt;
			}
			Coroutine other = w as Coroutine;
			if (other != null)
			{
				return other.Done;
			}
			CustomYieldInstruction custom = w as CustomYieldInstruction;
			if (custom != null)
			{
				return !custom.keepWaiting;
			}
			AsyncOperation op = w as AsyncOperation;
			if (op != null)
			{
				return op.isDone;
			}
			return Time.frameCount > m_frame;
		}

		// Runs the routine until its next yield.
		internal void Step()
		{
			while (!Done)
			{
				if (Owner.m_destroyed || Owner.m_gameObject == null || !Owner.m_gameObject.activeInHierarchy)
				{
					Stop();
					return;
				}
				IEnumerator top = m_stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception ex)
				{
					Debug.LogException(ex, Owner);
					Stop();
					return;
				}
				if (!moved)
				{
					m_stack.Pop();
					if (m_stack.Count == 0)
					{
						Stop();
						return;
					}
					continue;
				}
				object current = top.Current;
				IEnumerator nested = current as IEnumerator;
				if (nested != null && !(current is CustomYieldInstruction))
				{
					m_stack.Push(nested);
					continue;
				}
				m_wait = current;
				m_frame = Time.frameCount;
				WaitForSeconds ws = current as WaitForSeconds;
				if (ws != null)
				{
					m_resumeAt = Time.time + ws.m_Seconds;
				}
				return;
			}
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public void Reset()
		{
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }

		public float progress
		{
			// Only ever 0 or 1 in this stub, while Unity reports fractional progress during a
			// load.
			get { return isDone ? 1f : 0f; }
		}

		public int priority { get; set; }

		/// <summary>
		/// Stored only, because the scene loads in this stub never read it. In Unity a false value
		/// holds a scene load back before activation.
		/// </summary>
		public bool allowSceneActivation { get; set; } = true;

		internal AsyncOperation()
		{
		}

		internal void Complete()
		{
			isDone = true;
		}
	}
}
