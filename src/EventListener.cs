/*
 * A component that reacts to named events on a person's model by spawning effects, birds, turrets
 * and vibration through the FX and ammo managers. Init must supply the Entity and PersonsConfig
 * before these handlers can do anything, and Start caches the network view. Most handlers act only
 * when the view is owned locally or the game is not connected, so effects are not produced twice
 * for remote players. For Rocketeers, a bird is created, its Id is stored in
 * RpgData.CurrentBirdId, and AttachRocketBird later reads that Id to attach the bird to the
 * weapon's "fx_bullet_point" transform.
 */
using UnityEngine;
using Assets.Scripts.CommonServerData.Entries;

class EventListener : MonoBehaviour
{
    Entity player;
    uLink.NetworkView view;
    PersonsConfig config;
    /// <summary>
    /// Count of extra-attack events this listener has already handled. OnExtraAttack compares it
    /// with RpgData.ExtraAttackID.
    /// </summary>
    int extraAttackID;
    /// <summary>
    /// Stays true until a Rocketeer's bird has been attached once by Update.
    /// </summary>
    bool attachRocketerBird = true;

    public EventListener()
    {

    }

    /// <summary>
    /// Must be called before the handlers can act: with a null player they do nothing, and config
    /// is dereferenced without a check.
    /// </summary>
    public void Init(Entity entity, PersonsConfig config)
    {
        this.player = entity;
        this.config = config;
    }

    void Start()
    {
        view = GetComponent<uLink.NetworkView>();
    }

    /// <summary>
    /// For a Rocketeer, it retries attaching the current bird every frame, without animation, until
    /// an attach succeeds, and then stops trying. Other person types return early but keep the flag
    /// set.
    /// </summary>
    void Update()
    {
        if (!attachRocketerBird || player == null || player.RpgData == null)
        {
            return;
        }
        if(player.RpgData.PersonType == PersonType.Rocketeer)
        {
            if(AttachRocketBird(false))
            {
                attachRocketerBird = false;
            }
        }
    }

    #region Animation

