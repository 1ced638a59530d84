// Stand-in for Unity's event library (UnityEngine.Events): UnityAction delegates and UnityEvents that keep their listeners and call them on Invoke.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		public abstract void RemoveAllListeners();

		/// <summary>A fresh event with no listeners, for a copied component (listeners added at run time are not copied).</summary>
		internal UnityEventBase CloneEmpty()
		{
			UnityEventBase copy = (UnityEventBase)MemberwiseClone();
			copy.ResetListeners();
			return copy;
		}

		protected abstract void ResetListeners();
	}

	public class UnityEvent : UnityEventBase
	{
		private List<UnityAction> m_Calls = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			m_Calls.Add(call);
		}

		public void RemoveListener(UnityAction call)
		{
			m_Calls.Remove(call);
		}

		public override void RemoveAllListeners()
		{
			m_Calls.Clear();
		}

		public void Invoke()
		{
			foreach (UnityAction call in m_Calls.ToArray())
			{
				call();
			}
		}

		protected override void ResetListeners()
		{
			m_Calls = new List<UnityAction>();
		}
	}

	public abstract class UnityEvent<T0> : UnityEventBase
	{
		private List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call)
		{
			m_Calls.Add(call);
		}

		public void RemoveListener(UnityAction<T0> call)
		{
			m_Calls.Remove(call);
		}

		public override void RemoveAllListeners()
		{
			m_Calls.Clear();
		}

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in m_Calls.ToArray())
			{
				call(arg0);
			}
		}

		protected override void ResetListeners()
		{
			m_Calls = new List<UnityAction<T0>>();
		}
	}
}
