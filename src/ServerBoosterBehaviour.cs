/*
 * Represents one spawned booster on the server. Each frame it gives the booster to a nearby person
 * with a clear line of sight, or removes itself once its lifetime has passed. Removal sends a
 * DestroyBooster RPC to the other connections, frees the spawn point through ServerBoosterManager,
 * and destroys the GameObject. Init must run before the first Update; if no booster is set, the
 * first check counts it as taken.
 */
using UnityEngine;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using uLink;
using NetworkView = uLink.NetworkView;
using RPCMode = uLink.RPCMode;

class ServerBoosterBehaviour : uLink.MonoBehaviour
{
    public void Init(ILogger logger, NetworkView listener, int instanceId, Booster booster, ServerBoosterManager serverBoosterManager)
    {
        this.logger = logger;
        this.listener = listener;
        this.instanceId = instanceId;
        this.booster = booster;
        this.serverBoosterManager = serverBoosterManager;
    }

    void Start()
    {
        startTime = Time.time;
    }

    /// <summary>
    /// taken is true for a pickup and false for expiry or a stop of the game; it is forwarded
    /// unchanged in the RPC.
    /// </summary>
    public void RemoveBooster(bool taken)
    {
        if (listener != null)
        {
            listener.RPC("DestroyBooster", RPCMode.Others, instanceId, taken);
        }

        if (serverBoosterManager != null)
        {
            serverBoosterManager.OnRemoveBooster(this);
        }

        GameObject.Destroy(this.gameObject);
    }

    void Update()
    {
        // Pickup is checked before expiry, so a person reaching the booster on its last frame
        // still gets it.
        if (CheckPlayer())
        {
            RemoveBooster(true);
            return;
        }

        if (Time.time - startTime > timeToLive)
        {
            RemoveBooster(false);
            return;
        }
    }

    bool CheckPlayer()
    {
        if (booster == null) return true;

        // The search radius is 1 around the booster, and the first qualifying person gets it. The
        // ground-mask linecast from that person's Bip001_pos_exp bone to one unit above the
        // booster stops pickups through terrain.
        foreach (Collider obj in Physics.OverlapSphere(transform.position, TAKE_RADIUS))
        {
            if (obj == null) continue;
            ServerPersonBehaviour spb = obj.GetComponent<ServerPersonBehaviour>();
            if (spb != null)
            {
                NetworkView view = obj.GetComponent<NetworkView>();
                if (view != null)
                {
                    Transform tr = Utils3D.FindTransformByName(spb.transform, "Bip001_pos_exp");
                    RaycastHit rHitInfo;
                    if (tr != null &&
                        !Physics.Linecast(tr.position, transform.position + Vector3.up, out rHitInfo, LayerUtils.GroundMask()))
                    {
                        spb.useBooster(booster);
                        return true;
                    }
                }
            }
        }
        return false;
    }

    ILogger logger;
    NetworkView listener;
    float TAKE_RADIUS = 1f;
    /// <summary>
    /// This is read once when the component is created, so a later config change affects only
    /// boosters created after it.
    /// </summary>
    float timeToLive = RemoteXmlConfig.BoosterLiveTime;
    float startTime;
    int instanceId;
    Booster booster = null;
    ServerBoosterManager serverBoosterManager;

}
