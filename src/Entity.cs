/*
 * Wraps a Unity game object as a game entity that runs a list of IBehaviour objects each frame.
 * FixedUpdate, Update and OnRenderObject pass each call to every non-null behaviour, and a
 * behaviour whose Update returns false is disposed and returned to the shared BehavioursPool.
 * PushBehaviour admits at most one behaviour per BehaviourType, and CanPlay lets running
 * behaviours refuse a new one. CopyFrom moves running behaviours over from another entity when the
 * loader switches visible models. Loader and pool come from Init, while bone transforms, the
 * animator and the network view are looked up lazily and then cached.
 */
using System.Collections.Generic;
using UnityEngine;

class Entity : MonoBehaviour
{
    /// <summary>
    /// Names of child transforms that the lazy properties below search for under this object.
    /// </summary>
    public const string LookNode = "CamLookPos";
    public const string HeadNode = "Bip001 Head_exp";
    public const string HipNode = "Bip001_pos_exp";
    public const string BodyNode = "Bip001_exp";
    public const string FootNode = "Bip001 L Foot_exp";
    
    private Transform cachedTransform;
    private Transform cameraLook;
    private Transform head;
    private Transform title;
    private Transform body;

    private Animator animator;

    private BehavioursPool pool;
    private EntityLoader loader;

    private uLink.NetworkView cachedView;

    /// <summary>
    /// Behaviours that finish during Update are collected in the second list and removed only after
    /// the loop, so this list is never changed while it is being iterated.
    /// </summary>
    private List<IBehaviour> behaviours = new List<IBehaviour>();
    private List<IBehaviour> finished = new List<IBehaviour>();

    /// <summary>
    /// Until this runs, RpgData and Config return null and behaviours are released to no pool.
    /// </summary>
    public void Init(EntityLoader loader, BehavioursPool pool)
    {
        this.loader = loader;
        this.pool = pool;
    }

	private void Start ()
	{
        cachedTransform = this.gameObject.transform;
        animator = GetComponent<Animator>();        
	}

    public EntityRpgData RpgData
    {
        get
        {
            // Read through the loader on each access rather than stored on the entity.
            return loader != null ? loader.RpgData : null;
        }
    }

    public EntityLoader Loader
    {
        get 
        {
            return loader;
        }
    }

    public PersonsConfig Config
    { 
        get
        {
            return loader != null ? loader.Config : null;
        }
    }

	private void FixedUpdate()
    {
        for (int i = 0; i < behaviours.Count; ++i )
        {
            IBehaviour behaviour = behaviours[i];
            if (behaviour == null) continue;

            behaviour.FixedUpdate();            
        }        
    }
	
	private void Update ()
    {       
        for (int i = 0; i < behaviours.Count; ++i )
        {
            IBehaviour behaviour = behaviours[i];
            if (behaviour == null) continue;

            // A false return marks the behaviour as done. It is queued instead of removed here
            // because removing it would shift the indices of the running loop.
            if (!behaviour.Update())
            {
                finished.Add(behaviour);
            }            
        }
        
        for (int i = 0; i < finished.Count; ++i) 
        {
            IBehaviour beh = finished[i];
            if (beh == null) continue;

            RemoveBehaviour(beh);
        }
        if (finished.Count > 0) finished.Clear();
    }

    private void OnRenderObject()
    {
        for (int i = 0; i < behaviours.Count; ++i )
        {
            IBehaviour beh = behaviours[i];
            if (beh == null) continue;

            beh.Render();
        }       
    }

    public Vector3 Position
    {
        // Before Start caches the transform, the component's own transform is used, so Position
        // can be set right after the object is created.
        set
        {
            if (cachedTransform != null)
                cachedTransform.position = value;
            else
                this.transform.position = value;
        }

        get 
        {
            if (cachedTransform != null)
                return cachedTransform.position;

            return this.transform.position;
        }        
    }

    public Quaternion Rotation
    {
        set
        {
            if (cachedTransform != null)                
                cachedTransform.rotation = value;
            else
                this.transform.rotation = value;    
        }
        get
        {
            if (cachedTransform != null) 
                return cachedTransform.rotation;    
                     
            return this.transform.rotation;
        }        
    }

    public Vector3 Direction
    {
        get
        {
            if (cachedTransform != null)
                return cachedTransform.forward;

            return this.transform.forward;
        }
    }

    public void PushBehaviour(IBehaviour behaviour)
    {
        // Only one behaviour per type runs at a time. A duplicate is never created and goes
        // straight back to the pool, so callers must not keep using it after this call.
        if (behaviour == null) return;

        if (FindBehaviour(behaviour.Type) != null)
        {
            if (pool != null)
            {
                pool.Release(behaviour);
            }
            return;
        }

        // Create binds the behaviour to this entity before it joins the update loop.
        behaviour.Create(this);
        behaviours.Add(behaviour);
    }

    public void CopyFrom(Entity source)
    {
        if (source == null) return;

        Position = source.Position;
        Rotation = source.Rotation;

        // Behaviours are moved, not shared: each is restarted against this entity and the source
        // list is cleared, so a later Dispose of the source cannot dispose them. No per-type check
        // is made here, unlike PushBehaviour, so a type already running on this entity can end up
        // twice.
        for (int i = 0; i < source.behaviours.Count; ++i) 
        {
            IBehaviour beh = source.behaviours[i];
            if (beh == null) continue;

            beh.Restart(this);
            behaviours.Add(beh);
        }
        source.behaviours.Clear();
    }

