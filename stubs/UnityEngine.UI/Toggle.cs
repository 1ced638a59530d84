// Stand-in for Unity's UI library (UnityEngine.UI): Toggle and ToggleGroup; a toggle holds isOn and fires onValueChanged, a group keeps one toggle on.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Toggle : Selectable, IPointerClickHandler
	{
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		private bool m_IsOn;
		private ToggleGroup m_Group;

		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn
		{
			get { return m_IsOn; }
			set { Set(value); }
		}

		/// <summary>Setting a group leaves the old one and joins the new; a toggle that is on turns the others in the new group off.</summary>
		public ToggleGroup group
		{
			get { return m_Group; }
			set
			{
				m_Group = value;
				if (IsActive())
				{
					SetToggleGroup(value, true);
				}
			}
		}

		private void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
		{
			ToggleGroup oldGroup = m_Group;
			if (m_Group != null)
			{
				m_Group.UnregisterToggle(this);
			}
			if (setMemberValue)
			{
				m_Group = newGroup;
			}
			if (newGroup != null && IsActive())
			{
				newGroup.RegisterToggle(this);
				if (newGroup != oldGroup || setMemberValue)
				{
					if (m_IsOn)
					{
						newGroup.NotifyToggleOn(this);
					}
				}
			}
		}

		/// <summary>
		/// Stores the value and fires onValueChanged when it changed. In an active group the last
		/// toggle on stays on unless the group allows all off, and a toggle turned on turns the
		/// others off.
		/// </summary>
		private void Set(bool value)
		{
			if (m_IsOn == value)
			{
				return;
			}
			m_IsOn = value;
			if (m_Group != null && IsActive())
			{
				if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
				{
					m_IsOn = true;
					m_Group.NotifyToggleOn(this);
				}
			}
			onValueChanged.Invoke(m_IsOn);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			SetToggleGroup(m_Group, false);
		}

		protected override void OnDisable()
		{
			SetToggleGroup(null, false);
			base.OnDisable();
		}

		/// <summary>A copy keeps no listeners added at run time.</summary>
		internal override void OnCloned(Component original)
		{
			base.OnCloned(original);
			onValueChanged = (ToggleEvent)onValueChanged.CloneEmpty();
		}

		/// <summary>A click on an active, interactable toggle flips it.</summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (!IsActive() || !IsInteractable())
			{
				return;
			}
			isOn = !isOn;
		}

		protected override void OnDestroy()
		{
			if (m_Group != null)
			{
				m_Group.UnregisterToggle(this);
			}
			base.OnDestroy();
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		private List<Toggle> m_Toggles = new List<Toggle>();

		public bool allowSwitchOff { get; set; }

		/// <summary>A copy starts with no toggles; the copied toggles join it when they are enabled.</summary>
		internal override void OnCloned(Component original)
		{
			base.OnCloned(original);
			m_Toggles = new List<Toggle>();
		}

		public void RegisterToggle(Toggle toggle)
		{
			if (!m_Toggles.Contains(toggle))
			{
				m_Toggles.Add(toggle);
			}
		}

		public void UnregisterToggle(Toggle toggle)
		{
			m_Toggles.Remove(toggle);
		}

		/// <summary>Turns every other toggle of the group off.</summary>
		public void NotifyToggleOn(Toggle toggle)
		{
			foreach (Toggle t in m_Toggles.ToArray())
			{
				if (t != toggle)
				{
					t.isOn = false;
				}
			}
		}

		public bool AnyTogglesOn()
		{
			foreach (Toggle t in m_Toggles)
			{
				if (t.isOn)
				{
					return true;
				}
			}
			return false;
		}

		public IEnumerable<Toggle> ActiveToggles()
		{
			List<Toggle> on = new List<Toggle>();
			foreach (Toggle t in m_Toggles)
			{
				if (t.isOn)
				{
					on.Add(t);
				}
			}
			return on;
		}

		public void SetAllTogglesOff()
		{
			bool old = allowSwitchOff;
			allowSwitchOff = true;
			foreach (Toggle t in m_Toggles.ToArray())
			{
				t.isOn = false;
			}
			allowSwitchOff = old;
		}
	}
}
