// Stand-in for Unity's UI library (UnityEngine.UI): InputField, holding its text (shown in its Text child) and firing onValueChange and onEndEdit.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class InputField : Selectable, IPointerClickHandler, ISelectHandler, IDeselectHandler
	{
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		public class SubmitEvent : UnityEvent<string>
		{
		}

		private string m_Text = string.Empty;
		private int m_CharacterLimit;
		private bool m_Focused;

		public OnChangeEvent onValueChange = new OnChangeEvent();

		public SubmitEvent onEndEdit = new SubmitEvent();

		/// <summary>The Text that shows the field's value.</summary>
		public Text textComponent { get; set; }

		/// <summary>Setting the text cuts it to characterLimit (0 is no limit), shows it and fires onValueChange when it changed.</summary>
		public string text
		{
			get { return m_Text; }
			set
			{
				value = value ?? string.Empty;
				if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit)
				{
					value = value.Substring(0, m_CharacterLimit);
				}
				if (m_Text == value)
				{
					return;
				}
				m_Text = value;
				if (textComponent != null)
				{
					textComponent.text = m_Text;
				}
				onValueChange.Invoke(m_Text);
			}
		}

		public int characterLimit
		{
			get { return m_CharacterLimit; }
			set
			{
				m_CharacterLimit = Mathf.Max(0, value);
				text = m_Text;
			}
		}

		public bool isFocused
		{
			get { return m_Focused; }
		}

		/// <summary>A copy keeps no listeners added at run time and is not focused.</summary>
		internal override void OnCloned(Component original)
		{
			base.OnCloned(original);
			onValueChange = (OnChangeEvent)onValueChange.CloneEmpty();
			onEndEdit = (SubmitEvent)onEndEdit.CloneEmpty();
			m_Focused = false;
		}

		public void ActivateInputField()
		{
			if (!IsActive() || !IsInteractable())
			{
				return;
			}
			m_Focused = true;
		}

		/// <summary>Ends editing: a focused field loses focus and fires onEndEdit with its text.</summary>
		public void DeactivateInputField()
		{
			if (!m_Focused)
			{
				return;
			}
			m_Focused = false;
			onEndEdit.Invoke(m_Text);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			ActivateInputField();
		}

		public virtual void OnSelect(BaseEventData eventData)
		{
			ActivateInputField();
		}

		public virtual void OnDeselect(BaseEventData eventData)
		{
			DeactivateInputField();
		}

		protected override void OnDisable()
		{
			m_Focused = false;
			base.OnDisable();
		}
	}
}
