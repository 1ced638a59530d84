// Stand-in for Unity's UI event system (UnityEngine.EventSystems): EventTrigger, which calls the callbacks registered per event type.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// EventTrigger answers only pointer down and up, unlike Unity's, which handles every event
	/// type; the matching entries' callbacks run in list order over a snapshot.
	/// </summary>
	public enum EventTriggerType
	{
		PointerDown,
		PointerUp
	}

	public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		public class TriggerEvent : UnityEvent<BaseEventData>
		{
		}

		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerDown;

			public TriggerEvent callback = new TriggerEvent();
		}

		public List<Entry> delegates;

		/// <summary>A copy has the same entries, without the listeners added at run time.</summary>
		internal override void OnCloned(Component original)
		{
			base.OnCloned(original);
			if (delegates == null)
			{
				return;
			}
			List<Entry> copy = new List<Entry>();
			foreach (Entry e in delegates)
			{
				Entry ce = new Entry();
				ce.eventID = e.eventID;
				ce.callback = e.callback != null ? (TriggerEvent)e.callback.CloneEmpty() : null;
				copy.Add(ce);
			}
			delegates = copy;
		}

		private void Execute(EventTriggerType id, BaseEventData eventData)
		{
			if (delegates == null)
			{
				return;
			}
			foreach (Entry entry in delegates.ToArray())
			{
				if (entry.eventID == id && entry.callback != null)
				{
					entry.callback.Invoke(eventData);
				}
			}
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			Execute(EventTriggerType.PointerDown, eventData);
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
			Execute(EventTriggerType.PointerUp, eventData);
		}
	}
}
