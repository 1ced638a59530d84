/*
 * Base for models that own one Unity GameObject. A subclass's Load builds realObject and fills
 * cachedEntity. Show and Hide toggle that object's active state, and Dispose destroys it and drops
 * the entity and loader references.
 */
using System.Diagnostics;

using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

using UnityEngine;

abstract class BaseModel
{
    public bool Visible { get; protected set; }
    public abstract ModelType ModelType { get; }

    protected IResourceManager resourceManager;
    protected IPathBuilder pathBuilder;
    protected BehavioursPool behaviours;
    protected GameObject realObject;
    protected EntityLoader root;
    protected Entity cachedEntity;

    public BaseModel(EntityLoader root, IResourceManager resourceManager, BehavioursPool behaviours, IPathBuilder pathBuilder)
    {
        this.resourceManager = resourceManager;
        this.pathBuilder = pathBuilder;
        this.behaviours = behaviours;
        this.root = root;
    }

    public abstract void Load();

    public virtual void Dispose()
    {
        if (realObject != null)
        {
            UnityEngine.Object.Destroy(realObject);
            realObject = null;
        }
        cachedEntity = null;
        root = null;
    }

    /// <summary>
    /// Visible changes only when realObject exists, so before Load or after Dispose both Show and
    /// Hide leave it as it was.
    /// </summary>
    public virtual void Show()
    {
        if(realObject != null)
        {
            realObject.SetActive(true);
            Visible = true;
        }
    }

    public virtual void Hide()
    {
        if (realObject != null)
        {
            realObject.SetActive(false);
            Visible = false;
        }
    }

    /// <summary>
    /// Null until a subclass sets cachedEntity, and null again after Dispose.
    /// </summary>
    public Entity Entity
    {
        get
        {
            return cachedEntity;
        }
    }
}
