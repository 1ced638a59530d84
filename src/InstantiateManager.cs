/*
 * Builds and activates networked ammo and effect objects when spawn messages arrive. SpawnAmmo and
 * SpawnEffect look up a description by id, ask the network manager for a prefab by that
 * description's name, and instantiate it. They then set the volume of every AudioSource on the
 * copy from the app's sound setting and bind its uLink NetworkView to the received view ID, owned
 * by the message sender. Ammo of type Flame, Plasma or Shot is set up through an
 * EffectDataReceiver, and all other ammo through a BulletDataReceiver. The Activate and Deactivate
 * calls create nothing: they forward new position, direction and upgrade data to receivers on a
 * view that already exists.
 */
using System;
using uLink;

using UnityEngine;


internal class InstantiateManager
{
    private NetworkManager networkManager;
    private PersonsConfig personConfig;
    private FxConfig fxConfig;
    private FxManager fxManager;
    private AppConfig appConfig;
    private ILogger logger;

    /// <summary>
    /// Stores the references unchecked; null checks for networkManager, personConfig and some
    /// others happen per call in the methods below.
    /// </summary>
    public InstantiateManager(NetworkManager networkManager, PersonsConfig config, FxConfig fxConfig, FxManager fxManager, AppConfig appConfig, ILogger logger)
    {
        this.networkManager = networkManager;
        this.personConfig = config;
        this.fxManager = fxManager;
        this.fxConfig = fxConfig;
        this.appConfig = appConfig;
        this.logger = logger;
    }

    /// <summary>
    /// Turns a view ID into its game object, returning null when the ID is unassigned or no view
    /// has it. Callers pass that null on to receivers instead of stopping.
    /// </summary>
    private GameObject FindAttacker(uLink.NetworkViewID attackerId)
    {
        if (attackerId.isUnassigned)
        {
            return null;
        }

        uLink.NetworkView view = uLink.NetworkView.Find(attackerId);
        if (view == null)
        {
            return null;
        }

        return view.gameObject;
    }

    public void SpawnAmmo(
        int ammoId,
        uLink.NetworkViewID attackerId,
        uLink.NetworkViewID viewId, 
        Vector3 position, 
        Vector3 direction,
        int ammoUpgrade,
        uLink.NetworkMessageInfo info)
    {
        // Without the network manager no prefab can be found, so the message is dropped without
        // notice.
        if (networkManager == null)
        {
            return;
        }

        if (personConfig == null)
        {
            return;
        }

        // An unknown ammoId gives no description, and nothing is spawned.
        PersonsConfig.AmmoDesc ammoDesc = personConfig.GetAmmoDesc(ammoId);
        if (ammoDesc == null)
        {
            return;
        }


        InstantiateAmmo(ammoDesc, viewId, position, direction, attackerId, ammoUpgrade, info);
    }

    public void ActivateAmmo(
        int ammoId,
        uLink.NetworkViewID attackerId, 
        Vector3 position, 
        Vector3 direction, 
        uLink.NetworkView view, 
        int ammoUpgrade)
    {
        // The branch depends on components already on the view: a bullet behaviour means
        // projectile ammo, and anything else is handled as an effect.
        INetworkBulletBehaviour bulletBehaviour = view.GetComponent<INetworkBulletBehaviour>();
        if (bulletBehaviour != null)
        {
            BulletDataReceiver receiver = view.GetComponent<BulletDataReceiver>();
            if (receiver != null)
            {
                receiver.Activate(ammoUpgrade);
            }

            bulletBehaviour.Activate(position, direction);
        }
        else
        {
            EffectDataReceiver dataReceiver = view.GetComponent<EffectDataReceiver>();
            if (dataReceiver != null)
            {
                // For effect-style ammo the ammo id is mapped to its fxRef and then to an FxDesc,
                // so the receiver gets the effect's id rather than the ammo id. The trailing -1
                // fills the same slot that ActivateEffect fills with soundSourceId.
                PersonsConfig.AmmoDesc ammoDesc = personConfig.GetAmmoDesc(ammoId);
                if (ammoDesc != null)
                {
                    FxDesc fxDesc = fxConfig.Get(ammoDesc.fxRef);
                    if (fxDesc != null)
                    {
                        GameObject attacker = FindAttacker(attackerId);
                        dataReceiver.Activate(attacker, fxDesc.Id, position, Quaternion.LookRotation(direction), ammoUpgrade, -1);
                    }
                }
            }
        }
    }

