/*
 * Keeps a bullet in step across the network. The owner writes its position and Z scale each pass;
 * other sides read them and Update places the transform, snapping on the first frame after data
 * arrives and easing toward later updates. Initialize records the ammo type and upgrade, attaches,
 * then adds and starts a bullet behaviour component. Activate sets a fireball's width and tint
 * from an upgrade level.
 */
using Assets.Scripts.CommonServerData.Entries;

using UnityEngine;


internal class BulletDataReceiver : INetworkDataReceiver
{
    //FOR SMOOTHING
    private const float lerpSpeed = 10.0f;

    private Vector3 position;

    /// <summary>
    /// isDataReceived is set by incoming data; isDataUpdated marks that the first snap has happened
    /// so later frames ease. OnDisable clears both.
    /// </summary>
    private bool isDataReceived;
    private bool isDataUpdated;

    private AmmoType type;

    //COMPONENTS
    private Animator animator;

    private bool hasUpgrade;
    /// <summary>
    /// -1 until Initialize or Activate supplies a level.
    /// </summary>
    private int ammoUpgrade = -1;

    private MeshRenderer ammoRenderer;
    /// <summary>
    /// Z scale comes from the owner's transform; X scale comes from the upgrade level.
    /// </summary>
    private float scaleZ = 1.0f;
    private float scaleX = 1.0f;

    public BulletDataReceiver()
    {

    }

    protected override void Start()
    {
        base.Start();

        animator = GetComponent<Animator>();
    }

    private MeshRenderer GetRenderer()
    {
        // Looks up once and caches the first MeshRenderer among the children, inactive ones
        // included; stays null if there is none.
        if (ammoRenderer == null)
        {
            MeshRenderer[] componenets = GetComponentsInChildren<MeshRenderer>(true /*, include inactive objects*/);
            if (componenets.Length > 0)
            {
                ammoRenderer = componenets[0];
            }
        }

        return ammoRenderer;
    }

    void Update()
    {
        if (view != null && !view.isMine)
        {
            Transform t = Transform;
            if (t != null)
            {
                // The first frame after data arrives snaps to the position; the flag set below
                // makes every later frame ease toward the latest value.
                if (isDataReceived)
                {
                    if (isDataUpdated)
                    {
                        t.position = Vector3.Lerp(t.position, position, lerpSpeed*Time.deltaTime);
                    }
                    else
                    {
                        t.position = position;
                    }

                    // Only fireballs take the scale: X from the upgrade, Z from the owner, Y kept.
                    if (type == AmmoType.Fireball)
                    {
                        t.localScale = new Vector3(scaleX, t.localScale.y, scaleZ);
                    }

                    isDataUpdated = true;
                }
                
            }

            if (hasUpgrade && animator != null)
            {
                // The quotient is capped at 1, so any upgrade of 4 or more drives the "upgrade"
                // parameter to 1.
                float alpha = Mathf.Min(1.0f, ammoUpgrade / 4);
                animator.SetFloat("upgrade", alpha);
            }
        }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    void uLink_OnSerializeNetworkView(uLink.BitStream stream, uLink.NetworkMessageInfo info)
    {
        if (stream.isWriting)
        {
            if (cachedTransform != null)
            {
                // cachedTransform comes from the base class; if it is null the last stored values
                // are sent again.
                position = cachedTransform.position;
                scaleZ = cachedTransform.localScale.z;
            }

            stream.WriteVector3(position);
            stream.WriteSingle(scaleZ);
        }
        else
        {
            position = stream.ReadVector3();
            scaleZ = stream.ReadSingle();

            isDataReceived = true;
        }
    }

    private void OnDisable()
    {
        isDataReceived = false;
        isDataUpdated = false;
    }


    public void Activate(int ammoUpgrade)
    {
        this.ammoUpgrade = ammoUpgrade;
        if (type == AmmoType.Fireball)
        {
            // Width grows 0.15 per 100 upgrade points: an upgrade of 100 gives scaleX 1.15.
            scaleX = 1.0f + 0.15f * ammoUpgrade / 100.0f;

            ammoRenderer = GetRenderer();
            if (ammoRenderer != null)
            {
                var color = EntityRpgData.GetAmmoColor(ammoUpgrade);
                // Setting through Renderer.material gives this renderer its own material instance,
                // so other bullets keep their tint.
                ammoRenderer.material.SetColor("_TintColor", color);
            }
        }
    }

    public void Initialize(Vector3 position, Vector3 direction, PersonsConfig.AmmoDesc ammoDesc, FxManager fxManager, NetworkManager networkManager, int ammoUpgrade, uLink.NetworkMessageInfo info)
    {
        ActivateActor();

        // type must be set before CreateBehaviour, which hands it to the new behaviour.
        type = ammoDesc.type;
        this.ammoUpgrade = ammoUpgrade;
        this.hasUpgrade = ammoDesc.hasUpgrade;
        scaleX = EntityRpgData.GetAmmoScale(ammoUpgrade);

        Attach(info);

        INetworkBulletBehaviour iNetworkBulletBehaviour = CreateBehaviour(type, ammoDesc.timeToLive, fxManager, networkManager);
        if (iNetworkBulletBehaviour != null)
        {
            iNetworkBulletBehaviour.Activate(position, direction);
        }
    }

    private INetworkBulletBehaviour CreateBehaviour(AmmoType type, float time, FxManager fxManager, NetworkManager networkManager)
    {
        // Each call adds another behaviour component to this object.
        INetworkBulletBehaviour iNetworkBulletBehaviour = gameObject.AddComponent<INetworkBulletBehaviour>() as INetworkBulletBehaviour;
        if (iNetworkBulletBehaviour != null)
        {
            iNetworkBulletBehaviour.Init(Logger, time, fxManager, networkManager, FxConfig, type);
        }

        return iNetworkBulletBehaviour;
    }

    public override uLink.NetworkStateSynchronization GetStateSyncMode()
    {
        // A lost position update is simply superseded by the next one.
        return uLink.NetworkStateSynchronization.Unreliable;
    }
}
