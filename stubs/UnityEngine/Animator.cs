// Stand-in for the Unity engine (UnityEngine): Animator keeps its parameters and the state each layer was told to play (no clips, no root motion); legacy Animation keeps its clips' play times.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Parameters and state paths are keyed by StringToHash. Layers are created lazily by Layer on
	/// first use, with weight 1 for the base layer and 0 for the others, each starting in the
	/// controller's default state. Nothing in the Animator advances with time.
	/// </summary>
	public class RuntimeAnimatorController : Object
	{
		// Layer names in order; state paths are "<layer>.<state>".
		public List<string> layers = new List<string> { "Base Layer" };

		// The state each layer starts in, by layer index.
		public List<string> defaultStates = new List<string>();
	}

	public struct AnimatorStateInfo
	{
		internal int m_FullPath;
		internal int m_Name;
		internal float m_NormalizedTime;
		internal float m_Length;

		public int nameHash
		{
			get { return m_FullPath; }
		}

		public float normalizedTime
		{
			get { return m_NormalizedTime; }
		}

		public float length
		{
			get { return m_Length; }
		}

		public bool IsName(string name)
		{
			int h = Animator.StringToHash(name);
			return h == m_FullPath || h == m_Name;
		}
	}

	public struct AnimatorTransitionInfo
	{
		internal float m_NormalizedTime;

		public float normalizedTime
		{
			get { return m_NormalizedTime; }
		}
	}

	public enum AnimatorCullingMode
	{
		AlwaysAnimate = 0,
		CullUpdateTransforms = 1,
		CullCompletely = 2
	}

	public class Animator : Behaviour
	{
		private sealed class LayerState
		{
			public int FullPath;
			public int ShortName;
			public float NormalizedTime;
			public float StartTime;
			public float Weight;
		}

		private static readonly uint[] s_crc = MakeCrcTable();

		private Dictionary<int, float> m_floats = new Dictionary<int, float>();
		private Dictionary<int, int> m_ints = new Dictionary<int, int>();
		private Dictionary<int, bool> m_bools = new Dictionary<int, bool>();
		private List<LayerState> m_layers = new List<LayerState>();
		private RuntimeAnimatorController m_controller;

		public float speed { get; set; } = 1f;

		public bool applyRootMotion { get; set; }

		public AnimatorCullingMode cullingMode { get; set; }

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_controller; }
			set
			{
				m_controller = value;
				m_layers = new List<LayerState>();
			}
		}

		internal override void OnCloned(Component original)
		{
			m_floats = new Dictionary<int, float>(m_floats);
			m_ints = new Dictionary<int, int>(m_ints);
			m_bools = new Dictionary<int, bool>(m_bools);
			m_layers = new List<LayerState>();
		}

		private static uint[] MakeCrcTable()
		{
			uint[] table = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint c = i;
				for (int k = 0; k < 8; k++)
				{
					c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				}
				table[i] = c;
			}
			return table;
		}

		// CRC-32 of the UTF-8 name.
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name ?? string.Empty))
			{
				crc = s_crc[(crc ^ b) & 0xFF] ^ (crc >> 8);
			}
			return (int)(crc ^ 0xFFFFFFFFu);
		}

		public int layerCount
		{
			get { return m_controller != null ? m_controller.layers.Count : 1; }
		}

		public string GetLayerName(int layerIndex)
		{
			if (m_controller != null && layerIndex >= 0 && layerIndex < m_controller.layers.Count)
			{
				return m_controller.layers[layerIndex];
			}
			return layerIndex == 0 ? "Base Layer" : "Layer " + layerIndex;
		}

		private LayerState Layer(int index)
		{
			if (index < 0)
			{
				index = 0;
			}
			while (m_layers.Count <= index)
			{
				int i = m_layers.Count;
				LayerState ls = new LayerState { Weight = i == 0 ? 1f : 0f, StartTime = Time.time };
				if (m_controller != null && i < m_controller.defaultStates.Count && !string.IsNullOrEmpty(m_controller.defaultStates[i]))
				{
					string state = m_controller.defaultStates[i];
					ls.FullPath = StringToHash(GetLayerName(i) + "." + state);
					ls.ShortName = StringToHash(state);
				}
				m_layers.Add(ls);
			}
			return m_layers[index];
		}

		// ---- parameters ----

		public void SetFloat(string name, float value)
		{
			SetFloat(StringToHash(name), value);
		}

		/// <summary>
		/// Accepts and stores any id, whereas Unity warns when the controller has no such
		/// parameter.
		/// </summary>
		public void SetFloat(int id, float value)
		{
			m_floats[id] = value;
		}

		/// <summary>
		/// Sets the value at once, ignoring dampTime and deltaTime, whereas Unity eases towards it.
		/// </summary>
		public void SetFloat(string name, float value, float dampTime, float deltaTime)
		{
			SetFloat(name, value);
		}

		public float GetFloat(string name)
		{
			return GetFloat(StringToHash(name));
		}

		public float GetFloat(int id)
		{
			float v;
			return m_floats.TryGetValue(id, out v) ? v : 0f;
		}

		public void SetInteger(string name, int value)
		{
			SetInteger(StringToHash(name), value);
		}

		public void SetInteger(int id, int value)
		{
			m_ints[id] = value;
		}

		public int GetInteger(string name)
		{
			return GetInteger(StringToHash(name));
		}

		public int GetInteger(int id)
		{
			int v;
			return m_ints.TryGetValue(id, out v) ? v : 0;
		}

		public void SetBool(string name, bool value)
		{
			SetBool(StringToHash(name), value);
		}

		public void SetBool(int id, bool value)
		{
			m_bools[id] = value;
		}

		public bool GetBool(string name)
		{
			return GetBool(StringToHash(name));
		}

		public bool GetBool(int id)
		{
			bool v;
			return m_bools.TryGetValue(id, out v) && v;
		}

		// A trigger is a bool that stays set until reset (no state machine consumes it here).
		public void SetTrigger(string name)
		{
			SetBool(name, true);
		}

		public void SetTrigger(int id)
		{
			SetBool(id, true);
		}

		public void ResetTrigger(string name)
		{
			SetBool(name, false);
		}

		public void ResetTrigger(int id)
		{
			SetBool(id, false);
		}

		// ---- layers and states ----

		public float GetLayerWeight(int layerIndex)
		{
			return Layer(layerIndex).Weight;
		}

		public void SetLayerWeight(int layerIndex, float weight)
		{
			Layer(layerIndex).Weight = weight;
		}

		public void Play(string stateName)
		{
			Play(stateName, -1, float.NegativeInfinity);
		}

		public void Play(string stateName, int layer)
		{
			Play(stateName, layer, float.NegativeInfinity);
		}

		public void Play(string stateName, int layer, float normalizedTime)
		{
			// Layer -1 always means the base layer here, whereas Unity plays the first state with
			// that name in any layer.
			int index = layer < 0 ? 0 : layer;
			string layerName = GetLayerName(index);
			string full = stateName.StartsWith(layerName + ".", StringComparison.Ordinal) ? stateName : layerName + "." + stateName;
			int dot = full.LastIndexOf('.');
			LayerState ls = Layer(index);
			ls.FullPath = StringToHash(full);
			ls.ShortName = StringToHash(full.Substring(dot + 1));
			ls.NormalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
			ls.StartTime = Time.time;
		}

		public void Play(int stateNameHash)
		{
			Play(stateNameHash, -1, float.NegativeInfinity);
		}

		public void Play(int stateNameHash, int layer)
		{
			Play(stateNameHash, layer, float.NegativeInfinity);
		}

		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			// After playing by hash, IsName with a short state name fails unless that state was
			// already current, because the short name is unknown here.
			LayerState ls = Layer(layer);
			if (ls.FullPath != stateNameHash)
			{
				ls.ShortName = 0;
			}
			ls.FullPath = stateNameHash;
			ls.NormalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
			ls.StartTime = Time.time;
		}

		/// <summary>
		/// Ignores transitionDuration and switches at once, whereas Unity blends over that time.
		/// </summary>
		public void CrossFade(string stateName, float transitionDuration)
		{
			Play(stateName, -1, float.NegativeInfinity);
		}

		public void CrossFade(string stateName, float transitionDuration, int layer)
		{
			Play(stateName, layer, float.NegativeInfinity);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			LayerState ls = Layer(layerIndex);
			AnimatorStateInfo info;
			info.m_FullPath = ls.FullPath;
			info.m_Name = ls.ShortName;
			info.m_NormalizedTime = ls.NormalizedTime;
			// Always 0 here, whereas Unity gives the state's duration.
			info.m_Length = 0f;
			return info;
		}

		// States change at once here, so no transition is ever in progress.
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
		{
			return default(AnimatorStateInfo);
		}

		public bool IsInTransition(int layerIndex)
		{
			return false;
		}

		public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex)
		{
			return default(AnimatorTransitionInfo);
		}

		public void Rebind()
		{
			m_layers = new List<LayerState>();
		}

		/// <summary>
		/// Does nothing, so normalizedTime stays where Play set it, whereas Unity advances the
		/// states by deltaTime.
		/// </summary>
		public void Update(float deltaTime)
		{
		}
	}

	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8
	}

	public enum PlayMode
	{
		StopSameLayer = 0,
		StopAll = 4
	}

	public sealed class AnimationClip : Object
	{
		public float length { get; set; }

		public float frameRate { get; set; } = 30f;

		public WrapMode wrapMode { get; set; }
	}

	// A clip's play state; its time runs with Time.time while it plays.
	public sealed class AnimationState
	{
		private float m_time;
		private float m_startedAt;
		internal bool m_playing;

		internal AnimationState(string name, AnimationClip clip)
		{
			this.name = name;
			this.clip = clip;
			wrapMode = clip != null ? clip.wrapMode : WrapMode.Default;
		}

		public string name { get; set; }

		public AnimationClip clip { get; private set; }

		public float speed { get; set; } = 1f;

		public float weight { get; set; } = 1f;

		public int layer { get; set; }

		public WrapMode wrapMode { get; set; }

		public bool enabled
		{
			get { return m_playing; }
			set { if (value && !m_playing) { Start(m_time); } m_playing = value; }
		}

		public float length
		{
			get { return clip != null ? clip.length : 0f; }
		}

		public float time
		{
			// Elapsed time is multiplied by the current speed, so a change of speed rescales the
			// whole run. For example, 3 s played at speed 1 reads 6 once speed becomes 2, whereas
			// Unity's time only changes with later frames.
			get { return m_playing ? m_time + (Time.time - m_startedAt) * speed : m_time; }
			set { m_time = value; m_startedAt = Time.time; }
		}

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}

		internal void Start(float at)
		{
			m_time = at;
			m_startedAt = Time.time;
			m_playing = true;
		}

		internal bool IsPlaying
		{
			get
			{
				if (!m_playing)
				{
					return false;
				}
				if (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever)
				{
					return true;
				}
				if (time >= length)
				{
					m_playing = false;
				}
				return m_playing;
			}
		}
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		private List<AnimationState> m_states = new List<AnimationState>();

		public AnimationClip clip { get; set; }

		public bool playAutomatically { get; set; } = true;

		public WrapMode wrapMode { get; set; }

		internal override void OnCloned(Component original)
		{
			List<AnimationState> states = new List<AnimationState>();
			foreach (AnimationState s in m_states)
			{
				states.Add(new AnimationState(s.name, s.clip));
			}
			m_states = states;
		}

		public AnimationState this[string name]
		{
			get
			{
				foreach (AnimationState s in m_states)
				{
					if (s.name == name)
					{
						return s;
					}
				}
				return null;
			}
		}

		public int GetClipCount()
		{
			return m_states.Count;
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			RemoveClip(newName);
			m_states.Add(new AnimationState(newName, clip));
		}

		public void RemoveClip(string clipName)
		{
			m_states.RemoveAll(s => s.name == clipName);
		}

		public AnimationClip GetClip(string name)
		{
			AnimationState s = this[name];
			return s != null ? s.clip : null;
		}

		public bool Play()
		{
			return clip != null && Play(clip.name);
		}

		public bool Play(string animation)
		{
			return Play(animation, PlayMode.StopSameLayer);
		}

		public bool Play(string animation, PlayMode mode)
		{
			AnimationState target = this[animation];
			if (target == null)
			{
				return false;
			}
			foreach (AnimationState s in m_states)
			{
				if (s != target && (mode == PlayMode.StopAll || s.layer == target.layer))
				{
					s.m_playing = false;
				}
			}
			target.Start(0f);
			return true;
		}

		public void CrossFade(string animation)
		{
			Play(animation);
		}

		/// <summary>
		/// Ignores fadeLength and plays at once, whereas Unity fades over that time.
		/// </summary>
		public void CrossFade(string animation, float fadeLength)
		{
			Play(animation);
		}

		public bool IsPlaying(string name)
		{
			AnimationState s = this[name];
			return s != null && s.IsPlaying;
		}

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState s in m_states)
				{
					if (s.IsPlaying)
					{
						return true;
					}
				}
				return false;
			}
		}

		public void Stop()
		{
			foreach (AnimationState s in m_states)
			{
				s.m_playing = false;
			}
		}

		public void Stop(string name)
		{
			AnimationState s = this[name];
			if (s != null)
			{
				s.m_playing = false;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return m_states.ToArray().GetEnumerator();
		}
	}
}