    private void InstantiateAmmo(
        PersonsConfig.AmmoDesc ammoDesc,
        uLink.NetworkViewID viewId,
        Vector3 position,
        Vector3 direction,
        uLink.NetworkViewID attackerId, 
        int ammoUpgrade,
        uLink.NetworkMessageInfo info)
    {

        // The prefab must carry a uLink NetworkView, because the new copy's view is rebound to the
        // ID from the message further down.
        GameObject prefab = networkManager.FindPrefab(ammoDesc.name);
        if (prefab == null || prefab.GetComponent<uLink.NetworkView>() == null)
        {
            return;
        }

        GameObject obj = UnityEngine.Object.Instantiate(prefab, position, Quaternion.LookRotation(direction)) as GameObject;
        if (obj == null)
        {
            return;
        }

        AudioSource[] soundSources = obj.GetComponents<AudioSource>();
        for (int i = 0; i < soundSources.Length; i++)
        {
            // Volume comes from the settings at spawn time only; later setting changes do not
            // reach this instance here.
            soundSources[i].volume = appConfig.Settings.SoundValue;
        }


        uLink.NetworkView view = obj.GetComponent<uLink.NetworkView>();
        if (view != null)
        {
            // Binding to viewId with info.sender gives this copy the same network identity the
            // sender assigned, so later messages for that ID can address it.
            view.SetViewID(viewId, info.sender);
        }

        Rigidbody body = obj.GetComponent<Rigidbody>();
        if (body != null)
        {
            // Turns physics simulation on for the spawned ammo.
            body.isKinematic = false;
        }

        // Flame, Plasma and Shot skip bullet initialisation and take the effect-receiver path.
        // Every other type gets its BulletDataReceiver initialised with the spawn data and both
        // managers.
        if (ammoDesc.type != AmmoType.Flame && ammoDesc.type != AmmoType.Plasma && ammoDesc.type != AmmoType.Shot)
        {
            BulletDataReceiver dataReceiver = obj.GetComponent<BulletDataReceiver>();
            if (dataReceiver != null)
            {
                dataReceiver.Initialize(
                    position, 
                    direction, 
                    ammoDesc, 
                    fxManager, 
                    networkManager, 
                    ammoUpgrade, 
                    info);
            }
        }
        else
        {
            this.InstantiateFlameHack(obj, ammoDesc, attackerId, position, direction, ammoUpgrade, info);
        }
    }

    private void InstantiateFlameHack(
        GameObject obj, 
        PersonsConfig.AmmoDesc ammoDesc, 
        uLink.NetworkViewID attackerId, 
        Vector3 position, 
        Vector3 direction, 
        int ammoUpgrade, 
        uLink.NetworkMessageInfo info)
    {
        // Each check below returns without initialising the receiver, and the already instantiated
        // object is left as it is.
        EffectDataReceiver dataReceiver = obj.GetComponent<EffectDataReceiver>();
        if (dataReceiver == null)
        {
            return;
        }

        if (fxManager == null || fxManager.Config == null)
        {
            return;
        }

        FxDesc fx = fxManager.Config.Get(ammoDesc.fxRef);
        if (fx == null)
        {
            return;
        }

        // Unlike the lookup helper used elsewhere, a missing castor view ends setup here instead
        // of passing null on.
        uLink.NetworkView castorView = uLink.NetworkView.Find(attackerId);
        if (castorView == null)
        {
            return;
        }

        GameObject castor = castorView.gameObject;
        if (castor == null)
        {
            return;
        }

        // Initialize gets bone id 0 and the ammo's hasUpgrade flag. Create then places the effect
        // at position, facing direction, with -1 in the sound source slot.
        dataReceiver.Initialize(castor, fx.Id, 0, ammoUpgrade, ammoDesc.hasUpgrade, info);
        dataReceiver.Create(null, fx.Id, position, Quaternion.LookRotation(direction), ammoUpgrade, -1);
    }

