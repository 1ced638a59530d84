/*
 * Forwards Unity trigger enter, stay and exit events to the FlameBehaviour given to Init, passing
 * the colliding object; events before Init are ignored.
 */
using UnityEngine;

class FlameTrigger : MonoBehaviour
{
	private FlameBehaviour flame;
	public FlameTrigger()
	{
	}

	public void Init(FlameBehaviour flame)
	{
		this.flame = flame;
	}

	void OnTriggerEnter(Collider collision)
	{
		if (flame != null)
			flame.OnEnter(collision.transform.gameObject);
	}
	
	void OnTriggerStay(Collider collision)
	{
		if (flame != null)
			flame.OnHit(collision.transform.gameObject);
	}
	
	void OnTriggerExit (Collider collision)
	{
		if (flame != null)
			flame.OnExit(collision.transform.gameObject);
	}
}
