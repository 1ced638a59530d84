/*
 * Base class for UI forms: it holds a form's root object, the managers it uses and the hero model
 * shown in the lobby. PreInit stores localization and then calls Init. Init adds a GuiControl to
 * every node under the root, localizes each Text and leaves the root inactive. Show activates the
 * root, copies the player's person index and, outside the Location, Auth and Tutorial scenes,
 * places or hides the lobby hero. Hero placement goes through InitLobbyPerson and PutHeroModel,
 * which index the persons list and look up per-name position and facing, falling back to defaults.
 */
using System.Collections.Generic;
using Assets.Scripts.CommonServerData.Entries;
using Jboy;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

internal abstract class GuiForm
{
  public abstract GuiSceneType Scene { get; }

  public abstract FormType Type { get; }

  public abstract string PrefabName { get; }

  protected GameObject Root { get; private set; }

  protected GuiControl RootControl { get; private set; }

  protected bool IsOpen { get; private set; }

  /// <summary>
  /// The constructor sets these references, except localizationManager, which PreInit sets.
  /// </summary>
  protected FormManager formManager;
  protected NetworkManager networkManager;
  protected EntityManager entityManager;
  protected LocalizationManager localizationManager;
  protected PlayerPersistentData playerData;
  /// <summary>
  /// Stays null unless a subclass assigns it; while null, UpdateLobbyPerson hides the player's
  /// person entity instead of building a hero.
  /// </summary>
  protected PersonFrame personFrame = null;

  protected int currentSelection = 0;
  protected float selectTime = 0;
  protected GuiElement selection;

  /// <summary>
  /// The name is the key into heroPositions and heroDirections and is passed on to CreateHero.
  /// </summary>
  protected struct PersonDesc
  {
    public string name;
    public PersonType type;

    public PersonDesc(string name, PersonType type)
    {
      this.name = name;
      this.type = type;
    }
  }

  /// <summary>
  /// Index into persons; -1 means no selection, which InitLobbyPerson turns into 0.
  /// </summary>
  protected int personId = -1;

  /// <summary>
  /// List order is significant: personId is an index here, and InitLobbyPerson maps
  /// SelectedPersonType n to index n-1, so type 3 gives Flamethrower.
  /// </summary>
  protected List<PersonDesc> persons = new List<PersonDesc>
  {
    new PersonDesc("Machinegunner",      PersonType.Machinegunner),
    new PersonDesc("Rocketeer",          PersonType.Rocketeer),
    new PersonDesc("Flamethrower",       PersonType.Flamethrower),
    new PersonDesc("Plasmaguner",        PersonType.Plasmagun),
    new PersonDesc("Shotguner",          PersonType.Shotgun),
    new PersonDesc("Sniper",             PersonType.Sniper),
  };

  /// <summary>
  /// Lobby pose per PersonDesc.name; a name missing from a table takes the default below, so
  /// Machinegunner and Shotguner face along (-0.5, 0, 1).
  /// </summary>
  private static Dictionary<string, Vector3> heroPositions = new Dictionary<string, Vector3>();
  private static Dictionary<string, Vector3> heroDirections = new Dictionary<string, Vector3>();
  private static Vector3 defaultHeroPosition = Utils.GetLobbyHackPosition(Vector3.zero);
  private static Vector3 defaultHeroDirection = new Vector3(-0.5f, 0f, 1f);

  /// <summary>
  /// Runs once per type; Dictionary.Add throws on a duplicate key, so each name may appear only
  /// once per table.
  /// </summary>
  static GuiForm()
  {
    heroPositions.Add("Flamethrower", Utils.GetLobbyHackPosition(new Vector3(-0.2f, 0f, 0.2f)));
    heroDirections.Add("Flamethrower", new Vector3(-0.7f, 0f, 1f));
    heroPositions.Add("Machinegunner", Utils.GetLobbyHackPosition(new Vector3(0.1f, 0f, 0f)));
    heroPositions.Add("Plasmaguner", Utils.GetLobbyHackPosition(new Vector3(-0.05f, 0f, 0.16f)));
    heroDirections.Add("Plasmaguner", new Vector3(-0.6f, 0f, 1f));
    heroPositions.Add("Rocketeer", Utils.GetLobbyHackPosition(new Vector3(-0.015f, 0f, -0.1019f)));
    heroDirections.Add("Rocketeer", new Vector3(-0.7f, 0f, 1f));
    heroPositions.Add("Shotguner", Utils.GetLobbyHackPosition(new Vector3(0.1f, 0f, 0f)));
    heroPositions.Add("Sniper", Utils.GetLobbyHackPosition(new Vector3(0.3f, 0f, -0.13f)));
    heroDirections.Add("Sniper", new Vector3(-0.35f, 0f, 1f));
  }

