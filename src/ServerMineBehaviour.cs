/*
 * Server-side mine variant of a bird that expires after timeToLive or explodes repeatedly on
 * victims. On expiry it tells the attacker's client to destroy it, plays an effect at its position
 * and destroys itself. Otherwise, once damageTimeout has passed since the last explosion and
 * CheckVictim succeeds, it counts an explosion and is destroyed on reaching MaxExplodeCount. Each
 * effect played takes a fresh id from ServerFxManager.
 */
using UnityEngine;

internal class ServerMineBehaviour : ServerBirdBehaviour
{
    /// <summary>
    /// Sent as the first argument of every PlayFx and PlayEntityFx call made by this mine.
    /// </summary>
    private int fxId = 2;

    protected override void Update()
    {
        if ((Time.time - this.timer) > this.timeToLive)
        {
            if (this.logger != null)
            {
                this.logger.Send("Bird time is up.. timer = " + this.timer + " timeToLive = " + this.timeToLive);
            }
            if (this.sender != null)
            {
                this.sender.RPC("DestroyBird", this.attacker.owner, new object[] { this.instanceId });
            }
            int nextId = ServerFxManager.GetNextId();
            if (this.sender != null)
            {
                this.sender.RPC("PlayFx", this.attacker.owner, new object[] { this.fxId, nextId, base.transform.position, this.itemBird.Rank, uLink.NetworkViewID.unassigned });
            }
            base.DestroyBird();
        }
        else if (((Time.time - this.lastExplode) > this.damageTimeout) && this.CheckVictim(this.explodeCount))
        {
            // Only the first explosion removes the mine on the client, while the server object
            // keeps exploding until the limit.
            if ((this.explodeCount == 0) && (this.sender != null))
            {
                this.sender.RPC("DestroyBird", this.attacker.owner, new object[] { this.instanceId });
            }
            this.explodeCount++;
            if (this.logger != null)
            {
                this.logger.Send("Bird is exploded: num = " + this.explodeCount + " time = " + Time.time + " damage timeout = " + this.damageTimeout);
            }
            if (this.explodeCount >= base.MaxExplodeCount)
            {
                if (this.logger != null)
                {
                    this.logger.Send(string.Concat(new object[] { "Bird destroy explodeCount = ", this.explodeCount, " maxExplodeCount = ", this.MaxExplodeCount }));
                }
                base.DestroyBird();
            }
            // The timestamp is updated even after DestroyBird, which spaces explosions by
            // damageTimeout.
            this.lastExplode = Time.time;
        }
    }

    protected override void PlayFx(uLink.NetworkView view)
    {
        int nextId = ServerFxManager.GetNextId();
        // The first explosion plays at the mine's position for the attacker, and later ones play
        // on the victim person's entity for that view's owner.
        if (this.explodeCount == 0)
        {
            this.sender.RPC("PlayFx", this.attacker.owner, new object[] { this.fxId, nextId, base.transform.position, this.itemBird.Rank, uLink.NetworkViewID.unassigned });
        }
        else
        {
            ServerPersonBehaviour component = view.GetComponent<ServerPersonBehaviour>();
            if (component != null)
            {
                this.sender.RPC("PlayEntityFx", view.owner, new object[] { this.fxId, nextId, Vector3.zero, component.PlayerId, 0, EntityType.Person });
            }
        }
    }
}