    public void RemoveAllBehaviours()
    {
        // A snapshot is iterated so the loop is unaffected if a behaviour's Dispose changes the
        // live list.
        List<IBehaviour> behavioursCopy = new List<IBehaviour>(behaviours);
        
        for (int i = 0; i < behavioursCopy.Count; ++i)
        {
            IBehaviour behaviour = behavioursCopy[i];
            if (behaviour == null) continue;
            
            behaviour.Dispose();
            
            if (pool != null)
            {
                pool.Release(behaviour);
            }
        }

        behaviours.Clear();
    }

    /// <summary>
    /// Dispose runs before the behaviour leaves the list and goes back to the pool. A behaviour
    /// that is not in the list is still disposed and released.
    /// </summary>
    public void RemoveBehaviour(IBehaviour beh)
    {
        if (beh != null)
        {
            beh.Dispose();
            behaviours.Remove(beh);
            if (pool != null)
            {
                pool.Release(beh);
            }
        }
    }

    /// <summary>
    /// Returns the first match in insertion order, or null when no behaviour of that type runs.
    /// </summary>
    public IBehaviour FindBehaviour(BehaviourType type)
    {
        for (int i = 0; i < behaviours.Count; ++i)
        {
            IBehaviour beh = behaviours[i];
            if (beh == null) continue;

            if (beh.Type == type)
            {
                return beh;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the live list, so any change a caller makes alters what this entity updates.
    /// </summary>
    public List<IBehaviour> GetBehaviours()
    {
        return behaviours;
    }

    /// <summary>
    /// After this, Transform re-caches the transform on its next access and the Animator property
    /// looks the component up again.
    /// </summary>
    public void Dispose()
    {
        RemoveAllBehaviours();

        cachedTransform = null;
        loader = null;
        animator = null;
    }

    /// <summary>
    /// A lookup that finds nothing leaves the field null, so the search repeats on every access
    /// until the node exists.
    /// </summary>
    public Transform CameraLookNode
    {
        get
        {
            if (cameraLook == null)
            {
                cameraLook = Utils3D.FindTransformByName(this.transform, LookNode);
            }
            return cameraLook;
        }
    }
    public Transform Head
    {
        get
        {
            if (head == null)
            {
                head = Utils3D.FindTransformByName(this.transform, HeadNode);
            }
            return head;
        }
    }
    public Transform Body 
    {
        get
        {
            if(body == null)
            {
                body = Utils3D.FindTransformByName(this.transform, BodyNode);
            }
            return body;            
        }
    }
    
    public Animator Animator
    {
        get
        {
            if(animator == null)
            {
                animator = GetComponent<Animator>();
            }
            return animator;
        }
    }

    public Transform Transform 
    {
        get 
        {
            if (cachedTransform == null)
            {
                cachedTransform = transform;
            }
            return cachedTransform;
        }
    }

    public uLink.NetworkView View
    {
        get 
        {
            if (cachedView == null)
            {
                cachedView = GetComponent<uLink.NetworkView>();
            }

            return cachedView;
        }
    }

    public bool IsPlaying(BehaviourType type)
    {
        return FindBehaviour(type) != null;
    }

    /// <summary>
    /// Checks for ground-layer colliders within a sphere of radius 0.2 around the entity's pivot.
    /// </summary>
    public bool IsGrounded()
    {
        return Physics.CheckSphere(Transform.position, 0.2f, LayerUtils.GroundMask());	
    }

    public bool IsUnderRoof() 
    {
        return Utils3D.IsUnderRoof(Transform, 3.0f);
    }

    public WeaponBehaviour GetWeapon()
    {
        return FindBehaviour(BehaviourType.Weapon) as WeaponBehaviour;
    }

    public Transform Title
    {
        get
        {
            return title;
        }
        set 
        {
            title = value;
        }
    }

    /// <summary>
    /// With checkExisting set, a running behaviour of the same type blocks the new one. Separately,
    /// each running behaviour can refuse it through its own CanPlay. An empty list always allows.
    /// </summary>
    public bool CanPlay(BehaviourType state)
    {
        return CanPlay(state, true);
    }

    public bool CanPlay(BehaviourType state, bool checkExisting)
    {
        for (int i = 0; i < behaviours.Count; ++i)
        {
            IBehaviour beh = behaviours[i];
            if (beh == null) continue;
                                        
            if (checkExisting)
            {
                if (beh.Type == state)
                {
                    return false;
                }
            }

            if (!beh.CanPlay(state))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Every non-null running behaviour receives the same event and parameter, in list order.
    /// </summary>
    public void ExecuteEvent(AnimationEventType e, AnimationEventParam param)
    {
        for (int i = 0; i < behaviours.Count; ++i)
        {
            IBehaviour behaviour = behaviours[i];
            if (behaviour == null) continue;
            
            behaviour.ExecuteEvent(e, param);            
        }
    }
}
