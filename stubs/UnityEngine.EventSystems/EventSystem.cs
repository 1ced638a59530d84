// Stand-in for Unity's UI event system (UnityEngine.EventSystems): EventSystem, the current selection and drag threshold.
namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		private GameObject m_CurrentSelected;

		public static EventSystem current { get; set; }

		public int pixelDragThreshold { get; set; } = 5;

		public GameObject currentSelectedGameObject
		{
			get { return m_CurrentSelected; }
		}

		public bool alreadySelecting { get; private set; }

		public void SetSelectedGameObject(GameObject selected)
		{
			SetSelectedGameObject(selected, new BaseEventData(this));
		}

		/// <summary>Moves the selection: the old object is told it was deselected and the new one that it was selected.</summary>
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (alreadySelecting || selected == m_CurrentSelected)
			{
				return;
			}
			alreadySelecting = true;
			try
			{
				if (pointer == null)
				{
					pointer = new BaseEventData(this);
				}
				GameObject old = m_CurrentSelected;
				m_CurrentSelected = selected;
				if (old != null)
				{
					foreach (IDeselectHandler h in old.GetComponents<IDeselectHandler>())
					{
						h.OnDeselect(pointer);
					}
				}
				if (selected != null)
				{
					foreach (ISelectHandler h in selected.GetComponents<ISelectHandler>())
					{
						h.OnSelect(pointer);
					}
				}
			}
			finally
			{
				alreadySelecting = false;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			current = this;
		}

		protected override void OnDisable()
		{
			if (current == this)
			{
				current = null;
			}
			base.OnDisable();
		}
	}
}
