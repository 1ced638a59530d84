// Stand-in for Unity's UI library (UnityEngine.UI): Slider, holding a value between minValue and maxValue and firing onValueChanged.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float>
		{
		}

		private float m_MinValue;
		private float m_MaxValue = 1f;
		private bool m_WholeNumbers;
		private float m_Value;

		public SliderEvent onValueChanged = new SliderEvent();

		public float minValue
		{
			get { return m_MinValue; }
			set
			{
				m_MinValue = value;
				Set(m_Value);
			}
		}

		public float maxValue
		{
			get { return m_MaxValue; }
			set
			{
				m_MaxValue = value;
				Set(m_Value);
			}
		}

		public bool wholeNumbers
		{
			get { return m_WholeNumbers; }
			set
			{
				m_WholeNumbers = value;
				Set(m_Value);
			}
		}

		public virtual float value
		{
			get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
			set { Set(value); }
		}

		public float normalizedValue
		{
			get
			{
				if (Mathf.Approximately(m_MinValue, m_MaxValue))
				{
					return 0f;
				}
				return Mathf.InverseLerp(m_MinValue, m_MaxValue, value);
			}
			set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
		}

		/// <summary>A copy keeps no listeners added at run time.</summary>
		internal override void OnCloned(Component original)
		{
			base.OnCloned(original);
			onValueChanged = (SliderEvent)onValueChanged.CloneEmpty();
		}

		/// <summary>Clamps (and rounds for whole numbers) the value and fires onValueChanged when it changed.</summary>
		private void Set(float input)
		{
			float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
			if (m_WholeNumbers)
			{
				v = Mathf.Round(v);
			}
			if (m_Value == v)
			{
				return;
			}
			m_Value = v;
			onValueChanged.Invoke(v);
		}
	}
}
