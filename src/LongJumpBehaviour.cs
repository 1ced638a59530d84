/*
 * Moves the owner along a parabola from its position to a ground point and keeps a forward-run
 * animation going. Create builds the trajectory, turns the owner toward the target and sets
 * RpgData.IsLongJump and FreeCamera. Update samples the trajectory by elapsed time until it
 * reports the end. Dispose restores the facing and clears the flags.
 */
using UnityEngine;
using System;

class LongJumpBehaviour : IBehaviour
{
    ParabolicTrajectory trajectory;
    Vector3 position;
    float lifeTime;

    UserInputManager inputManager;
    Vector3 destination;

    public LongJumpBehaviour(UserInputManager inputManager, Vector3 destination)
    {
        this.inputManager = inputManager;
        this.destination = destination;
    }

    public override BehaviourType Type
    {
        get { return BehaviourType.LongJump; }
    }

    public override void Create(Entity owner)
    {
        base.Create(owner);
        // Replaces the destination height with the ground height, so the arc lands on the surface.
        destination.y = Utils3D.GetHeight(destination);

        trajectory = new ParabolicTrajectory(owner.Position, destination, null, 40);

        Vector3 directionDestination = destination - owner.Position;
        directionDestination.Normalize();
        Quaternion rotation = Quaternion.LookRotation(directionDestination);
        // Only the yaw is kept, so a destination above or below the owner does not tilt it.
        owner.Rotation = Quaternion.Euler(0, rotation.eulerAngles.y, 0);
        owner.RpgData.Direction = owner.Direction;
        owner.RpgData.FreeCamera = true;
        // While this flag is set, MoveBehaviour stays alive but ignores input.
        owner.RpgData.IsLongJump = true;

        Animator animator = owner.Animator;
        if (animator != null)
        {
            animator.SetTrigger("LongJump");
        }
    }

    public override bool Update()
    {
        Animator animator = owner.Animator;

        if (animator != null)
        {
            animator.SetBool("Run", true);
            animator.SetFloat("X", 0);
            animator.SetFloat("Y", 1);
        }

        bool dummy0 = false, dummy1 = false;
        // lifeTime is advanced after sampling, so the first frame samples time 0. The second flag
        // filled by the trajectory is the one that ends the jump.
        position = trajectory.Update(lifeTime, ref dummy0, ref dummy1);

        owner.Position = position;
        lifeTime += Time.deltaTime;

        if (dummy1 == true)
        {
            return false;
        }

        return true;
    }

    public override void Dispose()
    {
        // During the jump RotateBehaviour may have turned RpgData.Direction, because FreeCamera is
        // set, so the landing facing follows camera input.
        owner.Rotation = Quaternion.LookRotation(owner.RpgData.Direction);
        owner.RpgData.FreeCamera = false;
        owner.RpgData.IsLongJump = false;

        // The run animation is stopped only when the player cannot move or there is no input
        // manager, so held movement carries on without a pause.
        if (inputManager == null || !inputManager.CanMove)
        {
            Animator animator = owner.Animator;
            if (animator != null)
            {
                animator.SetBool("Run", false);
                animator.SetFloat("X", 0);
                animator.SetFloat("Y", 0);
            }
        }

        base.Dispose();
    }

    /// <summary>
    /// Move and ExtraAttack are refused during the jump.
    /// </summary>
    public override bool CanPlay(BehaviourType state)
    {
        return state != BehaviourType.Move && state != BehaviourType.ExtraAttack;
    }
}
