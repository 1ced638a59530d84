/*
 * Builds a character model out of sub-models attached under named nodes of the root object.
 * AddPart creates an EntityLoader for each part and listens to its view changes; each change
 * resets the part's local transform, and the first change that finds the loader ready raises
 * LoadPartHandler once for that part. ClearParts and Dispose both dispose and forget every part;
 * Dispose also disposes the base model.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

class ComplexModel : BasicModel
{
    /// <summary>
    /// Loaders created by AddPart, disposed and removed together by ClearParts or Dispose.
    /// </summary>
    private List<EntityLoader> parts = new List<EntityLoader>();

    public ComplexModel(EntityLoader root, IResourceManager resourceManager, BehavioursPool behaviours,
                        IPathBuilder pathBuilder, PersonsConfig config)
        : base(root, resourceManager, behaviours, pathBuilder, config)
    {        
    }

    /// <summary>
    /// Raised once per part, with the ready EntityLoader as sender.
    /// </summary>
    public event EventHandler LoadPartHandler;

    public override ModelType ModelType
    {
        get
        {
            return global::ModelType.Complex;
        }
    }

    /// <summary>
    /// Needs a loaded root and rpgData, otherwise nothing happens. A null node search result leaves
    /// the part unparented. Parts are always loaded as basic models.
    /// </summary>
    public void AddPart(EntityRpgData rpgData, string parentNode)
    {
        if (realObject != null && rpgData != null)
        {            
            GameObject partGameObject = new GameObject(rpgData.Name);

            Transform patentTrans = Utils3D.FindTransformByName(realObject.transform, parentNode);
            partGameObject.transform.parent = patentTrans;
            partGameObject.transform.localScale = Vector3.one;

            EntityLoader load = partGameObject.AddComponent<EntityLoader>();
            if (load != null)
            {
                load.Init(resourceManager, behaviours, pathBuilder, rpgData, ModelType.Basic, config);
                load.OnViewChanged += OnViewChanged;
                parts.Add(load);
            }
        }
    }

    /// <summary>
    /// Every view change snaps the loader and its entity onto the parent node with identity
    /// rotation and unit scale, so a freshly loaded view sits exactly on the node.
    /// </summary>
    void OnViewChanged(object sender, INetworkManager network)
    {
        EntityLoader loader = sender as EntityLoader;
        if (loader == null)
        {
            return;
        }

        loader.transform.localPosition = Vector3.zero;
        loader.transform.localRotation = Quaternion.identity;
        loader.transform.localScale = Vector3.one;

        Entity entity = loader.Entity;
        if (entity != null)
        {
            entity.transform.localPosition = Vector3.zero;
            entity.transform.localRotation = Quaternion.identity;
            entity.transform.localScale = Vector3.one;
        }

        if(loader.IsReady())
        {
            // Unsubscribing before raising the callback means later view changes of this part no
            // longer reset its transform or raise the event again.
            loader.OnViewChanged -= OnViewChanged;
            
            // callback
            if(LoadPartHandler != null)
            {
                LoadPartHandler(loader, EventArgs.Empty);
            }
        }
    }

    public void ClearParts()
    {
        for (int i = 0; i < parts.Count; i++)
        {
			EntityLoader load = parts[i];
			// Skips entries whose loader object has already been destroyed.
			if(load == null)
				continue;
            
			load.Dispose();
        }
        parts.Clear();
    }

    public override void Dispose()
    {
        for (int i = 0; i < parts.Count; i++)
        {
            EntityLoader load = parts[i];
            if (load == null)
                continue;
            
            load.Dispose();
        }

        parts.Clear();
        base.Dispose();
    }
}
