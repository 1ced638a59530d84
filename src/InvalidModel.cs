/*
 * Shows an entity as a plain Unity cube, so an entity whose model is marked invalid can still be
 * seen in the scene. Load requires root and its RpgData. It places the cube under root at the
 * entity's position and facing, adds and initialises an Entity component, applies per-type
 * adjustments in AttachComponents, and only then hands the model to root.ShowModel.
 * AttachComponents runs after the scale is reset to one, so its smaller scales for ammo and
 * weapons are the ones that remain.
 */
using System;
using UnityEngine;

/// <summary>
/// Class is used to visualy look a mistake
/// </summary>
class InvalidModel : BaseModel
{
	public InvalidModel(EntityLoader root, IResourceManager resourceManager, BehavioursPool behaviours, IPathBuilder pathBuilder) : base(root, resourceManager, behaviours, pathBuilder)
	{
	}

    /// <summary>
    /// Offset of the hero's camera look point from the entity: 2 up and 4 back along world Z.
    /// </summary>
    private static Vector3 DEFAULT_CAMERA_POSITION = new Vector3(0, 2, -4);

	public override ModelType ModelType
	{
		get { return ModelType.Invalid; }
	}

    public override void Load()
	{
		if (root != null && root.RpgData != null)
		{			
			realObject = CreatePrimitive();
			if (realObject != null)
			{
				realObject.transform.parent = root.transform;
				realObject.transform.position = root.RpgData.Position; 
				// A zero direction has no defined look rotation, so the identity is used; a
				// Direction of (1,0,0) faces the cube along +X.
				realObject.transform.rotation = (root.RpgData.Direction != Vector3.zero) ?
					Quaternion.LookRotation(root.RpgData.Direction) : Quaternion.identity;
				realObject.transform.localScale = Vector3.one;

				cachedEntity = realObject.AddComponent<Entity>();
				cachedEntity.Init(root, behaviours);
				AttachComponents();

				root.ShowModel(this);
			}
		}
	}

    /// <summary>
    /// The type argument is not read, so every entity type gets a cube.
    /// </summary>
    private PrimitiveType GetPrimitive(EntityType type)
    {
        return PrimitiveType.Cube;
    }

    private GameObject CreatePrimitive()
    {
        // Returns null instead of throwing when root or its data is missing; Load then skips all
        // setup.
        if (root == null || root.RpgData == null)
        {
            return null;
        }


        return GameObject.CreatePrimitive(GetPrimitive(root.RpgData.Type));
    }

    private void AttachComponents()
    {
        if (realObject != null && root != null && root.RpgData != null)
        {
            // Ammo is shrunk to 0.2 and moved to the Bullet layer; the rigidbody step runs only if
            // a Rigidbody is already on the object.
            if (root.RpgData.Type == EntityType.Ammo)
            {
                realObject.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
                realObject.layer = LayerMask.NameToLayer("Bullet");

                Rigidbody rigidbody = realObject.GetComponent<Rigidbody>();
                if (rigidbody != null)
                {
                    rigidbody.isKinematic = false;
                }
            }
            else if (root.RpgData.Type == EntityType.Hero)
            {
                // The child is positioned in world space before parenting, and Unity keeps world
                // position on reparent; an entity at (10,0,5) puts CamLookPos at (10,2,1).
                GameObject o = new GameObject("CamLookPos");
                o.transform.position = root.RpgData.Position + DEFAULT_CAMERA_POSITION;
                o.transform.rotation = Quaternion.identity;
                o.transform.parent = realObject.transform;
            }
            else if (root.RpgData.Type == EntityType.Weapon || root.RpgData.Type == EntityType.WeaponPart)
            {
                // Weapons and weapon parts are drawn at half size.
                realObject.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            }
        }
    }
}
