/*
 * Plays the booster entity's sound, hides its renderers and removes the entity from the
 * EntityManager once 1.5 seconds have passed. Create caches the renderers and AudioSource.
 * BeginDestroy starts the countdown by recording Time.time, and Update checks that timestamp each
 * frame.
 */
using uLink;
using UnityEngine;

internal class BoosterBehaviour : IBehaviour
{
    private EntityManager entityManager;
    private AudioSource audioSrc;
    private const float DESTROY_TIME = 1.5f;
    /// <summary>
    /// Zero means BeginDestroy has not run yet, and Update removes nothing while it stays zero.
    /// </summary>
    private float destroyTime = 0f;
    private Renderer[] renderers;
    private AppConfig config;
    public BoosterBehaviour(EntityManager entityManager, AppConfig appConfig)
    {
        this.entityManager = entityManager;
        this.config = appConfig;
    }
    public override void Create(Entity owner)
    {
        base.Create(owner);
        if (owner != null)
        {
            renderers = owner.GetComponentsInChildren<Renderer>();
            audioSrc = owner.GetComponent<AudioSource>();
        }
    }
    public override BehaviourType Type { get { return BehaviourType.Booster; } }
    public override bool BeginDestroy()
    {
        if (audioSrc != null)
        {
            if (config != null)
                audioSrc.volume = config.Settings.SoundValue;
            audioSrc.Play();
        }
        for (int i = 0; i < renderers.Length; i++)
        {
            Renderer r = renderers[i];
            if (r == null)
                continue;
            r.enabled = false;
        }
        // Example: BeginDestroy at Time.time 10.0 makes Update remove the entity on the first
        // frame after 11.5.
        destroyTime = Time.time;
        return true;
    }

    public override bool Update()
    {
        if (destroyTime > 0 &&
            Time.time - destroyTime > DESTROY_TIME)
        {
            entityManager.RemoveEntity(EntityType.Booster, owner.RpgData.Id);
        }
        return true;
    }
}