    [System.Reflection.Obfuscation(Exclude = true)]
    void OnPlayFx(string name)
    {
        if(view != null)
        {
            if(view.isMine || uLink.Network.status != uLink.NetworkStatus.Connected)
            {
                if(player != null)
                {

                        var fx = IFxManager.Instance.Config.Get(name);
                        if(fx != null)
                        {
                            Vector3 pos = Vector3.zero;
                            Transform parentTransform = Utils3D.FindTransformByName(transform, fx.Parent);
                            if(parentTransform != null)
                            {
                                pos = parentTransform.position;
                            }
                            else
                            {
                                pos = transform.position;
                            }

                            int upgradeId = player.RpgData.BirdRank;

                            FxDescInstance v = new FxDescInstance { Owner = fx.Placement == PlacementType.World ? null : parentTransform, Name = name, Time = fx.Time, CastorID = player.RpgData.ViewID, Position = pos, FxId = fx.Id, UpgradeId = upgradeId};
                            IFxManager.Instance.Create(v);
                        }
                }
            }
        }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    void OnRocketeerBlow(string name)
    {
        if (view != null)
        {
            if (view.isMine || uLink.Network.status != uLink.NetworkStatus.Connected)
            {
                if (player != null)
                {
                    IFxManager.Instance.Destroy("eff_firetarget");
                    OnPlayFx(name);

                    ClientRpcListener client = INetworkManager.Instance.Client;
                    var fx = IFxManager.Instance.Config.Get(name);
                    if (fx != null)
                    {
                        Vector3 pos = Vector3.zero;
                        Transform parentTransform = Utils3D.FindTransformByName(transform, fx.Parent);
                        if (parentTransform != null)
                        {
                            pos = parentTransform.position;
                        }
                        else
                        {
                            pos = transform.position;
                        }

                        int birdId = IAmmoManager.Instance.GetBirdId(player.RpgData.ViewID);
                        client.SendSpawnBird(birdId, player.RpgData.ViewID, pos, player.RpgData.BirdRank);

                        VibrationManager.Instance.Play(75);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Needs a person description for the player's type, a BirdRank of zero or more and a bird
    /// description for RpgData.BirdId. The bird is created at the transform named by the bird's
    /// parent, or at this object's position if that transform is not found.
    /// </summary>
    void CreateOrdinaryBird(string name, PersonType pType)
    {
        PersonsConfig.PersonDesc person = config.GetPersonDesc(player.RpgData.PersonType);
        if (person != null)
        {
            if (player.RpgData.BirdRank >= 0)
            {
                PersonsConfig.BirdDesc bird = config.GetBirdDesc(player.RpgData.BirdId);
                if (bird != null)
                {
                    Vector3 pos = Vector3.zero;
                    Transform parentTransform = Utils3D.FindTransformByName(transform, bird.parent);
                    if (parentTransform != null)
                    {
                        pos = parentTransform.position;
                    }
                    else
                    {
                        pos = transform.position;
                    }
                    IAmmoManager.Instance.CreateBird(player.RpgData.ViewID, player.RpgData.BirdRank, pos);
                }
            }
        }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    void PlayVibration(int id)
    {
        if(player != null)
        {
            VibrationManager.Instance.Play(id);
        }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    void OnSniperFire()
    {
        if(player != null)
        {
            player.ExecuteEvent(AnimationEventType.OpenFire, new AnimationEventParam());
        }
    }

    /// <summary>
    /// Creates the bird under the same conditions as CreateOrdinaryBird but by bird Id, and then
    /// asks the player's ExtraAttackBehaviour, if it has one, to create its fire target.
    /// </summary>
    void CreateFlameBird(string name)
    {
        PersonsConfig.PersonDesc person = config.GetPersonDesc(player.RpgData.PersonType);
        if (person != null)
        {
            if (player.RpgData.BirdRank >= 0)
            {
                PersonsConfig.BirdDesc bird = config.GetBirdDesc(player.RpgData.BirdId);
                if (bird != null)
                {
                      IAmmoManager.Instance.CreateBird(player, bird.id);
                }
            }
        }

        if(player != null)
        {
            ExtraAttackBehaviour eab = player.FindBehaviour(BehaviourType.ExtraAttack) as ExtraAttackBehaviour;
            if(eab != null)
            {
                eab.CreateFireTarget();
            }
        }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    void OnExtraAttack(string name)
    {
        if(player != null)
        {
            if(player.RpgData.ExtraAttackID > extraAttackID) 
            { 
                if(view != null)
                {
                    if(view.isMine || uLink.Network.status != uLink.NetworkStatus.Connected)
                    {
                        switch(player.RpgData.PersonType)
                        {
                            case PersonType.Machinegunner:
                            case PersonType.Shotgun:
                            case PersonType.Sniper:
                                CreateOrdinaryBird(name, player.RpgData.PersonType);
                                break;
                            case PersonType.Flamethrower:
                                CreateFlameBird(name);
                                break;
                        }
                    }
                }
                extraAttackID++; 
            }
            else
            {
                ILogger.Instance.Send("Unexpected OnExtraAttack event was raised", ErrorLevel.error);
            }
        }
    }

    /// <summary>
    /// Recreates the bird for a Rocketeer. It does nothing for other person types and skips the
    /// ownership check that the event handlers use.
    /// </summary>
    public void UpdateBirds()
    {
        if(player != null)
        {
            if (player.RpgData.PersonType == PersonType.Rocketeer)
            {
                CreateRocketBird();
            }
        }
    }

    /// <summary>
    /// Destroys the existing birds first and then creates a new one, storing its Id in
    /// CurrentBirdId so that AttachRocketBird can find it.
    /// </summary>
    void CreateRocketBird()
    {
        IAmmoManager.Instance.DestroyBirds(false);
        PersonsConfig.PersonDesc person = config.GetPersonDesc(player.RpgData.PersonType);
        if (person != null)
        {
            PersonsConfig.BirdDesc bird = config.GetBirdDesc(player.RpgData.BirdId);
            if (bird != null)
            {
                player.RpgData.CurrentBirdId = IAmmoManager.Instance.CreateBird(player, bird.id);
            }
        }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    void OnReload(string name)
    {
        if(view != null)
        {
            if (view.isMine || uLink.Network.status != uLink.NetworkStatus.Connected)
            {
                if (player != null)
                {
                    if (player.RpgData.PersonType == PersonType.Rocketeer)
                    {
                        CreateRocketBird();
                    }
                }
            }
        }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    void OnReloadEnd()
    {
        if (view != null)
        {
            if (view.isMine || uLink.Network.status != uLink.NetworkStatus.Connected)
            {
                if (player != null)
                {
                    player.RpgData.ShowStandByFx = true;
                }
            }
        }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    void OnFlamethrowerShoot(string name)
    {
        if(view != null)
        {
            if(view.isMine || uLink.Network.status != uLink.NetworkStatus.Connected)
            {
                if(player != null)
                {
                    IAmmoManager.Instance.DestroyBirds(false);
                    var person = config.GetPersonDesc(player.RpgData.PersonType);
                    if(person != null)
                    {
                        var secAmmo = config.GetAmmoDesc(person.secondaryAmmoId);
                        if(secAmmo != null)
                        {
                            VibrationManager.Instance.Play(11);
                            IAmmoManager.Instance.CreateFlameBird(player, secAmmo.id);
                        }
                    }
                }
            }
        }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    void OnAttachBird(string name)
    {
        if (view != null)
        {
            if (view.isMine || uLink.Network.status != uLink.NetworkStatus.Connected)
            {
                AttachRocketBird(true);
            }
        }
    }

    /// <summary>
    /// Returns true only after the bird given by CurrentBirdId exists, has an entity with a
    /// RocketBird behaviour, and the player has an "fx_bullet_point" transform to attach it to.
    /// Update keeps retrying until this returns true.
    /// </summary>
    bool AttachRocketBird(bool playAnimation)
    {
        if (player != null)
        {
            var bird = IAmmoManager.Instance.GetBird(player.RpgData.CurrentBirdId);
            if (bird != null)
            {
                var ent = bird.Entity;
                if (ent != null)
                {
                    var rb = ent.FindBehaviour(BehaviourType.RocketBird) as RocketBirdBehaviour;
                    if (rb != null)
                    {
                        Transform trans = Utils3D.FindTransformByName(player.Transform, "fx_bullet_point");
                        if (trans != null)
                        {
                            rb.AttachBird(trans, "fx_bullet_point", playAnimation);
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    void OnDestroyBird(string name)
    {
        if(view != null)
        {
            if (view.isMine || uLink.Network.status != uLink.NetworkStatus.Connected)
            {
                if(player != null)
                {
                    if(player.RpgData.CurrentCapacity == 0)
                    {
                        IAmmoManager.Instance.DestroyBirds(false);
                    }
                }
            }
        }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    void OnCreateTurret(string name)
    {
        if(view != null)
        {
            if(view.isMine || uLink.Network.status != uLink.NetworkStatus.Connected)
            {
                if(player != null)
                {
                    if(player.RpgData.BirdCount > 0)
                    {
                        IAmmoManager.Instance.CreateTurret(player);
                        VibrationManager.Instance.Play(22);
                    }
                }
            }
        }
    }
    #endregion
}
