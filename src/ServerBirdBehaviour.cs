/*
 * Drives a placed bird that damages nearby persons in a series of timed explosions. Init copies
 * the item's series, radius and damage count, works out the interval between explosions, and
 * parents the bird to a platform beneath it or to the scene root. Update fires an explosion
 * whenever the interval elapses. CheckVictim gathers targets on the first explosion, re-checks
 * line of sight each time and calls OnHit. OnHit applies bird damage, or on the final explosion of
 * a bird with afterburn starts the afterburn on the victim. After MaxExplodeCount explosions,
 * DestroyBird raises OnDestroy and destroys the object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Assets.Scripts.CommonServerData.Entries;
using uLink;
using UnityEngine;
using UnityEngine.UI;
using Jboy;

using NetworkView = uLink.NetworkView;
using NetworkViewID = uLink.NetworkViewID;

internal class ServerBirdBehaviour : uLink.MonoBehaviour
{
    public event EventHandler OnDestroy;

    #region Property

    public int InstanceId
    {
        get
        {
            return instanceId;
        }
    }

    #endregion Property

    #region Var

    protected ILogger logger = null;
    protected PersonsConfig config = null;

    protected NetworkView sender = null;

    protected int instanceId = 0;
    protected NetworkViewID attackerId;
    /// <summary>
    /// Number of explosions done so far; Update passes it to CheckVictim as the damage index.
    /// </summary>
    protected int explodeCount = 0;
    public NetworkView attacker;
    protected float SeriesCooldown = 0.0f;
    protected ItemBird itemBird = null;
    protected float timer = 0.0f;
    protected float lastExplode = 0.0f;
    protected float radius = 3f;
    protected float infect_radius = 3.0f;
    /// <summary>
    /// Explosion 0 together with CurrentSeries 1 marks the bird's first hit. That decides the
    /// camera shake and the first-hit flag passed to OnBirdHit.
    /// </summary>
    protected Int32 CurrentSeries = 1;
    protected Int32 TotalSeriesCount = 1;
    protected AmmoType ammoType = AmmoType.Bird_Machinegunner;

    protected Int32 MaxExplodeCount = 1;
    protected float timeToLive = RemoteXmlConfig.MineTimeToLiveSec;
    protected float damageTimeout = 1.0f;

    protected List<Collider> persons = new List<Collider>();

    #endregion Var

    protected static Transform instances = null;

    private void Start()
    {
    }

    #region init

    /// <summary>
    /// Caches the NetworkInstances transform in a static field on the first successful lookup.
    /// While the object is missing, every call searches again and returns null.
    /// </summary>
    protected static Transform FindInstances()
    {
        if (instances == null)
        {
            GameObject go = GameObject.Find("NetworkInstances");
            if (go != null)
            {
                instances = go.transform;
            }
        }
        return instances;
    }

    public virtual void Init(int birdId,
        NetworkViewID attackerId,
        NetworkView sender,
        PersonsConfig config,
        ILogger logger,
        AmmoType ammoType,
        ItemBird bird)
    {

        timer = Time.time;
        instanceId = birdId;
        this.attackerId = attackerId;
        this.sender = sender;
        this.config = config;
        this.logger = logger;
        this.ammoType = ammoType;
        this.itemBird = bird;

        if (itemBird != null)
        {
            TotalSeriesCount = itemBird.SeriesCount;
            SeriesCooldown = itemBird.SeriesCooldown / 1000.0f;
            radius = itemBird.Radius;
            infect_radius = itemBird.InfectRadius;

            MaxExplodeCount = itemBird.GetTotalDamageCount();
            // Example: 5 damage ticks give damageTimeout 1/4 = 0.25 s, so the five hits span one
            // second. An afterburn adds a sixth explosion. The guard avoids dividing by zero when
            // there is only one tick.
            if (MaxExplodeCount > 1)
            {
                damageTimeout = 1f / (float) (MaxExplodeCount-1);
            }
            if (bird.afterBurnEffect != null)
            {
               ++MaxExplodeCount;
            }

            if (logger != null)
            {
                logger.Send("ServerBirdBehaviour.Init(). item_bird != null count = " + MaxExplodeCount);
            }
        }
        else
        {
            damageTimeout = 1.0f;
            if (logger != null)
            {
                logger.Send("ServerBirdBehaviour.Init(). item_bird = null");
            }
        }

        // Resolves the attacker's network view from its id; if it is null, OnHit does nothing.
        attacker = NetworkView.Find(attackerId);
        transform.parent = GetParent();
    }

    private Transform GetParent()
    {
        RaycastHit hit;
        // Casts one unit down from half a unit above the bird, against the Platform layer only, so
        // a bird resting on a platform is parented to it and follows its transform.
        if (Physics.Raycast(new Ray(transform.position + 0.5f * Vector3.up, Vector3.down), out hit,
                            1f, 1 << LayerMask.NameToLayer("Platform")))
        {
            return hit.transform;
        }

        var root = Utils3D.FindRoot();
        return root.transform;
    }

    public virtual void Read(XmlNode xml)
    {

    }

    protected virtual void OnHit( ServerPersonBehaviour spb, Int32 damageNum,
                                  NetworkView view,
                                  int explosionCount )
    {
        if (attacker != null)
        {
            // Damage index n counts as the last explosion when n+1 reaches MaxExplodeCount. With 5
            // ticks plus afterburn (MaxExplodeCount 6), index 5 starts the afterburn instead of
            // dealing normal damage.
            if (itemBird != null &&
                itemBird.afterBurnEffect != null &&
                (damageNum+1) >= MaxExplodeCount)
            {
                spb.AddAfterburnFromBird(attacker, itemBird, instanceId);
            }
            else
            {
                if (logger != null)
                {
                    logger.Send("bird attack " + damageNum + ", explosion count = " + explosionCount + " damageNum = " + damageNum + " CurrentSeries = " + CurrentSeries);
                }
                spb.OnBirdHit(ammoType, itemBird, transform.position, attacker, damageNum,
                    (damageNum == 0 && CurrentSeries == 1));
            }

            // Player shake
            if (explosionCount == 0)
            {
                // explosionCount is zero only on the bird's first explosion, so the shake and the
                // target bonus are tried once per victim.
                if (CurrentSeries == 1)
                {
                    sender.RPC("ShakeCamera", view.owner);
                }


                if (!spb.bDead &&
                    itemBird != null &&
                    itemBird.targetBonus != null)
                {
                    var targetBonus = itemBird.targetBonus;
                    // Random.Range on ints excludes 100, so chance acts as a percentage: a chance
                    // of 30 passes for draws 0 to 29.
                    if (UnityEngine.Random.Range(0, 100) < targetBonus.chance)
                    {
                        spb.addTimeBonus(targetBonus.stat, targetBonus.value, targetBonus.duration);
                    }
                }

            }

            PlayFx(view);
        }
    }

    protected virtual bool CheckVictim(Int32 damageNum)
    {
        // Returns false only when the first explosion of the first series hits no one; any later
        // explosion reports true even with no victims.
        bool first = damageNum == 0 && CurrentSeries == 1;
        bool didHit = first ? false : true;

        // Get persons within customizable sphere. Check their distance from bird
        if (damageNum == 0)
        {
            // The target list is built only on damage index 0, from a sphere centred half a radius
            // above the bird. Later explosions reuse it, so persons who enter afterwards are not
            // hit.
            persons = Physics.OverlapSphere(transform.position + Vector3.up * radius / 2, radius).ToList();

            for (int i = 0; i < persons.Count; i++)
            {
                Collider c = persons[i];
                if (c == null)
                {
                    continue;
                }

                // Skip dead persons
                ServerPersonBehaviour spb = c.GetComponent<ServerPersonBehaviour>();
                if (spb == null || !spb.CanAttack(attacker) || spb.bDead)
                {
                    // Removal shifts the next collider into slot i, so i steps back to examine it.
                    persons.Remove(c);
                    --i;
                    continue;
                }
            }
        }

        if (persons == null || persons.Count == 0)
        {
            if (first)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        // Check for hit
        for (int i = 0; i < persons.Count; i++)
        {
            Collider c = persons[i];
            if (c == null)
            {
                continue;
            }

            // Skip original attacker
            NetworkView nv = c.GetComponent<NetworkView>();
            if (nv == attacker)
            {
                continue;
            }

            // Line of sight is re-tested on every explosion. A victim who moves behind ground is
            // spared that explosion but stays in the list.
            if (CheckRayCast(c))
            {
                ServerPersonBehaviour spb = c.GetComponent<ServerPersonBehaviour>();
                if (spb != null && spb.CanAttack(attacker) && !spb.bDead) 
                {
                    if (nv != null && nv.viewID != attackerId && sender != null)
                    {
                        OnHit(spb, damageNum, nv, explodeCount);
                        didHit = true;
                    }
                }
                else if (spb != null && spb.CanAttack(attacker) && spb.bDead)
                {
                    persons.Remove(c);
                    --i;
                }
            }
        }

        return didHit;
    }

    protected virtual void PlayFx(NetworkView view)
    {

    }

    protected virtual bool CheckRayCast(Collider person)
    {
        // Casts from one unit above the bird toward the person's pivot, up to their distance,
        // against the ground mask only; any ground hit blocks the victim.
        Vector3 dir = person.transform.position - transform.position;
        float dist = dir.magnitude;
        dir.Normalize();

        Ray ray = new Ray(transform.position + Vector3.up, dir);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, dist, LayerUtils.GroundMask()))
        {
            return false;
        }

        return true;
    }
    #endregion init



    public virtual void DestroyBird()
    {
        if (OnDestroy != null)
        {
            OnDestroy(gameObject, EventArgs.Empty);
        }
        Destroy(gameObject);
    }

    #region Update

    protected virtual void Update()
    {
        // lastExplode starts at 0, so the first explosion fires on the first Update once game time
        // exceeds damageTimeout.
        if (Time.time - lastExplode > damageTimeout)
        {
            CheckVictim(explodeCount);

            explodeCount++;

            if (logger != null)
            {
                logger.Send("Bird is exploded: num = " + explodeCount + " time = " + Time.time + " damage timeout = " + damageTimeout);
            }

            // Stretches the gap before the afterburn explosion to a full second. With
            // MaxExplodeCount 6, explodeCount reaching 5 gives 5+1 >= 6, so the sixth explosion
            // (index 5, the afterburn) waits one second.
            if (itemBird != null &&
                itemBird.afterBurnEffect != null &&
                (explodeCount+1) >= MaxExplodeCount)
            {
                damageTimeout = 1.0f;
                if (logger != null)
                {
                    logger.Send("Bird. Next damage is afterburn. damage timeout = " + damageTimeout);
                }
            }

            if (explodeCount >= MaxExplodeCount)
            {
                if (logger != null)
                {
                    logger.Send("Bird destroy explodeCount = " + explodeCount + " maxExplodeCount = " + MaxExplodeCount);
                }
                DestroyBird();
            }

            lastExplode = Time.time;
        }
    }
    #endregion Update
}
