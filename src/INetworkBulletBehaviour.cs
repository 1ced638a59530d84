/*
 * Base component for a bullet's flight and lifetime. Init stores the services, lifetime and ammo
 * type it receives; Activate places the bullet at a position facing a direction, enables it with
 * unreliable state sync and restarts its lifetime; Destroy stops sync, hides the object and parks
 * it far below the scene so it can be activated again. Fields are protected for derived
 * behaviours.
 */
using Assets.Scripts.CommonServerData.Entries;
using UnityEngine;


internal class INetworkBulletBehaviour : uLink.MonoBehaviour
{
    protected ILogger logger;
    protected Transform cachedTransform;

    protected float timeToLive;
    protected float lifeTime;

    protected FxManager fxManager;
    protected NetworkManager networkManager;
    protected FxConfig config;

    protected AmmoType bulletType;
    protected Animator animator;

    private uLink.NetworkView view;

    protected Vector3 startPosition;

    protected Material mat;

    protected bool DEBUG = false;

    public virtual void Init(ILogger logger, float timeToLive, FxManager fxManager, NetworkManager networkManager, FxConfig config, AmmoType bulletType)
    {
        this.logger = logger;

        this.timeToLive = timeToLive;

        this.fxManager = fxManager;
        this.networkManager = networkManager;
        this.config = config;

        this.bulletType = bulletType;
    }

    protected virtual void Start()
    {
        cachedTransform = transform;

        animator = GetComponent<Animator>();
        // The view is found here, so Activate and Destroy change sync mode only once Start has
        // run.
        view = GetComponent<uLink.NetworkView>();
    }

    public virtual void Activate(Vector3 position, Vector3 direction)
    {
        if (view != null)
        {
            view.stateSynchronization = uLink.NetworkStateSynchronization.Unreliable;
        }

        startPosition = position;

        transform.position = position;
        transform.rotation = Quaternion.LookRotation(direction);
        // Resets scale so size changes from an earlier use don't carry over.
        transform.localScale = Vector3.one;

        gameObject.SetActive(true);

        lifeTime = 0;
    }

    public virtual void Destroy()
    {
        if (view != null)
        {
            view.stateSynchronization = uLink.NetworkStateSynchronization.Off;
        }

        gameObject.SetActive(false);
        // Parks the object 1500 units below the origin.
        transform.position = Vector3.down * 1500;
    }

    private void OnRenderObject()
    {
        // When DEBUG is set, draws a one-unit blue line along the forward direction in world space
        // on each render pass.
        if (DEBUG)
        {
            Material material = Utils3D.CreateMaterial();
            if (material != null)
            {
                material.SetPass(0);
            }

            GL.PushMatrix();
            GL.Begin(GL.LINES);
            GL.Color(Color.blue);

            GL.Vertex(transform.position);
            GL.Vertex(transform.position + transform.forward);

            GL.End();
            GL.PopMatrix();
        }
    }
}
