using UnityEngine;
using NetworkView = uLink.NetworkView;

/// <summary>
/// Shotgunner's drone: after ShotBirdAttackCooldown it picks the nearest enemy in its radius and
/// tells the owner's client to fly at it ("OnBeginAttackBird"); when the client reports the
/// arrival (EndAttackBird), or the owner dies (AttackOnDeath), it strikes the area where it is with
/// the ticks of a plain bird and is then removed. Unused drones expire after timeToLive.
/// </summary>
internal class ServerShotBirdBehaviour : ServerBirdBehaviour
{
    /// <summary>
    /// Seconds from the spawn until the drone may choose a target (server data
    /// "ShotBirdAttackCooldown", in milliseconds there).
    /// </summary>
    public static float ShotBirdAttackCooldown = 2f;

    private bool attackBegun;
    private bool attackEnded;

    protected override void Update()
    {
        if (attackEnded)
        {
            base.Update();
            return;
        }

        if (Time.time - timer > timeToLive)
        {
            if (logger != null)
            {
                logger.Send("Shot bird time is up.. timer = " + timer + " timeToLive = " + timeToLive);
            }
            RemoveOnOwner();
            DestroyBird();
            return;
        }

        if (attackBegun || Time.time - timer < ShotBirdAttackCooldown)
        {
            return;
        }

        NetworkView target = FindTarget();
        if (target != null && sender != null && attacker != null)
        {
            attackBegun = true;
            sender.RPC("OnBeginAttackBird", attacker.owner, instanceId, target.viewID);
        }
    }

    /// <summary>
    /// The owner's client says the drone reached target: it strikes there.
    /// </summary>
    public void EndAttackBird(NetworkView target)
    {
        if (attackEnded)
        {
            return;
        }
        if (target != null)
        {
            transform.position = target.transform.position;
        }
        Strike();
    }

    /// <summary>
    /// The owner died: the drone strikes where it is.
    /// </summary>
    public void AttackOnDeath()
    {
        if (attackEnded)
        {
            return;
        }
        Strike();
    }

    private void Strike()
    {
        attackEnded = true;
        explodeCount = 0;
        lastExplode = 0f;
        RemoveOnOwner();
    }

    private void RemoveOnOwner()
    {
        if (sender != null && attacker != null)
        {
            sender.RPC("DestroyBird", attacker.owner, instanceId);
        }
    }

    /// <summary>
    /// The nearest living enemy of the owner inside the radius that no ground hides.
    /// </summary>
    private NetworkView FindTarget()
    {
        NetworkView best = null;
        float bestDistance = float.MaxValue;
        Collider[] colliders = Physics.OverlapSphere(transform.position + Vector3.up * radius / 2, radius);
        for (int i = 0; i < colliders.Length; i++)
        {
            Collider c = colliders[i];
            if (c == null)
            {
                continue;
            }
            ServerPersonBehaviour spb = c.GetComponent<ServerPersonBehaviour>();
            NetworkView view = c.GetComponent<NetworkView>();
            if (spb == null || view == null || view == attacker || spb.bDead || !spb.CanAttack(attacker) || !CheckRayCast(c))
            {
                continue;
            }
            float distance = (c.transform.position - transform.position).sqrMagnitude;
            if (distance < bestDistance)
            {
                bestDistance = distance;
                best = view;
            }
        }
        return best;
    }
}
