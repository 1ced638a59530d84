// Stand-in for the Unity engine (UnityEngine): GameObject, the object tree with its components, activation and messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum PrimitiveType
	{
		Sphere = 0,
		Capsule = 1,
		Cylinder = 2,
		Cube = 3,
		Plane = 4,
		Quad = 5
	}

	public sealed class GameObject : Object
	{
		private static readonly List<GameObject> s_live = new List<GameObject>();

		internal readonly List<Component> m_components = new List<Component>();
		private Transform m_transform;
		internal bool m_activeSelf = true;
		private string m_tag = "Untagged";
		internal bool m_dontDestroyOnLoad;
		private bool m_wasActive;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			m_transform = new Transform();
			AttachComponent(m_transform);
			lock (s_live)
			{
				s_live.Add(this);
			}
			m_wasActive = true;
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components)
			{
				AddComponent(t);
			}
		}

		// A prefab read from a view file is an asset: it is kept out of the scene's object list.
		internal void RemoveFromScene()
		{
			lock (s_live)
			{
				s_live.Remove(this);
			}
		}

		// Every GameObject not destroyed, in creation order.
		public static GameObject[] AllLive()
		{
			lock (s_live)
			{
				return s_live.ToArray();
			}
		}

		public Transform transform
		{
			get { return m_transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		/// <summary>
		/// Any int is stored here, whereas Unity accepts only layers 0 to 31 and logs an error for
		/// any other value.
		/// </summary>
		public int layer { get; set; }

		public bool isStatic { get; set; }

		public string tag
		{
			get { return m_tag; }
			// Any string is accepted here, and null or empty is stored as Untagged, whereas Unity
			// raises an error for a tag that is not defined in the project's tag list.
			set { m_tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}

		public bool activeSelf
		{
			get { return m_activeSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (m_destroyed)
				{
					return false;
				}
				Transform p = m_transform.parent;
				return m_activeSelf && (p == null || p.gameObject.activeInHierarchy);
			}
		}

		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public SceneManagement.Scene scene
		{
			// Always gives the active scene here, even for an object in another loaded scene,
			// whereas Unity gives the scene that the object belongs to.
			get { return SceneManagement.SceneManager.GetActiveScene(); }
		}

		public bool CompareTag(string tag)
		{
			// Plain string comparison here, so a tag that is not defined just gives false, whereas
			// Unity reports an error for it.
			return m_tag == tag;
		}

		// Unity 4 shortcut properties.
		public Camera camera
		{
			get { return GetComponent<Camera>(); }
		}

		public Collider collider
		{
			get { return GetComponent<Collider>(); }
		}

		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value)
			{
				return;
			}
			m_activeSelf = value;
			UpdateActiveTree();
		}

		public void SetActiveRecursively(bool state)
		{
			foreach (Transform t in m_transform.AllInTree())
			{
				t.gameObject.m_activeSelf = state;
			}
			UpdateActiveTree();
		}

		// Sends Awake/OnEnable/OnDisable to the tree under this object where its activity changed.
		internal void UpdateActiveTree()
		{
			foreach (Transform t in m_transform.AllInTree())
			{
				GameObject go = t.gameObject;
				bool now = go.activeInHierarchy;
				if (now == go.m_wasActive)
				{
					continue;
				}
				go.m_wasActive = now;
				if (now)
				{
					go.AwakeAndEnable();
				}
				else
				{
					foreach (Component c in go.m_components.ToArray())
					{
						Behaviour b = c as Behaviour;
						if (b != null && b.m_enableSent)
						{
							b.m_enableSent = false;
							Messages.Send(b, "OnDisable");
						}
						MonoBehaviour mb = c as MonoBehaviour;
						if (mb != null)
						{
							mb.StopAllCoroutines();
						}
					}
				}
			}
		}

		private void AwakeAndEnable()
		{
			Component[] comps = m_components.ToArray();
			foreach (Component c in comps)
			{
				if (!c.m_awoken && !c.m_destroyed && activeInHierarchy)
				{
					c.m_awoken = true;
					Messages.Send(c, "Awake");
				}
				RefreshBehaviour(c as Behaviour);
			}
		}

		internal void RefreshBehaviour(Behaviour b)
		{
			if (b == null || b.m_destroyed)
			{
				return;
			}
			bool want = b.enabled && activeInHierarchy;
			if (want && !b.m_enableSent)
			{
				b.m_enableSent = true;
				Messages.Send(b, "OnEnable");
			}
			else if (!want && b.m_enableSent)
			{
				b.m_enableSent = false;
				Messages.Send(b, "OnDisable");
			}
		}

		// ---- components ----

		private void AttachComponent(Component c)
		{
			c.m_gameObject = this;
			m_components.Add(c);
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(RectTransform) || componentType == typeof(Transform))
			{
				if (componentType == typeof(RectTransform) && !(m_transform is RectTransform))
				{
					ReplaceTransform(new RectTransform());
				}
				return m_transform;
			}
			foreach (object attr in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				RequireComponent rc = (RequireComponent)attr;
				foreach (Type req in new Type[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
				{
					if (req != null && GetComponent(req) == null)
					{
						AddComponent(req);
					}
				}
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			AttachComponent(c);
			if (activeInHierarchy)
			{
				c.m_awoken = true;
				Messages.Send(c, "Awake");
				RefreshBehaviour(c as Behaviour);
			}
			return c;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(string className)
		{
			Type t = FindType(className);
			return t == null ? null : AddComponent(t);
		}

		internal static Type FindType(string className)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(className, false);
				if (t == null)
				{
					t = a.GetType("UnityEngine." + className, false);
				}
				if (t != null && typeof(Component).IsAssignableFrom(t))
				{
					return t;
				}
			}
			return null;
		}

		private void ReplaceTransform(Transform next)
		{
			Transform old = m_transform;
			next.m_gameObject = this;
			next.CopyFrom(old);
			int idx = m_components.IndexOf(old);
			m_components[idx] = next;
			m_transform = next;
			old.m_destroyed = true;
		}

		private static bool Matches(object c, Type type)
		{
			return c != null && type.IsInstanceOfType(c);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
			{
				if (Matches(c, type))
				{
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_components)
			{
				if (c is T)
				{
					return (T)(object)c;
				}
			}
			return default(T);
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in m_components)
			{
				if (c.GetType().Name == type || c.GetType().FullName == type)
				{
					return c;
				}
			}
			return null;
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> result = new List<Component>();
			foreach (Component c in m_components)
			{
				if (Matches(c, type))
				{
					result.Add(c);
				}
			}
			return result.ToArray();
		}

		public T[] GetComponents<T>()
		{
			List<T> result = new List<T>();
			GetComponents(result);
			return result.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component c in m_components)
			{
				if (c is T)
				{
					results.Add((T)(object)c);
				}
			}
		}

		public Component GetComponentInChildren(Type type)
		{
			return GetComponentInChildren(type, false);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			Component[] all = GetComponentsInChildren(type, includeInactive);
			return all.Length > 0 ? all[0] : null;
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_transform; t != null; t = t.parent)
			{
				if (!t.gameObject.activeInHierarchy)
				{
					continue;
				}
				Component c = t.gameObject.GetComponent(type);
				if (c != null)
				{
					return c;
				}
			}
			return null;
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return GetComponentsInChildren(type, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> result = new List<Component>();
			foreach (Transform t in m_transform.AllInTree())
			{
				if (!includeInactive && !t.gameObject.activeInHierarchy)
				{
					continue;
				}
				foreach (Component c in t.gameObject.m_components)
				{
					if (Matches(c, type))
					{
						result.Add(c);
					}
				}
			}
			return result.ToArray();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> result = new List<T>();
			GetComponentsInChildren(includeInactive, result);
			return result.ToArray();
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			foreach (Transform t in m_transform.AllInTree())
			{
				if (!includeInactive && !t.gameObject.activeInHierarchy)
				{
					continue;
				}
				foreach (Component c in t.gameObject.m_components)
				{
					if (c is T)
					{
						results.Add((T)(object)c);
					}
				}
			}
		}

		public Component[] GetComponentsInParent(Type type)
		{
			return GetComponentsInParent(type, false);
		}

		public Component[] GetComponentsInParent(Type type, bool includeInactive)
		{
			List<Component> result = new List<Component>();
			for (Transform t = m_transform; t != null; t = t.parent)
			{
				if (!includeInactive && !t.gameObject.activeInHierarchy)
				{
					continue;
				}
				result.AddRange(t.gameObject.GetComponents(type));
			}
			return result.ToArray();
		}

		public T[] GetComponentsInParent<T>()
		{
			return GetComponentsInParent<T>(false);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<T> result = new List<T>();
			foreach (Component c in GetComponentsInParent(typeof(T), includeInactive))
			{
				result.Add((T)(object)c);
			}
			return result.ToArray();
		}

		// ---- messages ----

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, false, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, true, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, false, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			SendMessage(methodName, value, true, options);
		}

		private bool SendMessage(string methodName, object value, bool hasValue, SendMessageOptions options)
		{
			bool any = false;
			// Only destroyed components are skipped, so the object's own active state is never
			// checked here, whereas Unity does not deliver messages to an inactive object.
			foreach (Component c in m_components.ToArray())
			{
				if (!c.m_destroyed && Messages.SendWithValue(c, methodName, value, hasValue))
				{
					any = true;
				}
			}
			if (!any && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
			return any;
		}

		public void SendMessageUpwards(string methodName)
		{
			SendMessageUpwards(methodName, null, false, SendMessageOptions.RequireReceiver);
		}

		public void SendMessageUpwards(string methodName, object value)
		{
			SendMessageUpwards(methodName, value, true, SendMessageOptions.RequireReceiver);
		}

		public void SendMessageUpwards(string methodName, SendMessageOptions options)
		{
			SendMessageUpwards(methodName, null, false, options);
		}

		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			SendMessageUpwards(methodName, value, true, options);
		}

		private void SendMessageUpwards(string methodName, object value, bool hasValue, SendMessageOptions options)
		{
			bool any = false;
			for (Transform t = m_transform; t != null; t = t.parent)
			{
				if (t.gameObject.SendMessage(methodName, value, hasValue, SendMessageOptions.DontRequireReceiver))
				{
					any = true;
				}
			}
			if (!any && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public void BroadcastMessage(string methodName)
		{
			BroadcastMessage(methodName, null, false, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			BroadcastMessage(methodName, parameter, true, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			BroadcastMessage(methodName, null, false, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			BroadcastMessage(methodName, parameter, true, options);
		}

		private void BroadcastMessage(string methodName, object value, bool hasValue, SendMessageOptions options)
		{
			bool any = false;
			foreach (Transform t in m_transform.AllInTree())
			{
				if (t.gameObject.activeInHierarchy && t.gameObject.SendMessage(methodName, value, hasValue, SendMessageOptions.DontRequireReceiver))
				{
					any = true;
				}
			}
			if (!any && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
			}
		}

		// ---- find ----

		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach (GameObject go in AllLive())
			{
				if (!go.activeInHierarchy || go.name != first)
				{
					continue;
				}
				if (name.StartsWith("/") && go.transform.parent != null)
				{
					continue;
				}
				if (slash < 0)
				{
					return go;
				}
				Transform t = go.transform.Find(path.Substring(slash + 1));
				if (t != null && t.gameObject.activeInHierarchy)
				{
					return t.gameObject;
				}
			}
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectWithTag(tag);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> result = new List<GameObject>();
			foreach (GameObject go in AllLive())
			{
				if (go.activeInHierarchy && go.m_tag == tag)
				{
					result.Add(go);
				}
			}
			return result.ToArray();
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			// The filter gets no mesh here and the renderer gets no material, whereas Unity fills
			// them with the built-in primitive mesh and the default material.
			go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>();
			switch (type)
			{
				case PrimitiveType.Sphere:
					go.AddComponent<SphereCollider>();
					break;
				case PrimitiveType.Capsule:
					go.AddComponent<CapsuleCollider>();
					break;
				// Cube, Cylinder, Plane and Quad all get a box collider here, whereas Unity gives
				// the cylinder a capsule collider and the plane and quad a mesh collider.
				default:
					go.AddComponent<BoxCollider>();
					break;
			}
			return go;
		}

		// ---- destroy and copy ----

		internal void DestroyTree()
		{
			if (m_destroyed)
			{
				return;
			}
			List<Transform> tree = m_transform.AllInTree();
			for (int i = tree.Count - 1; i >= 0; i--)
			{
				GameObject go = tree[i].gameObject;
				foreach (Component c in go.m_components.ToArray())
				{
					Behaviour b = c as Behaviour;
					if (b != null && b.m_enableSent)
					{
						b.m_enableSent = false;
						Messages.Send(c, "OnDisable");
					}
				}
			}
			for (int i = tree.Count - 1; i >= 0; i--)
			{
				GameObject go = tree[i].gameObject;
				foreach (Component c in go.m_components.ToArray())
				{
					if (c.m_awoken)
					{
						Messages.Send(c, "OnDestroy");
					}
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null)
					{
						mb.StopAllCoroutines();
						mb.CancelInvoke();
					}
				}
			}
			m_transform.DetachFromParent();
			foreach (Transform t in tree)
			{
				GameObject go = t.gameObject;
				foreach (Component c in go.m_components)
				{
					c.OnObjectDestroyed();
					c.m_destroyed = true;
				}
				go.m_destroyed = true;
				lock (s_live)
				{
					s_live.Remove(go);
				}
			}
		}

		// Copies the tree under src: new objects, components copied member by member.
		internal static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(src.name);
			copy.m_activeSelf = src.m_activeSelf;
			copy.m_wasActive = false;
			copy.m_tag = src.m_tag;
			copy.layer = src.layer;
			copy.isStatic = src.isStatic;
			copy.hideFlags = src.hideFlags;
			map[src] = copy;
			if (src.m_transform is RectTransform)
			{
				copy.ReplaceTransform(new RectTransform());
			}
			copy.m_transform.CopyFrom(src.m_transform);
			map[src.m_transform] = copy.m_transform;
			foreach (Component c in src.m_components)
			{
				if (c is Transform)
				{
					continue;
				}
				Component cc = (Component)c.ShallowCopy();
				cc.m_gameObject = copy;
				cc.m_awoken = false;
				Behaviour b = cc as Behaviour;
				if (b != null)
				{
					b.m_enableSent = false;
				}
				MonoBehaviour mb = cc as MonoBehaviour;
				if (mb != null)
				{
					mb.ResetRuntimeState();
				}
				cc.OnCloned(c);
				copy.m_components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in src.m_transform.ChildList())
			{
				GameObject childCopy = CloneTree(child.gameObject, map);
				childCopy.m_transform.AttachTo(copy.m_transform);
			}
			return copy;
		}

		// Remaps references into the copied tree; the caller then wakes the copy.
		internal static void AfterClone(GameObject root, Dictionary<Object, Object> map)
		{
			foreach (Object o in map.Values)
			{
				Component c = o as Component;
				if (c != null && !(c is Transform))
				{
					Remap(c, map);
				}
			}
			foreach (Transform t in root.m_transform.AllInTree())
			{
				t.gameObject.m_wasActive = false;
			}
		}

		private static void Remap(object target, Dictionary<Object, Object> map)
		{
			for (Type t = target.GetType(); t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly && f.DeclaringType.Assembly == typeof(Object).Assembly)
					{
						continue;
					}
					object v = f.GetValue(target);
					if (v == null)
					{
						continue;
					}
					Object uo = v as Object;
					if (uo != null)
					{
						Object mapped;
						if (map.TryGetValue(uo, out mapped))
						{
							f.SetValue(target, mapped);
						}
						continue;
					}
					if (v is Array && typeof(Object).IsAssignableFrom(v.GetType().GetElementType()))
					{
						Array arr = (Array)((Array)v).Clone();
						for (int i = 0; i < arr.Length; i++)
						{
							Object e = arr.GetValue(i) as Object;
							Object mapped;
							if ((object)e != null && map.TryGetValue(e, out mapped))
							{
								arr.SetValue(mapped, i);
							}
						}
						f.SetValue(target, arr);
						continue;
					}
					Type vt = v.GetType();
					if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>) && typeof(Object).IsAssignableFrom(vt.GetGenericArguments()[0]))
					{
						IList src = (IList)v;
						IList list = (IList)Activator.CreateInstance(vt);
						foreach (object e in src)
						{
							Object mapped;
							Object eo = e as Object;
							list.Add((object)eo != null && map.TryGetValue(eo, out mapped) ? mapped : e);
						}
						f.SetValue(target, list);
					}
				}
			}
		}

		internal static void DestroySceneObjects()
		{
			foreach (GameObject go in AllLive())
			{
				if (!go.m_destroyed && go.m_transform.parent == null && !go.m_dontDestroyOnLoad)
				{
					go.DestroyTree();
				}
			}
		}
	}
}
