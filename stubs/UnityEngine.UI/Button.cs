// Stand-in for Unity's UI library (UnityEngine.UI): Button, which invokes onClick when it is clicked.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}

		/// <summary>A copy keeps no listeners added at run time.</summary>
		internal override void OnCloned(Component original)
		{
			base.OnCloned(original);
			m_OnClick = (ButtonClickedEvent)m_OnClick.CloneEmpty();
		}

		/// <summary>A click on an active, interactable button invokes onClick.</summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (!IsActive() || !IsInteractable())
			{
				return;
			}
			m_OnClick.Invoke();
		}
	}
}