    public void SpawnEffect(
        int fxId,
        uLink.NetworkViewID castorId,
        uLink.NetworkViewID viewId, 
        Vector3 position, 
        Quaternion rotation,
        int boneId,
        int ammoUpgrade,
        int soundSourceId,
        uLink.NetworkMessageInfo info)
    {
        if (networkManager == null)
        {
            return;
        }

        // The lookup may return null, and the effect is still built with that null owner object.
        GameObject attacker = FindAttacker(castorId);

        // This path reads fxConfig directly, while the flame path reads fxManager.Config.
        FxDesc fx = fxConfig.Get(fxId);
        if (fx == null)
        {
            return;
        }

        InstantiateFx(fx, viewId, attacker, fxId, position, rotation, boneId, ammoUpgrade, soundSourceId, info);
    }

    public void ActivateEffect(
            int fxId,
            uLink.NetworkViewID castorId, 
            uLink.NetworkView view, 
            Vector3 position, 
            Quaternion rotation,
            int ammoUpgrade,
            int soundSourceId)
    {
        // A null view, or a view without an EffectDataReceiver, makes the call do nothing.
        if (view != null)
        {
            GameObject attacker = FindAttacker(castorId);

            EffectDataReceiver dataReceiver = view.GetComponent<EffectDataReceiver>();
            if (dataReceiver != null)
            {
                dataReceiver.Activate(attacker, fxId, position, rotation, ammoUpgrade, soundSourceId);
            }
        }
    }

    public void DeactivateEffect(uLink.NetworkView view)
    {
        if (view != null)
        {
            EffectDataReceiver dataReceiver = view.GetComponent<EffectDataReceiver>();
            if (dataReceiver != null)
            {
                dataReceiver.Deactivate();
            }
        }
    }
    
    public void InstantiateFx(FxDesc fx, uLink.NetworkViewID viewId, GameObject attacker, int fxId, Vector3 position, Quaternion rotation, int boneId, int ammoUpgrade, int soundSourceId, uLink.NetworkMessageInfo info)
    {
        // The copy is created at the origin with identity rotation. The real position and rotation
        // reach the receiver only through Create after Initialize, so placement depends on that
        // receiver.
        GameObject prefab = networkManager.FindPrefab(fx.Name);
        if (prefab == null || prefab.GetComponent<uLink.NetworkView>() == null)
        {
            return;
        }

        GameObject obj = UnityEngine.Object.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
        if (obj == null)
        {
            return;
        }

        AudioSource[] soundSources = obj.GetComponents<AudioSource>();
        for (int i = 0; i < soundSources.Length; i++)
        {
            soundSources[i].volume = appConfig.Settings.SoundValue;
        }

        uLink.NetworkView view = obj.GetComponent<uLink.NetworkView>();
        if (view != null)
        {
            view.SetViewID(viewId, info.sender);
        }

        EffectDataReceiver dataReceiver = obj.GetComponent<EffectDataReceiver>();
        if (dataReceiver != null)
        {
            // Initialize is given fx.Id while Create is given the fxId argument. On the
            // SpawnEffect path, fx was fetched with fxConfig.Get(fxId).
            dataReceiver.Initialize(attacker, fx.Id, boneId, ammoUpgrade, fx.HasUpgrade, info);
            dataReceiver.Create(null, fxId, position, rotation, ammoUpgrade, soundSourceId);
        }
    }

}