  public GuiForm(FormManager formManager, NetworkManager networkManager, EntityManager entityManager,
    PlayerPersistentData playerData)
  {
    this.formManager = formManager;
    this.networkManager = networkManager;
    this.entityManager = entityManager;
    this.playerData = playerData;
  }

  /// <summary>
  /// Sets localizationManager before calling Init so that Init can localize the texts; calling Init
  /// directly skips localization unless the field was set earlier.
  /// </summary>
  public virtual void PreInit(
    GameObject formRoot,
    LocalizationManager localizationManager)
  {
    this.localizationManager = localizationManager;
    Init(formRoot);
  }

  public virtual void Init(GameObject formRoot)
  {
    // With a null root, Root stays null and Show and Hide then do nothing.
    if (formRoot == null)
      return;

    Root = formRoot;
    RootControl = AttachToTree(formRoot);
    this.IsOpen = false;

    if (localizationManager != null)
    {
      // The true argument includes inactive children, so hidden texts also get a TextControl.
      var texts = Root.GetComponentsInChildren<Text>(true);
      for (int i = 0; i < texts.Length; i++)
      {
        var textControl = texts[i].gameObject.GetComponent<TextControl>();
        if (textControl == null)
        {
          textControl = texts[i].gameObject.AddComponent<TextControl>();
        }
        // When localization is not Ready, the TextControl is still attached but is not localized
        // here.
        if (localizationManager.Ready)
        {
          textControl.ApplyLocalization(localizationManager);
        }
      }
    }

    // Forms start inactive; only Show activates them.
    Root.SetActive(false);
  }

  /// <summary>
  /// Drops the references only; unlike GuiFrame.Dispose, it does not destroy the root object.
  /// </summary>
  public virtual void Dispose()
  {
    Root = null;
    RootControl = null;
  }

  protected GuiControl AttachToTree(GameObject obj)
  {
    if (obj == null)
      return null;

    // The result includes obj itself and inactive descendants, so for a non-null obj every node
    // ends with a GuiControl and the return is not null.
    var branches = obj.GetComponentsInChildren<Transform>(true);
    for (int i = 0; i < branches.Length; i++)
    {
      var gobj = branches[i].gameObject;
      if (gobj != null && gobj.GetComponent<GuiControl>() == null)
        gobj.AddComponent<GuiControl>();
    }

    return obj.GetComponent<GuiControl>();
  }

  protected void FormOpenButtonClick(FormType type)
  {
    if (formManager != null)
      formManager.OnFormOpen(type);
  }

  public virtual void Show()
  {
    if (this.Root != null)
    {
      this.IsOpen = true;
      Root.SetActive(true);

      // playerData is dereferenced without a check, so it must be set before Show.
      personId = playerData.PersonId;
      if (Scene != GuiSceneType.Location && Scene != GuiSceneType.Auth && Scene != GuiSceneType.Tutorial)
      {
        UpdateLobbyPerson();
      }
      SelectDefaultGuiControl();
    }
  }

  public virtual void Hide()
  {
    if (this.Root != null)
    {
      this.IsOpen = false;
      Root.SetActive(false);
    }
  }

  public virtual void OnFocus(bool focus) {}

  public virtual Transform GetBirdParentTransform(int id)
  {
    return null;
  }

  /// <summary>
  /// With a frame, the hero is built or shown and the frame refreshed; without one, the player's
  /// person entity is hidden.
  /// </summary>
  protected virtual void UpdateLobbyPerson()
  {
    if (personFrame != null)
    {
      InitLobbyPerson();
      personFrame.Refresh();
    }
    else
    {
      RemoveLobbyPersons();
    }
  }

  public void RefreshPersonFrame()
  {
    if (personFrame != null)
    {
      personFrame.Refresh();
    }
  }

  /// <summary>
  /// Hides the entity but leaves it in the entity manager.
  /// </summary>
  public void RemoveLobbyPersons()
  {
    if (entityManager != null && playerData != null)
    {
      var entity = entityManager.GetMasterEntity(EntityType.Person, playerData.PersonId);
      if (entity != null)
      {
        entity.Hide();
      }
    }
  }

