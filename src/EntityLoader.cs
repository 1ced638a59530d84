/*
 * Builds and owns the visual models of one entity and decides which of them is shown. Start adds
 * an InvalidModel for most entity types, then a BasicModel or a ComplexModel according to the
 * model type passed to Init, adding each model to the list before calling its Load. ShowModel
 * hides every model, moves running behaviours from the current entity to the chosen model's
 * entity, makes that entity current, marks the RPG data ready and raises OnViewChanged. Init must
 * run before Start, since the models receive the managers and config it stores.
 */
using System.Collections.Generic;
using UnityEngine;

class EntityLoader : MonoBehaviour
{
    /// <summary>
    /// Raised with this loader as sender and the current INetworkManager instance.
    /// </summary>
    public delegate void LoadEntityHandler(object sender, INetworkManager networkManager);
        
    private IResourceManager resourceManager;
    private IPathBuilder pathBuilder;
    private BehavioursPool behaviours;

    private List<BaseModel> models = new List<BaseModel>();

    private EntityRpgData cachedRpg;    
    private Entity cachedEntity;

    private ModelType modelType = ModelType.Basic;

    private PersonsConfig config;
       
    public event LoadEntityHandler OnViewChanged;

    public void Init(IResourceManager resourceManager, BehavioursPool behaviours, IPathBuilder pathBuilder, EntityRpgData rpg, ModelType modelType, PersonsConfig config)
    {  
        this.resourceManager = resourceManager;
        this.pathBuilder = pathBuilder;
        this.behaviours = behaviours;
        this.cachedRpg = rpg;
        this.modelType = modelType;
        this.config = config;
    }

    private void Start()
    {
        // Effects, ammo, weapon parts and accessories get no invalid model. For every other type
        // that has RPG data, the invalid model is created first and so sits at the front of
        // models.
        if (RpgData != null && RpgData.Type != EntityType.Effect &&
            RpgData.Type != EntityType.Ammo && RpgData.Type != EntityType.WeaponPart && RpgData.Type != EntityType.Accessory)
        {
            CreateInvalidModel();
        }        

        // Model types other than Basic and Complex add nothing here.
        switch (modelType)
        {
            case ModelType.Basic:
                {
                    CreateBasicModel();
                    break;
                }
            case ModelType.Complex:
                {
                    CreateComplexModel();
                    break;
                }
        }       
    }
    
    public Entity Entity
    {
        get
        {
            return cachedEntity;
        }
    }

    public EntityRpgData RpgData
    {        
        get 
        {
            return cachedRpg;
        }        
    }

    public PersonsConfig Config 
    { 
        get 
        {
            return config;
        }
    }

    /// <summary>
    /// Returns the first model of the given type in creation order, or null.
    /// </summary>
    public BaseModel GetModel(ModelType type)
    {
        for (int i = 0; i < models.Count; ++i )
        {
            BaseModel model = models[i];
            if (model == null) continue;

            if (model.ModelType == type)
            {
                return model;
            }
        }

        return null;
    }

    /// <summary>
    /// Each model's entity is disposed before the model itself, which releases its behaviours. The
    /// handlers are then dropped and the loader's own game object is destroyed, so the loader must
    /// not be used afterwards.
    /// </summary>
    public void Dispose()
    {
        for (int i = 0; i < models.Count; ++i )
        {
            BaseModel model = models[i];
            if (model == null) continue;

            Entity entity = model.Entity;
            if (entity != null)
            {
                entity.Dispose();
            }
            
            model.Dispose();                    
        }
        models.Clear();

        cachedEntity = null;
        cachedRpg = null;

        OnViewChanged = null;

        GameObject.Destroy(gameObject);
    }
    
    private void CreateInvalidModel()
    {
        InvalidModel model = new InvalidModel(this, resourceManager, behaviours, pathBuilder);
        models.Add(model);

        model.Load();
    }

    private void CreateBasicModel()
    {
        BasicModel model = new BasicModel(this, resourceManager, behaviours, pathBuilder, config);
        models.Add(model);

        model.Load();
    }

    private void CreateComplexModel()
    {
        ComplexModel model = new ComplexModel(this, resourceManager, behaviours, pathBuilder, config);
        models.Add(model);

        model.Load();
    }

    public void ShowModel(BaseModel model)
    {
        if (model == null) return;

        for (int i = 0; i < models.Count; ++i)
        {
            BaseModel current = models[i];
            if (current == null) continue;
            
            current.Hide();
        }

        // Behaviours follow the view: CopyFrom moves them from the previous entity, so switching
        // from the invalid model to the basic one keeps whatever was already running.
        if (cachedEntity != null && model.Entity != null)
        {
            model.Entity.CopyFrom(cachedEntity);
        }
        
        cachedEntity = model.Entity;
        model.Show();

        // RpgData.IsReady is only set here and never cleared. Showing just the invalid model
        // leaves it unchanged, because IsReady skips invalid models.
        if (IsReady() && RpgData != null)
        {
            RpgData.IsReady = true;
        }

        if (OnViewChanged != null)
        {
            OnViewChanged(this, INetworkManager.Instance);
        }
    }

    /// <summary>
    /// True only when the current entity belongs to a visible model that is not of the Invalid
    /// type.
    /// </summary>
    public bool IsReady()
    {
        if (cachedEntity == null) return false;

        for (int i = 0; i < models.Count; ++i)
        {
            BaseModel model = models[i];
            if (model == null || !model.Visible || model.ModelType == ModelType.Invalid) continue;

            if (model.Entity == cachedEntity)
            {
                return true;
            }
        }

        return false;
    }

    public void Hide()
    {
        for (int i = 0; i < models.Count; ++i)
        {
            BaseModel model = models[i];
            if (model == null) continue;

            model.Hide();
        }
    }

    /// <summary>
    /// The invalid model stays hidden unless Show(true) is called.
    /// </summary>
    public void Show()
    {
        Show(false);
    }

    public void Show(bool showInvalid)
    {
        for (int i = 0; i < models.Count; ++i)
        {
            BaseModel model = models[i];
            if (model == null) continue;

            if (!showInvalid && model.ModelType == ModelType.Invalid) continue;
            
            model.Show();
        }
    }

    public void LoadAccessories() 
    {
        Entity entity = Entity;
        if (entity != null) 
        {
            // Accessories attach only to a complex model, and its existing parts are cleared
            // before the configured accessory is added.
            ComplexModel model = GetModel(ModelType.Complex) as ComplexModel;
            if (model != null)
            {                
                PersonsConfig cfg = entity.Config;
                if (cfg != null)
                {                    
                    model.ClearParts();
                    
                    PersonsConfig.AccessoryPart part = cfg.GetAccessoryPart(entity.RpgData.AccessoryId);
                    if (part != null)
                    {
                        // The accessory gets RPG data of its own. It is typed as Accessory, takes
                        // the wearer's person type and lobby flag, records the wearer's view ID as
                        // AttackerViewID, and is attached under the part's parent node.
                        EntityRpgData data = new EntityRpgData();
                        data.Name = part.name;                                                
                        
                        data.Type = EntityType.Accessory;
                        data.PersonType = entity.RpgData.PersonType;

                        data.AttackerViewID = entity.RpgData.ViewID;
                        
                        data.AccessoryId = part.id;

                        data.IsLobby = entity.RpgData.IsLobby;

                        model.AddPart(data, part.parent);
                    }                    
                }
            }
        }        
    }
}
