// Stand-in for Unity's UI event system (UnityEngine.EventSystems): the data passed with UI events.
namespace UnityEngine.EventSystems
{
	/// <summary>
	/// Event payloads: selection is read and set through the EventSystem, and pointer data holds
	/// positions and a click count.
	/// </summary>
	public class BaseEventData
	{
		private readonly EventSystem m_EventSystem;

		public BaseEventData(EventSystem eventSystem)
		{
			m_EventSystem = eventSystem;
		}

		public GameObject selectedObject
		{
			get { return m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null; }
			set
			{
				if (m_EventSystem != null)
				{
					m_EventSystem.SetSelectedGameObject(value, this);
				}
			}
		}
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public Vector2 position { get; set; }

		public Vector2 pressPosition { get; set; }

		public int clickCount { get; set; }
	}
}
