/*
 * A trigger component that sets CanHit while a living enemy Contender overlaps it. A teamId of 0
 * or below treats every living Contender as a target.
 */
using UnityEngine;

internal class CheckTargetTrigger : MonoBehaviour
{
	private int teamId;

	public bool CanHit { get; private set; }

	public void Init(int teamId)
	{
		this.teamId = teamId;
	}

	/// <summary>
	/// Non-Contender colliders, and Contenders that are dead or teammates, leave CanHit as it is.
	/// </summary>
	private void CheckTarget(Collider collision)
	{
		if (collision.gameObject.layer == LayerMask.NameToLayer("Contender"))
		{
			PersonDataReceiver component = collision.gameObject.GetComponent<PersonDataReceiver>();
			if (component != null && !component.IsDead && (component.TeamID != teamId || teamId <= 0))
			{
				CanHit = true;
				return;
			}
		}
	}

	private void OnTriggerEnter(Collider collision)
	{
		CheckTarget(collision);
	}

	private void OnTriggerStay(Collider collision)
	{
		CheckTarget(collision);
	}

	/// <summary>
	/// FixedUpdate runs before the physics step whose trigger callbacks set the flag again, so
	/// CanHit stays true only while an overlap continues.
	/// </summary>
	private void FixedUpdate()
	{
		CanHit = false;
	}
}
