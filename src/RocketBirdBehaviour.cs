/*
 * Handles a rocket bird reload: Create asks the server to attach the owner under the description's
 * parent and starts the reload animation, Update returns false once that animation completes, and
 * AttachBird places the loaded bird under a parent and marks the owner charged.
 */
using UnityEngine;

class RocketBirdBehaviour : IBehaviour
{
	PersonsConfig.BirdDesc desc = null;
	EntityLoader bird = null;

	public RocketBirdBehaviour(PersonsConfig.BirdDesc desc, EntityLoader bird)
	{
		this.desc = desc;
		this.bird = bird;
	}

	public override BehaviourType Type
	{
		get { return BehaviourType.RocketBird; }
	}

	public override void Create (Entity owner)
	{
		base.Create(owner);

		if (owner != null)
		{
			// attach child bird 
			var cl = INetworkManager.Instance.Client;
			cl.SendAttachBird(owner.RpgData.ViewID, owner.RpgData.AttackerViewID, desc.parent);

            // set animation
            var anim = owner.Animator;
            if (anim != null)
            {
                anim.Play("Base Layer.reload", 0, 0.0f);
                anim.SetBool("Charged", false);
                anim.SetBool("Reload", true);
            }
		}
	}

	public override bool Update()
	{
		if (CheckCompleted("Base Layer.reload"))
          return false;
		return true;
	}

	public void AttachBird(Transform parent, string name, bool animate)
	{
		if (bird != null && parent != null)
		{
			var cl = INetworkManager.Instance.Client;
			cl.SendAttachBird(bird.RpgData.ViewID, bird.RpgData.AttackerViewID, name);

			bird.transform.parent = parent;
			bird.transform.localPosition = Vector3.zero;
			bird.transform.localRotation = Quaternion.identity;

			// The owner is also reset to its local origin and rotation under its current parent.
			owner.Transform.localPosition = Vector3.zero;
			owner.Transform.localRotation = Quaternion.identity;

			var anim = owner.Animator;
			if (anim != null)
			{
				anim.SetBool("Charged", true);
				anim.SetBool("Reload", false);
			}
			
			if (!animate && anim != null) 
			{
				// Without animation the Neutral state is entered at its end, normalized time 1.
				anim.Play("Base Layer.Neutral", 0, 1f);
			}
		}
	}
}