  /// <summary>
  /// A selection in the login info wins over playerData.PersonId, and a missing selection falls
  /// back to index 0.
  /// </summary>
  protected virtual void InitLobbyPerson()
  {
    if (playerData != null && playerData.LoginInfo != null)
    {
      if (string.IsNullOrEmpty(playerData.LoginInfo.Name))
      {
        // Unity's integer Random.Range excludes its upper bound, so this picks 1 to 5, giving
        // personId 0 to 4.
        playerData.LoginInfo.SelectedPersonType = Random.Range(1, 6);
      }
      // Converts the 1-based type to an index: 6 gives 5 (Sniper), while 0 gives -1, which the
      // check below turns into 0.
      personId = playerData.LoginInfo.SelectedPersonType - 1;
    }
    else if (playerData != null && playerData.PersonId != -1)
    {
      personId = playerData.PersonId;
    }

    if (personId == -1)
    {
      // всегда должен быть выбран персонаж
      personId = 0;
    }

    PutHeroModel();
  }

  /// <summary>
  /// If no entity exists for personId, this removes the player's current person entity and creates
  /// a new hero; otherwise it shows the existing master entity and updates parts.
  /// </summary>
  protected void PutHeroModel()
  {
    if (entityManager != null && entityManager.GetEntity(EntityType.Person, personId) == null)
    {
      if (playerData.PersonId != -1)
      {
        // убираем модель героя со сцены
        var playerEntity = entityManager.GetMasterEntity(EntityType.Person, playerData.PersonId);
        if (playerEntity != null)
        {
          playerEntity.Hide();
        }
        entityManager.RemoveEntity(EntityType.Person, playerData.PersonId);
      }

      // An out-of-range personId skips creation, but the frame below is still refreshed.
      if (personId >= 0 && persons.Count > personId)
      {
        var person = persons[personId];
        var loginInfo = playerData.LoginInfo;
        if (loginInfo != null)
        {
          var info = loginInfo.persons[person.type];
          // Runs before CreateHero, so the player data already holds the new selection when the
          // hero is built.
          playerData.OnSelectPerson(person.type, personId);

          // позиция позиция модельки в лобби
          Vector3 heroPosition;
          if (!heroPositions.TryGetValue(person.name, out heroPosition))
            heroPosition = defaultHeroPosition;

          Vector3 heroDirection;
          if (!heroDirections.TryGetValue(person.name, out heroDirection))
            heroDirection = defaultHeroDirection;

          var hero = entityManager.CreateHero(personId,
                                              person.name,
                                              person.type,
                                              heroPosition,
                                              heroDirection,
                                              networkManager,
                                              true,
                                              info.WeaponLevel,
                                              info.HeadId);
          // OnPersonChanged unsubscribes itself, so it runs once for each created hero.
          hero.OnViewChanged += OnPersonChanged;
        }
      }

      if (personFrame != null)
      {
        personFrame.Refresh();
      }
    }
    else if (entityManager != null)
    {
      var master = entityManager.GetMasterEntity(EntityType.Person, personId);
      if (master != null)
      {
        master.Show();
      }

      entityManager.UpdateParts();
    }
  }

  /// <summary>
  /// The networkManager parameter hides the field; the lobby is taken from the manager passed with
  /// the event. The handler pushes the hero's person type to the lobby and requests signs.
  /// </summary>
  protected virtual void OnPersonChanged(object sender, INetworkManager networkManager)
  {
    var entity = sender as EntityLoader;
    entity.OnViewChanged -= OnPersonChanged;

    if (networkManager != null)
    {
      var lobby = networkManager.Lobby;
      if (lobby != null)
      {
        lobby.SelectedPerson = entity.RpgData.PersonType;
        lobby.GetSigns();
      }
    }
  }

  /// <summary>
  /// By default a form has no frames; GetFramesCount returns 0 to match.
  /// </summary>
  public virtual GuiElement GetFrame(int index)
  {
    return null;
  }

  public virtual int GetFramesCount()
  {
    return 0;
  }

  /// <summary>
  /// The default scroll area is an empty rect at the origin.
  /// </summary>
  protected virtual Rect ScrollRect { get { return Rect.MinMaxRect(0f, 0f, 0f, 0f); } }

  public virtual float ScrollSpeed { get { return 0.5f; } }

  /// <summary>
  /// Appends one GuiElement for each active direct child, in child order, without clearing elements
  /// first, so repeated calls accumulate.
  /// </summary>
  protected void InitScrollItems(List<GuiElement> elements, GuiControl panel)
  {
    for (int i = 0; i < panel.transform.childCount; i++)
    {
      var t = panel.transform.GetChild(i);
      // Checks activeSelf only, so a child that is active itself but sits under an inactive parent
      // is still added.
      if (!t.gameObject.activeSelf) continue;

      var trans = t.GetComponent<GuiControl>();
      elements.Add(new GuiElement(trans));
    }
  }

  protected void SelectDefaultGuiControl()
  {
  }

  protected abstract GameObject GetDefaultGuiControl();
}
