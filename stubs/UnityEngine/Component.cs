// Stand-in for the Unity engine (UnityEngine): Component, Behaviour and MonoBehaviour with messages, Invoke and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;
		internal bool m_awoken;

		public GameObject gameObject
		{
			get { return m_gameObject; }
		}

		public Transform transform
		{
			get { return m_gameObject != null ? m_gameObject.transform : null; }
		}

		public string tag
		{
			get { return m_gameObject.tag; }
			set { m_gameObject.tag = value; }
		}

		public override string name
		{
			get { return m_gameObject != null ? m_gameObject.name : base.name; }
			set
			{
				if (m_gameObject != null)
				{
					m_gameObject.name = value;
				}
				else
				{
					base.name = value;
				}
			}
		}

		public bool CompareTag(string tag)
		{
			return m_gameObject.CompareTag(tag);
		}

		public Component GetComponent(Type type)
		{
			return m_gameObject.GetComponent(type);
		}

		public T GetComponent<T>()
		{
			return m_gameObject.GetComponent<T>();
		}

		public Component GetComponent(string type)
		{
			return m_gameObject.GetComponent(type);
		}

		public Component GetComponentInChildren(Type t)
		{
			return m_gameObject.GetComponentInChildren(t);
		}

		public Component GetComponentInChildren(Type t, bool includeInactive)
		{
			return m_gameObject.GetComponentInChildren(t, includeInactive);
		}

		public T GetComponentInChildren<T>()
		{
			return m_gameObject.GetComponentInChildren<T>();
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return m_gameObject.GetComponentInChildren<T>(includeInactive);
		}

		public Component GetComponentInParent(Type t)
		{
			return m_gameObject.GetComponentInParent(t);
		}

		public T GetComponentInParent<T>()
		{
			return m_gameObject.GetComponentInParent<T>();
		}

		public Component[] GetComponents(Type type)
		{
			return m_gameObject.GetComponents(type);
		}

		public T[] GetComponents<T>()
		{
			return m_gameObject.GetComponents<T>();
		}

		public void GetComponents<T>(List<T> results)
		{
			m_gameObject.GetComponents(results);
		}

		public Component[] GetComponentsInChildren(Type t)
		{
			return m_gameObject.GetComponentsInChildren(t);
		}

		public Component[] GetComponentsInChildren(Type t, bool includeInactive)
		{
			return m_gameObject.GetComponentsInChildren(t, includeInactive);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return m_gameObject.GetComponentsInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return m_gameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
		{
			m_gameObject.GetComponentsInChildren(includeInactive, result);
		}

		public void GetComponentsInChildren<T>(List<T> results)
		{
			m_gameObject.GetComponentsInChildren(false, results);
		}

		public Component[] GetComponentsInParent(Type t)
		{
			return m_gameObject.GetComponentsInParent(t);
		}

		public Component[] GetComponentsInParent(Type t, bool includeInactive)
		{
			return m_gameObject.GetComponentsInParent(t, includeInactive);
		}

		public T[] GetComponentsInParent<T>()
		{
			return m_gameObject.GetComponentsInParent<T>();
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			return m_gameObject.GetComponentsInParent<T>(includeInactive);
		}

		public void SendMessage(string methodName)
		{
			m_gameObject.SendMessage(methodName);
		}

		public void SendMessage(string methodName, object value)
		{
			m_gameObject.SendMessage(methodName, value);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			m_gameObject.SendMessage(methodName, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			m_gameObject.SendMessage(methodName, value, options);
		}

		public void SendMessageUpwards(string methodName)
		{
			m_gameObject.SendMessageUpwards(methodName);
		}

		public void SendMessageUpwards(string methodName, object value)
		{
			m_gameObject.SendMessageUpwards(methodName, value);
		}

		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			m_gameObject.SendMessageUpwards(methodName, value, options);
		}

		public void SendMessageUpwards(string methodName, SendMessageOptions options)
		{
			m_gameObject.SendMessageUpwards(methodName, options);
		}

		public void BroadcastMessage(string methodName)
		{
			m_gameObject.BroadcastMessage(methodName);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			m_gameObject.BroadcastMessage(methodName, parameter);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			m_gameObject.BroadcastMessage(methodName, parameter, options);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			m_gameObject.BroadcastMessage(methodName, options);
		}

		// Unity 4 shortcut properties.
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }

		// Called on a copy made by Instantiate, to give it its own copies of the original's collections.
		internal virtual void OnCloned(Component original)
		{
		}

		internal void DestroyComponent()
		{
			if (m_destroyed)
			{
				return;
			}
			Behaviour b = this as Behaviour;
			if (b != null && b.m_enableSent)
			{
				b.m_enableSent = false;
				Messages.Send(this, "OnDisable");
			}
			if (m_awoken)
			{
				Messages.Send(this, "OnDestroy");
			}
			MonoBehaviour mb = this as MonoBehaviour;
			if (mb != null)
			{
				mb.StopAllCoroutines();
				mb.CancelInvoke();
			}
			if (m_gameObject != null)
			{
				m_gameObject.m_components.Remove(this);
			}
			OnObjectDestroyed();
			m_destroyed = true;
		}
	}

	public class Behaviour : Component
	{
		private bool m_enabled = true;
		internal bool m_enableSent;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value)
				{
					return;
				}
				m_enabled = value;
				if (m_gameObject != null)
				{
					m_gameObject.RefreshBehaviour(this);
				}
			}
		}

		public bool isActiveAndEnabled
		{
			get { return m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy; }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal List<Coroutine> m_coroutines = new List<Coroutine>();
		internal List<PlayerLoop.InvokeEntry> m_invokes = new List<PlayerLoop.InvokeEntry>();
		internal bool m_started;

		internal void ResetRuntimeState()
		{
			m_coroutines = new List<Coroutine>();
			m_invokes = new List<PlayerLoop.InvokeEntry>();
			m_started = false;
		}

		public bool useGUILayout { get; set; }

		public static void print(object message)
		{
			Debug.Log(message);
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			if (m_gameObject == null || !m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine, null);
			m_coroutines.Add(c);
			PlayerLoop.AddCoroutine(c);
			c.Step();
			return c;
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Messages.Find(GetType(), methodName, value == null ? 0 : 1);
			if (m == null)
			{
				m = Messages.Find(GetType(), methodName, 0);
			}
			if (m == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			object[] args = m.GetParameters().Length == 1 ? new object[] { value } : new object[0];
			IEnumerator e = m.Invoke(this, args) as IEnumerator;
			if (e == null)
			{
				return null;
			}
			Coroutine c = StartCoroutine(e);
			if (c != null)
			{
				c.MethodName = methodName;
			}
			return c;
		}

		public Coroutine StartCoroutine_Auto(IEnumerator routine)
		{
			return StartCoroutine(routine);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in m_coroutines.ToArray())
			{
				if (c.Root == routine)
				{
					c.Stop();
				}
			}
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
			{
				routine.Stop();
			}
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in m_coroutines.ToArray())
			{
				if (c.MethodName == methodName)
				{
					c.Stop();
				}
			}
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in m_coroutines.ToArray())
			{
				c.Stop();
			}
		}

		public void Invoke(string methodName, float time)
		{
			PlayerLoop.AddInvoke(this, methodName, time, -1f);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			PlayerLoop.AddInvoke(this, methodName, time, repeatRate);
		}

		public void CancelInvoke()
		{
			foreach (PlayerLoop.InvokeEntry e in m_invokes)
			{
				e.Cancelled = true;
			}
			m_invokes.Clear();
		}

		public void CancelInvoke(string methodName)
		{
			foreach (PlayerLoop.InvokeEntry e in m_invokes.ToArray())
			{
				if (e.Method == methodName)
				{
					e.Cancelled = true;
					m_invokes.Remove(e);
				}
			}
		}

		public bool IsInvoking()
		{
			return m_invokes.Count > 0;
		}

		public bool IsInvoking(string methodName)
		{
			foreach (PlayerLoop.InvokeEntry e in m_invokes)
			{
				if (e.Method == methodName)
				{
					return true;
				}
			}
			return false;
		}
	}

	// Finds and calls the engine's messages (Awake, Start, Update ...) on MonoBehaviours by name.
	internal static class Messages
	{
		private static readonly Dictionary<string, MethodInfo> s_cache = new Dictionary<string, MethodInfo>();

		internal static MethodInfo Find(Type type, string name, int argCount)
		{
			string key = type.AssemblyQualifiedName + ":" + name + ":" + argCount;
			lock (s_cache)
			{
				MethodInfo found;
				if (s_cache.TryGetValue(key, out found))
				{
					return found;
				}
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argCount)
						{
							found = m;
							break;
						}
					}
					if (found != null)
					{
						break;
					}
				}
				s_cache[key] = found;
				return found;
			}
		}

		internal static bool Has(Component c, string name)
		{
			return c is MonoBehaviour && Find(c.GetType(), name, 0) != null;
		}

		// Sends a message without arguments; a method returning IEnumerator runs as a coroutine.
		internal static bool Send(Component c, string name)
		{
			if (!(c is MonoBehaviour))
			{
				return false;
			}
			MethodInfo m = Find(c.GetType(), name, 0);
			if (m == null)
			{
				return false;
			}
			Call(c, m, new object[0]);
			return true;
		}

		internal static bool SendWithValue(Component c, string name, object value, bool hasValue)
		{
			if (!(c is MonoBehaviour))
			{
				return false;
			}
			MethodInfo m = hasValue ? Find(c.GetType(), name, 1) : null;
			object[] args;
			if (m != null)
			{
				args = new object[] { value };
			}
			else
			{
				m = Find(c.GetType(), name, 0);
				if (m == null && !hasValue)
				{
					m = Find(c.GetType(), name, 1);
					args = new object[] { null };
				}
				else
				{
					args = new object[0];
				}
			}
			if (m == null)
			{
				return false;
			}
			Call(c, m, args);
			return true;
		}

		private static void Call(Component c, MethodInfo m, object[] args)
		{
			try
			{
				object r = m.Invoke(c, args);
				IEnumerator e = r as IEnumerator;
				if (e != null && c is MonoBehaviour)
				{
					((MonoBehaviour)c).StartCoroutine(e);
				}
			}
			catch (TargetInvocationException ex)
			{
				Debug.LogException(ex.InnerException ?? ex, c);
			}
		}
	}
}
