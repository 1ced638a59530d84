// Stand-in for Unity's UI library (UnityEngine.UI): Selectable, the base of controls that can be interacted with and selected.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		private static readonly List<Selectable> s_List = new List<Selectable>();

		private bool m_Interactable = true;

		public static List<Selectable> allSelectables
		{
			get { return s_List; }
		}

		public bool interactable
		{
			get { return m_Interactable; }
			set { m_Interactable = value; }
		}

		public Graphic targetGraphic { get; set; }

		public Image image
		{
			get { return targetGraphic as Image; }
			set { targetGraphic = value; }
		}

		/// <summary>Without a target graphic set, the Graphic on the same object is the target.</summary>
		protected override void Awake()
		{
			base.Awake();
			if (targetGraphic == null)
			{
				targetGraphic = GetComponent<Graphic>();
			}
		}

		public virtual bool IsInteractable()
		{
			return m_Interactable;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			s_List.Add(this);
		}

		protected override void OnDisable()
		{
			s_List.Remove(this);
			base.OnDisable();
		}

		public virtual void Select()
		{
			EventSystem es = EventSystem.current;
			if (es == null || es.alreadySelecting)
			{
				return;
			}
			es.SetSelectedGameObject(gameObject);
		}

		/// <summary>The nearest interactable Selectable below this one on screen.</summary>
		public virtual Selectable FindSelectableOnDown()
		{
			return FindSelectable(Vector3.down);
		}

		/// <summary>
		/// Of the active, interactable Selectables lying in the given world direction, the one that
		/// scores best on distance along the direction over squared distance.
		/// </summary>
		public Selectable FindSelectable(Vector3 dir)
		{
			Vector3 from = transform.position;
			float best = float.NegativeInfinity;
			Selectable bestPick = null;
			foreach (Selectable sel in s_List)
			{
				if (sel == this || sel == null || !sel.IsInteractable() || !sel.IsActive())
				{
					continue;
				}
				Vector3 v = sel.transform.position - from;
				float dot = Vector3.Dot(dir, v);
				if (dot <= 0f)
				{
					continue;
				}
				float score = dot / v.sqrMagnitude;
				if (score > best)
				{
					best = score;
					bestPick = sel;
				}
			}
			return bestPick;
		}
	}
}
