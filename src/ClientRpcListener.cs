/*
 * Receives and sends the game client's uLink RPCs through the NetworkView on this object. Incoming
 * [RPC] methods become entity, bullet, effect, bird and booster changes through the injected
 * managers, or are passed on as events and form callbacks. Outgoing Send* and request methods go
 * through SendRpc or SendRpcAndLog, which send only while the network status is Connected and
 * share one lazily cached NetworkView. Init has to run first, because most handlers do nothing
 * while the manager they need is null. Hero, hologram and booster creation finish in two steps: a
 * loader's OnViewChanged handler completes the work once IsReady returns true and then
 * unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Scripts.CommonServerData.Entries;
using Assets.Scripts.InstanceServer;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// Прием входящих RPC.
/// </summary>
[RequireComponent(typeof(uLink.NetworkView))]
[Obfuscation(Exclude = true, ApplyToMembers = false)]
class ClientRpcListener : uLink.MonoBehaviour
{
    /// <summary>
    /// Optional logger; when it is null, LogCommand and LogSendMessage write nothing, and the other
    /// log calls that check it are skipped.
    /// </summary>
    private ILogger logger;
    /// <summary>
    /// Gives access to the Lobby (for the selected person), the Form (UI callbacks) and the
    /// Instantiator (spawning and reactivating network bullets and effects).
    /// </summary>
    private NetworkManager networkManager;
    /// <summary>
    /// Owns the created entities; the handlers use its Hero, its Config descriptors and lookups by
    /// EntityType and id.
    /// </summary>
    private EntityManager entityManager;
    private AmmoManager bulletManager;
    /// <summary>
    /// Creates and destroys visual effects for PlayFx, PlayEntityFx and DestroyFx, and is handed to
    /// the hero's PersonDataReceiver once the hero is ready.
    /// </summary>
    private FxManager fxManager;
    /// <summary>
    /// NetworkView used for sending; it stays null until the first SendRpc or SendRpcAndLog call
    /// while connected looks it up with GetComponent and keeps it.
    /// </summary>
    private uLink.NetworkView view;
    /// <summary>
    /// Supplies the sound volume used by ActivateFx and is passed into each BoosterBehaviour;
    /// ActivateFx skips the volume change when it is null.
    /// </summary>
    private AppConfig config;
    /// <summary>
    /// When it is set and NeedShowTutorial returns true, hero creation waits for the tutorial
    /// instead of happening on arrival.
    /// </summary>
    private TutorialManager tutorialManager;
    /// <summary>
    /// Receives a report for each purchase attempt made through OnBuyItemRequest.
    /// </summary>
    private YandexMetrica metrica;
    /// <summary>
    /// Each event below is raised only by its matching RPC handler, and only after a check for
    /// subscribers; with no subscriber the message is dropped, except in ShopItemsAnswer and
    /// SurvivalGameTimer, which log it instead.
    /// </summary>
    public event OnMoneyChangeHandler MoneyChange;
    public event AnimateMapObjHandler OnAnimateMapObj;
    /// <summary>
    /// Raised once per created hero, from OnHeroCreated, after the hero's loader reports it is
    /// ready; the sender is this listener and the args are EventArgs.Empty.
    /// </summary>
    public event EventHandler HeroCreated;
    public event PartnerEventCompletedHandler PartnerEventCompleted;
    public event DailyQuestInfoReceivedHandler DailyQuestInfoReceived;
    /// <summary>
    /// Raised by Pong; neither Pong nor the matching InstancePing request is written to the log.
    /// </summary>
    public event PongHandler OnPong;

    public event LongJumpHandler OnLongJump;

    public event PlaySoundHandler OnPlaySound;
    public event FriendGroupInviteRecieveHandler OnFriendGroupInviteRecieve;

    public event LocationFriendStatusChangeHandler OnLocationFriendStatusChange;
    public event LocationFriendInviteReceiveHandler OnLocationFriendInviteReceive;

    public event DailyQuestAnswerHandler OnDailyQuestAnswer;

    public event ShopItemsAnswerHandler OnShopItemsAnswer;

    public event SurvivalGameTimerHandler OnSurvivalGameTimerAnswer;

    public event OnGuildInviteRecieveHandler OnOnGuildInviteRecieve;
    
    public event OnSendIndicatorAnswerHandler OnSendIndicatorAnswer;
    
    public event KillNotificationHandler OnKillNotification;

    public event OnGuildInviteRequestRecieveHandler OnOnGuildInviteRequestRecieve;

    public event ShowConfirmResponseHandler OnShowConfirmResponse;

    /// <summary>
    /// Регистрация методов сериализации
    /// </summary>
    public static void RegisterBitStreamCodecs()
    {
        // Registers the read and write methods so TestBonusInfo can travel as an RPC parameter, as
        // TestBonus uses it; the registration is static, so one call per process is enough and it
        // has to happen before such a message is encoded or decoded.
        uLink.BitStreamCodec.Add<TestBonusInfo>(TestBonusInfo.DeSerialize, TestBonusInfo.Serialize);
    }

    /// <summary>
    /// Инициализация
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="networkManager"></param>
    /// <param name="entityManager"></param>
    /// <param name="bulletManager"></param>
    /// <param name="fxManager"></param>
    /// <param name="config"></param>
    /// <param name="tutorialManager"></param>
    public void Init(ILogger logger, NetworkManager networkManager, EntityManager entityManager, AmmoManager bulletManager, FxManager fxManager, AppConfig config, TutorialManager tutorialManager, YandexMetrica metrica)
    {
        // Init only stores the references; nothing is checked here, and a null argument just turns
        // off the handlers that test for that manager.
        this.logger = logger;
        this.networkManager = networkManager;
        this.entityManager = entityManager;
        this.bulletManager = bulletManager;
        this.fxManager = fxManager;
        this.config = config;
        this.tutorialManager = tutorialManager;
        this.metrica = metrica;
    }

    #region Методы RPC
    /// <summary>
    /// Создание игрока
    /// </summary>
    /// <param name="id">id игрока</param>
    /// <param name="position">позиция создания</param>
    /// <param name="rotation">угол поворота</param>
    private void CreateHero(int id, Vector3 position, Quaternion rotation)
    {
        // CreateHero can be reached directly or through the tutorial's deferred event; removing
        // the handler first means one OnDeferredCreateHero subscription leads to at most one hero
        // creation.
        if (tutorialManager != null)
        {
            tutorialManager.OnDeferredCreateHero -= CreateHero;
        }

        // Creation needs the entity manager and a lobby; the lobby's SelectedPerson tells
        // EntityManager.CreateHero which person to build.
        if (entityManager != null)
        {
            LobbyRpcListener lobby = networkManager.Lobby;
            if (lobby != null)
            {
                // Turns the rotation into a facing vector for CreateHero: a rotation of 90 degrees
                // about Y maps Vector3.forward (0, 0, 1) to (1, 0, 0).
                Vector3 rot = rotation*Vector3.forward;
                EntityLoader loader = entityManager.CreateHero(id, position, rot, lobby.SelectedPerson, networkManager);

                // A null loader means nothing was started, so there is nothing to finish;
                // otherwise OnHeroCreated runs on each view change until the hero is ready.
                if (loader != null)
                {
                    //После того как GameObject игрока был создан, нужно выполнить некоторые операции
                    loader.OnViewChanged += OnHeroCreated;
                }
            }
        }
    }

    /// <summary>
    /// Появление моего игрока по смерти
    /// </summary>
    /// <param name="id">id игрока</param>
    /// <param name="position">позиция игрока</param>
    /// <param name="rotation">вращение игрока</param>
    [RPC]
    void OnPlayerConnectedToServer(int id, Vector3 position, Quaternion rotation)
    {
        // Only the Y Euler angle of the rotation is logged, since that is the heading.
        LogCommand("OnPlayerConnectedToServer", id, position, rotation.eulerAngles.y);
        // During a tutorial the spawn data is stored in the tutorial manager and CreateHero runs
        // when the tutorial raises OnDeferredCreateHero; otherwise the hero is built at once.
        if (tutorialManager != null && tutorialManager.NeedShowTutorial())
        {
            tutorialManager.SetHeroParams(id, position, rotation);
            tutorialManager.OnDeferredCreateHero += CreateHero;
        }
        else
        {
            CreateHero(id, position, rotation);
        }
    }

    /// <summary>
    /// Обработка после создания моего игрока
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="networkManager"></param>
    private void OnHeroCreated(object sender, INetworkManager networkManager)
    {
        // OnViewChanged can fire several times; this handler stays subscribed until both the
        // entity exists and the loader is ready, and only then does it finish the setup once.
        var loader = sender as EntityLoader;
        if (loader == null)
        {
            return;
        }

        Entity entity = loader.Entity;
        if (entity != null)
        {
            if (loader.IsReady())
            {
                // Unsubscribing before anything else keeps HeroCreated and the receiver Init from
                // running a second time on a later view change.
                loader.OnViewChanged -= OnHeroCreated;
                if (HeroCreated != null)
                {
                    HeroCreated(this, EventArgs.Empty);
                }

                // The PersonDataReceiver gets the effect manager only now, when the hero's
                // GameObject is complete.
                var receiver = entity.GetComponent<PersonDataReceiver>();
                if (receiver != null)
                {
                    receiver.Init(fxManager);
                }
            }
        }
    }

    /// <summary>
    /// Отправка статистики в конце игры
    /// </summary>
    /// <param name="gs">данные по игроку</param>
    /// <param name="timer">таймер</param>
    [RPC, UsedImplicitly]
    void SendStatistic(         GameStatistics gs, 
                                int timer, 
                                int ressurect_price,
                                int secondToEndOfDay)
    {
        // The GameStatistics object itself is not logged; only the timer, resurrect price and
        // seconds to end of day are.
        LogCommand("SendStatistic", timer, ressurect_price, secondToEndOfDay);
        if (networkManager != null)
        {
            // End-of-game statistics go to the UI form; when the network manager or its Form is
            // missing, the message is dropped.
            var form = networkManager.Form;
            if (form != null)
            {
                form.OnChangeStatisticRecieved(gs, timer, ressurect_price, secondToEndOfDay);
            }
        }
    }

    /// <summary>
    /// Отправка обновленного рейтинга, после окочания игры
    /// </summary>
    /// <param name="rating"> Рейтинг</param>
    /// <param name="guild_position"> Место в гильдии</param>
    [RPC, UsedImplicitly]
    void UpdateRating(int rating, int guild_position, bool InRating)
    {
        // InRating is not logged but is forwarded to the form with the rating and the guild
        // position.
        LogCommand("UpdateRating", rating, guild_position);
        if (networkManager != null)
        {
            var form = networkManager.Form;
            if (form != null)
            {
                form.OnChangeRatingReceived(rating, guild_position, InRating);
            }
        }
    }

    /// <summary>
    /// Обнова медалей
    /// </summary>
    [RPC, UsedImplicitly]
    void ChangeMedal(int medalCount)
    {
        LogCommand("ChangeMedal");
        if (networkManager != null)
        {
            var form = networkManager.Form;
            if (form != null)
            {
                form.OnChangeMedalReceived();
            }
        }
    }

    /// <summary>
    /// Отправка запроса на спавн номерной пули
    /// </summary>
    /// <param name="ammoId">Id пули</param>
    /// <param name="attackerId">attacker view Id</param>
    /// <param name="view">Сетевой вид</param>
    /// <param name="existing">Объект сетевого вида уже создан</param>
    /// <param name="position">Позиция</param>
    /// <param name="direction">Направление</param>
    /// <param name="ammoUpgrade"></param>
    public void SendSpawnBullet(int ammoId, uLink.NetworkViewID attackerId, uLink.NetworkView view, 
        bool existing,  Vector3 position, Vector3 direction, int ammoUpgrade)
    {
        // A new view first gets a freshly allocated ViewID owned by the local player, so every
        // peer can find or create the bullet under that same ID; an existing view is used only if
        // its ID is assigned, otherwise nothing is sent. A null or destroyed view sends nothing on
        // either path.
        if (!existing)
        {
            if (view)
            {
                var viewId = uLink.Network.AllocateViewID();
                view.SetViewID(viewId, uLink.Network.player);

                // RPCMode.Others delivers to every other connection but not back to this sender.
                SendRpc("OnSpawnBullet", uLink.RPCMode.Others, ammoId, attackerId, viewId, position, direction, ammoUpgrade);
            }
        }
        else
        {
            if (view)
            {
                var id = view.viewID;
                if (!id.isUnassigned)
                {
                    SendRpc("OnSpawnBullet", uLink.RPCMode.Others, ammoId, attackerId, id, position, direction, ammoUpgrade);
                }
            }
        }
    }

    /// <summary>
    /// Метод создания пули на клиенте в ответ на запрос
    /// </summary>
    /// <param name="ammoId">Id пули</param>
    /// <param name="attackerId">attacker view Id</param>
    /// <param name="viewId">Сетевой вид</param>
    /// <param name="position">Позиция</param>
    /// <param name="direction">Направление</param>
    /// <param name="ammoUpgrade"></param>
    /// <param name="info">Информация пакета</param>
    [RPC, UsedImplicitly]
    private void OnSpawnBullet(int ammoId, uLink.NetworkViewID attackerId, uLink.NetworkViewID viewId, Vector3 position,
        Vector3 direction, int ammoUpgrade, uLink.NetworkMessageInfo info)
    {
        // When this code runs as a server, the attacker's shot is first reported to CheatVerifier,
        // and the spawn is then handled as on a client.
        if (uLink.Network.isServer)
        {
            CheatVerifier.OnSpawnBullet(attackerId);
        }

        if (networkManager != null)
        {
            // The lookup uses the bullet's own view ID, even though the variable is named
            // attackerView: if no view with that ID exists here, a new ammo object is spawned
            // under it, and if one exists it is reactivated.
            uLink.NetworkView attackerView = uLink.NetworkView.Find(viewId);
            if (attackerView == null)
            {
                var instantiator = networkManager.Instantiator;
                if (instantiator != null)
                {
                    instantiator.SpawnAmmo(ammoId, attackerId, viewId, position, direction, ammoUpgrade, info);
                }
            }
            else
            {
                var instantiator = networkManager.Instantiator;
                if (instantiator != null)
                {
                    // The reactivation path receives the found view itself rather than its ID,
                    // along with the same attacker, position, direction and upgrade.
                    instantiator.ActivateAmmo(ammoId, attackerId, position, direction, attackerView, ammoUpgrade);
                }
            }
        }
    }

    /// <summary>
    /// Отправка запроса на удаление пули
    /// </summary>
    /// <param name="view">Сетевой вид</param>
    public void SendDestroyBullet(uLink.NetworkView view)
    {
        // Only a live view with an assigned ID can be named to the peers, so anything else sends
        // nothing.
        if (view)
        {
            uLink.NetworkViewID viewId = view.viewID;
            if (!viewId.isUnassigned)
            {
                SendRpc("OnDestroyBullet", uLink.RPCMode.Others, viewId);
            }
        }
    }

    /// <summary>
    /// Метод удаления пули в ответ на запрос
    /// </summary>
    /// <param name="viewId">Сетевой вид</param>
    /// <param name="info">Информация пакета</param>
    [RPC, UsedImplicitly]
    private void OnDestroyBullet(uLink.NetworkViewID viewId, uLink.NetworkMessageInfo info)
    {
        if (networkManager != null)
        {
            // A found view is treated as a bullet when it has an INetworkBulletBehaviour and is
            // destroyed; otherwise it is treated as an effect and deactivated through its
            // EffectDataReceiver. A view with neither component, or an unknown ID, is ignored.
            uLink.NetworkView attackerView = uLink.NetworkView.Find(viewId);
            if (attackerView != null)
            {
                var bullet = attackerView.GetComponent<INetworkBulletBehaviour>();
                if (bullet != null)
                {
                    bullet.Destroy();
                }
                else
                {
                    var receiver = attackerView.GetComponent<EffectDataReceiver>();
                    if (receiver != null)
                    {
                        receiver.Deactivate();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Отправка запроса на спавн эффекта
    /// </summary>
    /// <param name="fxId">Id эффекта</param>
    /// <param name="castorId">Id инициатора эффекта</param>
    /// <param name="view">Сетевой вид</param>
    /// <param name="existing">Объект сетевого вида уже создан</param>
    /// <param name="position">Позиция</param>
    /// <param name="rotation">Направление</param>
    /// <param name="isBuffered">Это объект должен быть записан в буфера</param>
    /// <param name="boneId">id bone - ов</param>
    /// <param name="ammoUpgrade"></param>
    /// <param name="soundSourceId"></param>
    public void SendSpawnEffect(int fxId, uLink.NetworkViewID castorId, uLink.NetworkView view, bool existing, 
        Vector3 position, Quaternion rotation, bool isBuffered, int boneId, int ammoUpgrade, int soundSourceId)
    {
        // Follows SendSpawnBullet: a new view receives a freshly allocated ViewID before sending,
        // and an existing one is sent only with an assigned ID. isBuffered is only consulted on
        // the new-view path; OthersBuffered keeps the RPC on the server so that players who
        // connect later also receive it.
        if (!existing)
        {
            if (view)
            {
                var viewId = uLink.Network.AllocateViewID();
                view.SetViewID(viewId, uLink.Network.player);
                if (isBuffered)
                {
                    SendRpc("OnSpawnEffect", uLink.RPCMode.OthersBuffered, fxId, castorId, viewId, position, rotation, boneId, ammoUpgrade, soundSourceId);
                }
                else
                {
                    SendRpc("OnSpawnEffect", uLink.RPCMode.Others, fxId, castorId, viewId, position, rotation, boneId, ammoUpgrade, soundSourceId);
                }
            }
        }
        else
        {
            if (view)
            {
                var id = view.viewID;
                if (!id.isUnassigned)
                {
                    // The existing-view path always uses RPCMode.Others, so it is not buffered
                    // whatever isBuffered says.
                    SendRpc("OnSpawnEffect", uLink.RPCMode.Others, fxId, castorId, id, position, rotation, boneId, ammoUpgrade, soundSourceId);
                }
            }
        }
    }

    /// <summary>
    /// Метод создания эффекта на клиенте в ответ на запрос
    /// </summary>
    /// <param name="fxId">Id эффекта</param>
    /// <param name="castorId">Id инициатора эффекта</param>
    /// <param name="viewId">Сетевой вид</param>
    /// <param name="position">Позиция</param>
    /// <param name="rotation"></param>
    /// <param name="boneId">Id bond</param>
    /// <param name="ammoUpgrade"></param>
    /// <param name="soundSourceId"></param>
    /// <param name="info">Информация пакета</param>
    [RPC, UsedImplicitly]
    private void OnSpawnEffect(int fxId, uLink.NetworkViewID castorId, uLink.NetworkViewID viewId, Vector3 position, 
        Quaternion rotation, int boneId, int ammoUpgrade, int soundSourceId, uLink.NetworkMessageInfo info)
    {
        if (networkManager != null)
        {
            // Same find-or-spawn rule as OnSpawnBullet: no local view with this ID means a fresh
            // effect is spawned under it, otherwise the existing view is reactivated. boneId
            // reaches only the spawn path, since ActivateEffect takes no bone.
            uLink.NetworkView effectView = uLink.NetworkView.Find(viewId);
            if (effectView == null)
            {
                var instantiator = networkManager.Instantiator;
                if (instantiator != null)
                {
                    instantiator.SpawnEffect(fxId, castorId, viewId, position, rotation, boneId, ammoUpgrade, soundSourceId, info);
                }
            }
            else
            {
                var instantiator = networkManager.Instantiator;
                if (instantiator != null)
                {
                    instantiator.ActivateEffect(fxId, castorId, effectView, position, rotation, ammoUpgrade, soundSourceId);
                }
            }
        }
    }

    /// <summary>
    /// Отправка запроса на удаление эффекта
    /// </summary>
    /// <param name="view">Сетевой вид</param>
    public void SendDestroyEffect(uLink.NetworkView view)
    {
        if (view)
        {
            var viewId = view.viewID;
            if (!viewId.isUnassigned)
            {
                SendRpc("OnDestroyEffect", uLink.RPCMode.Others, viewId);
            }
        }
    }

    /// <summary>
    /// Метод удаления эффекта в ответ на запрос
    /// </summary>
    /// <param name="viewId">Сетевой вид</param>
    /// <param name="info">Информация пакета</param>
    [RPC, UsedImplicitly]
    private void OnDestroyEffect(uLink.NetworkViewID viewId, uLink.NetworkMessageInfo info)
    {
        if (networkManager != null)
        {
            // Any view found under the ID is handed to the instantiator to deactivate; an unknown
            // ID is ignored.
            uLink.NetworkView attackerView = uLink.NetworkView.Find(viewId);
            if (attackerView != null)
            {
                var instantiator = networkManager.Instantiator;
                if (instantiator != null)
                {
                    instantiator.DeactivateEffect(attackerView);
                }
            }
        }
    }

    /// <summary>
    /// Создание эффекта площадного воздействия на землю
    /// </summary>
    /// <param name="fxId">id эффекта</param>
    /// <param name="position">позиция эффекта</param>
    /// <param name="upgrade">id магии</param>
    /// <param name="viewId">Владелец эффекта</param>
    /// <remarks>Добавляемые клиентом эффекты в дальнейшем могут уничтожаться 
    /// командами с сервера по scriptsCode, Если хотим чтобы эффекты игнорировали scriptsCode, то ставим serverId = -1</remarks>
    [RPC, UsedImplicitly]
    void PlayFx(int    fxId,
                int    serverId,
                Vector3 position,
                int upgrade,
                uLink.NetworkViewID viewId)
    {
        // An unknown fxId, or a missing manager or config, ends the handler without creating
        // anything.
        LogCommand("PlayFx", fxId, serverId, position, upgrade, viewId);
        if (fxManager != null)
        {
            if (fxManager.Config != null)
            {
                FxDesc fx = fxManager.Config.Get(fxId);
                if (fx != null)
                {
                    Transform transform = null;
                    // The owner transform is resolved only for an assigned viewId whose view
                    // exists here; in every other case it stays null.
                    if (!viewId.isUnassigned)
                    {
                        uLink.NetworkView view = uLink.NetworkView.Find(viewId);
                        if (view != null)
                        {
                            transform = view.transform;
                        }
                    }

                    // Local placement makes one instance per bone name in fx.bones, with BoneId
                    // set to the bone's index; an empty bones list creates nothing. Each instance
                    // sits on the bone when it is found under the owner, or else at the received
                    // position.
                    if (fx.Placement == PlacementType.Local)
                    {
                        for (int i = 0; i < fx.bones.Count; i++)
                        {
                            // Находим положение bond - а
                            Vector3 pos = Vector3.zero;
                            Transform bone = Utils3D.FindTransformByName(transform, fx.bones[i]);
                            if (bone)
                            {
                                pos = bone.position;
                            }
                            else
                            {
                                pos = position;
                            }

                            // Owner is the found bone, so it is null whenever the fallback
                            // position was used; ClientId -1 marks the instance as created from a
                            // server command.
                            fxManager.Create(new FxDescInstance
                                                            {
                                                                Owner = bone,
                                                                Name = fx.Name,
                                                                Time = fx.Time,
                                                                Position = pos,
                                                                CastorID = viewId,
                                                                ServerId = serverId,
                                                                FxId = fx.Id,
                                                                BoneId = i,
                                                                UpgradeId = upgrade,
                                                                ClientId = -1,
                                });
                        }
                    }
                    else
                    {
                        // Any other placement makes a single instance at the received position,
                        // with no owner and no bone index.
                        fxManager.Create(new FxDescInstance
                        {
                            Name = fx.Name,
                            Time = fx.Time,
                            Position = position,
                            CastorID = viewId,
                            ServerId = serverId,
                            FxId = fx.Id,
                            UpgradeId = upgrade,
                            ClientId = -1,
                        });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Создание эффекта для сущности
    /// </summary>
    /// <param name="fxId">id эффекта</param>
    /// <param name="entityId">id сущности</param>
    /// <param name="upgrade">id магии</param>
    /// <param name="entityType">тип сущности</param>
    /// <remarks>Добавляемые клиентом эффекты в дальнейшем могут уничтожаться 
    /// командами с сервера по scriptsCode, Если хотим чтобы эффекты игнорировали scriptsCode, то ставим serverId = -1</remarks>
    [RPC, UsedImplicitly]
    private void PlayEntityFx([UsedImplicitly] int fxId, 
                              [UsedImplicitly] int serverId,
                              [UsedImplicitly] int entityId,
                              [UsedImplicitly] int upgrade,
                              [UsedImplicitly] EntityType entityType)
    {
        LogCommand("PlayEntityFx", fxId, serverId, entityId, upgrade, entityType);
        if (fxManager != null)
        {
            if (fxManager.Config != null)
            {
                FxDesc fx = fxManager.Config.Get(fxId);
                if (fx != null)
                {
                    // If the entity has no NetworkView, the effects carry an unassigned caster ID.
                    uLink.NetworkViewID viewId = uLink.NetworkViewID.unassigned;
                    Transform transform = null;

                    // The entity is looked up by type and id; when it is missing, the miss is
                    // logged and no effect is created.
                    Entity entity = entityManager.GetEntity(entityType, entityId);
                    if (entity != null)
                    {
                        transform = entity.transform;
                        uLink.NetworkView view = entity.View;
                        if (view != null)
                        {
                            viewId = view.viewID;
                        }

                        // Unlike PlayFx, this always makes one instance per bone name whatever the
                        // Placement, falls back to the entity's position instead of a received
                        // one, and sets no Owner on the instance.
                        for (int i = 0; i < fx.bones.Count; i++)
                        {
                            // Находим положение bond - а
                            Vector3 pos = Vector3.zero;
                            Transform bone = Utils3D.FindTransformByName(transform, fx.bones[i]);
                            if (bone)
                            {
                                pos = bone.position;
                            }
                            else
                            {
                                pos = entity.Position;
                            }

                            fxManager.Create(new FxDescInstance
                            {
                                Name = fx.Name,
                                Time = fx.Time,
                                Position = pos,
                                CastorID = viewId,
                                ServerId = serverId,
                                FxId = fx.Id,
                                BoneId = i,
                                UpgradeId = upgrade,
                                ClientId = -1,
                            });
                        }
                    }
                    else
                    {
                        if (logger != null)
                        {
                            // A missing entity is logged at info level with its type and id.
                            logger.Send("Entity not found. EntityType = " + entityType + " id = " + entityId, ErrorLevel.info);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Отправить запрос на удаление эффекта
    /// </summary>
    /// <param name="serverId"></param>
    [RPC, UsedImplicitly]
    void DestroyFx(int serverId)
    {
        LogCommand("DestroyFx", serverId);
        if (fxManager != null)
        {
            // Removes the effects that were created with this server id; as the remarks on PlayFx
            // say, effects with serverId -1 are not reached by these commands.
            fxManager.Destroy(serverId, true);
        }
    }

    /// <summary>
    /// Shows or hides the view's "center_fx" child and swaps between its first two AudioSources:
    /// the first plays while active and the second while inactive. Each newly started source takes
    /// its volume from the config's SoundValue when the config exists. With only one source, the
    /// inactive case just stops it; with none, only the child is toggled.
    /// </summary>
    [RPC, UsedImplicitly]
    void ActivateFx(uLink.NetworkViewID viewId, bool isActive, uLink.NetworkMessageInfo info)
    {
        uLink.NetworkView view = uLink.NetworkView.Find(viewId);
        if (view)
        {
            Transform fxTransform = Utils3D.FindTransformByName(view.transform, "center_fx");
            if (fxTransform)
            {
                fxTransform.gameObject.SetActive(isActive);
            }

            if (!isActive)
            {
                // Turning off stops the first source before the second starts, so the two sounds
                // never play together; the active case below reverses that order.
                var audioArr = view.GetComponents<AudioSource>();
                if (audioArr.Length > 0)
                {
                    AudioSource source = audioArr[0];
                    source.Stop();
                }

                if (audioArr.Length > 1)
                {
                    AudioSource source = audioArr[1];
                    if (config != null)
                    {
                        source.volume = config.Settings.SoundValue;
                    }
                    source.Play();
                }
            }
            else
            {
                var audioArr = view.GetComponents<AudioSource>();
                if (audioArr.Length > 1)
                {
                    AudioSource source = audioArr[1];
                    source.Stop();
                }

                if (audioArr.Length > 0)
                {
                    AudioSource source = audioArr[0];
                    if (config != null)
                    {
                        source.volume = config.Settings.SoundValue;
                    }
                    source.Play();
                }
            }
        }
    }

    /// <summary>
    /// Активировал/деактивировал индикаторы урона
    /// </summary>
    /// <param name="viewId"></param>
    /// <param name="isActive"></param>
    public void SendActivateFx(uLink.NetworkViewID viewId, bool isActive)
    {
        // Sent with RPCMode.Others, not buffered, so a player who connects later does not receive
        // the last state.
        SendRpc("ActivateFx", uLink.RPCMode.Others, viewId, isActive);
    }

    /// <summary>
    /// Отправка запроса на спавн птицы
    /// </summary>
    /// <param name="birdId">Id птицы</param>
    /// <param name="attackerId">Id атакующего</param>
    /// <param name="position">Позиция спавна</param>
    /// <param name="birdRank">Ранг птицы</param>
    public void SendSpawnBird(int birdId, uLink.NetworkViewID attackerId, Vector3 position, int birdRank)
    {
        // Sent to the server only and logged through SendRpcAndLog.
        SendRpcAndLog("SpawnBird", uLink.RPCMode.Server, birdId, attackerId, position, birdRank);
    }

    /// <summary>
    /// Удаление птицы
    /// </summary>
    /// <param name="instanceId"></param>
    /// <param name="info"></param>
    [RPC, UsedImplicitly]
    void DestroyBird(int instanceId, uLink.NetworkMessageInfo info)
    {
        LogCommand("DestroyBird", instanceId);
        if (entityManager != null)
        {
            // Removes the bird entity by its instance id; a missing entity manager means nothing
            // happens.
            entityManager.RemoveEntity(EntityType.Bird, instanceId);
        }
    }

    /// <summary>
    /// Отправить запрос на активацию птицы
    /// </summary>
    /// <param name="birdId"></param>
    /// <param name="birdViewId"></param>
    /// <param name="attackerId"></param>
    /// <param name="position"></param>
    public void SendActivateBird(int birdId, uLink.NetworkViewID birdViewId, uLink.NetworkViewID attackerId, Vector3 position)
    {
        // Buffered, so clients that connect later still replay the activation; SendDeactivateBird
        // and SendAttachBird are buffered the same way.
        SendRpc("OnActivateBird", uLink.RPCMode.OthersBuffered, birdId, birdViewId, attackerId, position);
    }

    /// <summary>
    /// Выбранная птица активирована
    /// </summary>
    /// <param name="birdId"></param>
    /// <param name="birdViewId"></param>
    /// <param name="attackerId"></param>
    /// <param name="position"></param>
    /// <param name="info"></param>
    [RPC, UsedImplicitly]
    private void OnActivateBird(int birdId, uLink.NetworkViewID birdViewId, uLink.NetworkViewID attackerId, Vector3 position, uLink.NetworkMessageInfo info)
    {
        if (entityManager != null)
        {
            if (entityManager.Config != null)
            {
                // A found bird view is always activated at the end, even when it has no
                // BirdDataReceiver; the position update needs the receiver, and the reparenting
                // also needs the attacker view and a bird descriptor.
                uLink.NetworkView birdView = uLink.NetworkView.Find(birdViewId);
                if (birdView != null)
                {
                    var receiver = birdView.GetComponent<BirdDataReceiver>();
                    if (receiver != null)
                    {
                        uLink.NetworkView attackerView = uLink.NetworkView.Find(attackerId);
                        if (attackerView != null)
                        {
                            PersonsConfig.BirdDesc desc = entityManager.Config.GetBirdDesc(birdId);
                            if (desc != null)
                            {
                                // The bird is placed under the attacker's child named in the
                                // descriptor's parent field, at local origin and turned 90 degrees
                                // about X; if the lookup returns null, setting parent to null
                                // moves the bird to the scene root.
                                Transform parent = Utils3D.FindTransformByName(attackerView.transform, desc.parent);
                                birdView.transform.parent = parent;

                                birdView.transform.localPosition = Vector3.zero;
                                birdView.transform.localRotation = Quaternion.Euler(90, 0, 0);
                            }
                        }
                        // The received position is applied whenever the receiver exists, whether
                        // or not the reparenting above happened.
                        receiver.UpdatePosition(position);
                    }
                    birdView.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Отправить запрос на деактивацию птицу
    /// </summary>
    /// <param name="birdId"></param>
    public void SendDeactivateBird(uLink.NetworkViewID birdId)
    {
        // Buffered like the activation, so a client that connects later replays both messages in
        // the order they were sent and ends with the bird hidden.
        SendRpc("OnDeactivateBird", uLink.RPCMode.OthersBuffered, birdId);
    }

    /// <summary>
    /// Выбранная птица деактивирована
    /// </summary>
    /// <param name="birdId"></param>
    /// <param name="info"></param>
    [RPC, UsedImplicitly]
    private void OnDeactivateBird(uLink.NetworkViewID birdId, uLink.NetworkMessageInfo info)
    {
        // Only hides the bird's GameObject; the entity is not removed, so a later OnActivateBird
        // can show it again.
        uLink.NetworkView view = uLink.NetworkView.Find(birdId);
        if (view != null)
        {
            view.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Привязка объекта к другому объекту
    /// </summary>
    /// <param name="birdId"></param>
    /// <param name="attackerId"></param>
    /// <param name="parentName"></param>
    public void SendAttachBird(uLink.NetworkViewID birdId, uLink.NetworkViewID attackerId, string parentName)
    {
        SendRpc("OnAttachBird", uLink.RPCMode.OthersBuffered, birdId, attackerId, parentName);
    }

    /// <summary>
    /// Привязка объекта к другому объекту
    /// </summary>
    /// <param name="birdId"></param>
    /// <param name="attackerId"></param>
    /// <param name="parentName"></param>
    /// <param name="info"></param>
    [RPC, UsedImplicitly]
    void OnAttachBird(uLink.NetworkViewID birdId, uLink.NetworkViewID attackerId, string parentName,
        uLink.NetworkMessageInfo info)
    {
        // Reparenting needs both views and a BirdDataReceiver on the bird; the bird is then set at
        // local origin with identity rotation, unlike the 90 degree X turn in OnActivateBird.
        uLink.NetworkView view = uLink.NetworkView.Find(birdId);
        if (view != null)
        {
            uLink.NetworkView attackerView = uLink.NetworkView.Find(attackerId);
            if (attackerView != null)
            {
                var receiver = view.GetComponent<BirdDataReceiver>();
                if (receiver != null)
                {
                    Transform parent = Utils3D.FindTransformByName(attackerView.transform, parentName);
                    view.transform.parent = parent;

                    view.transform.localPosition = Vector3.zero;
                    view.transform.localRotation = Quaternion.identity;
                }
            }
        }
    }

    /// <summary>
    /// Разрешение начать атаку птицы. Если ошибка.
    /// </summary>
    /// <param name="birdId"></param>
    /// <param name="targetId"></param>
    [RPC, UsedImplicitly]
    void OnBeginAttackBird(int birdId, uLink.NetworkViewID targetId)
    {
        // The bird's owner is found through its RpgData.AttackerId; only a Shotgun owner whose
        // bird has a ShotBirdBehaviour starts an attack on the target's transform, and every other
        // person type is ignored.
        LogCommand("OnBeginAttackBird", birdId, targetId);

        if (entityManager != null)
        {
            Entity entity = entityManager.GetEntity(EntityType.Bird, birdId);
            if (entity != null)
            {
                uLink.NetworkView targetView = uLink.NetworkView.Find(targetId);
                if (targetView != null)
                {
                    Entity ownerEntity = entityManager.GetEntity(EntityType.Person,
                                                                 entity.RpgData.AttackerId);
                    if (ownerEntity != null)
                    {
                        switch (ownerEntity.RpgData.PersonType)
                        {
                            case PersonType.Shotgun:
                                var shotBirdBehaviour = entity.FindBehaviour(BehaviourType.ShotBird) as ShotBirdBehaviour;
                                if (shotBirdBehaviour != null)
                                {
                                    shotBirdBehaviour.BeginAttack(targetView.transform);
                                }
                                break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Отправить запрос на конец атаки птицы. 
    /// </summary>
    /// <param name="birdId"></param>
    /// <param name="targetId"></param>
    /// <param name="attackerId"></param>
    public void SendBirdAttackEnd(int birdId, uLink.NetworkViewID targetId, uLink.NetworkViewID attackerId)
    {
        // Sent to the server only and logged.
        SendRpcAndLog("OnEndAttackBird", uLink.RPCMode.Server, birdId, targetId, attackerId);
    }

    /// <summary>
    /// Отправка RPC сообщения на сервер
    /// </summary>
    /// <param name="name">Название RPC сообщения</param>
    /// <param name="mode">Режим отправки</param>
    /// <param name="param">Параметры сообщения</param>
    void SendRpc(string name, uLink.RPCMode mode, params object[] param)
    {
        // While not connected, the message is dropped silently with no queueing; the view is
        // looked up once and cached in the shared field.
        if (uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            if (view == null)
            {
                view = GetComponent<uLink.NetworkView>();
            }

            if (view != null)
            {
                view.RPC(name, mode, param);
            }
        }
    }

    /// <summary>
    /// Отправка RPC сообщения на сервер
    /// </summary>
    /// <param name="name">Название RPC сообщения</param>
    /// <param name="mode">Режим отправки</param>
    /// <param name="param">Параметры сообщения</param>
    void SendRpcAndLog(string name, uLink.RPCMode mode, params object[] param)
    {
        if (uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            if (view == null)
            {
                view = GetComponent<uLink.NetworkView>();
            }

            if (view != null)
            {
                // The outgoing line is logged before the send; LogSendMessage leaves out
                // InstancePing and Pong.
                LogSendMessage(name, param);
                view.RPC(name, mode, param);
            }
        }
    }

    /// <summary>
    /// Отправка запрос на создание голографической копии игрока
    /// </summary>
    public void SendApplyHologramRequest()
    {
        // Sent to the server only; ApplyHologramResponse is the matching incoming RPC.
        SendRpc("ApplyHologramRequest", uLink.RPCMode.Server);
    }

    /// <summary>
    /// Запрос на создание голографической копии одобрен
    /// </summary>
    /// <param name="playerId"></param>
    [RPC, UsedImplicitly]
    void ApplyHologramResponse(int playerId)
    {
        LogCommand("ApplyHologramResponse", playerId);

        if (entityManager != null)
        {
            Entity parentEntity = entityManager.Hero;
            if (parentEntity != null)
            {
                // The copy appears 2 units away from the hero on X and Z, with Y taken from the
                // ground height: a hero at (10, 0, 5) gives (12, ground height, 7).
                Vector3 position = parentEntity.Position + new Vector3(2, 0, 2);
                position = new Vector3(position.x, Utils3D.GetHeight(position), position.z);

                // The copy keeps the hero's person type and name, and AttackerId points back to
                // the hero; OnCreateHologram uses that link to find the owner.
                var rpgData = new EntityRpgData
                {
                    Id = playerId,
                    Type = EntityType.Person,
                    Position = position,
                    PersonType = parentEntity.RpgData.PersonType,
                    Name = parentEntity.RpgData.Name,
                    AttackerId = parentEntity.RpgData.Id,
                };

                EntityLoader loader = entityManager.CreateEntity(rpgData, entityManager.Config);
                loader.OnViewChanged += OnCreateHologram;
            }
        }
    }

    /// <summary>
    /// Обработка после создания голографической копии игрока
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="networkManager"></param>
    private void OnCreateHologram(object sender, INetworkManager networkManager)
    {
        var loader = sender as EntityLoader;
        if (loader == null)
        {
            return;
        }

        // Once the loader is ready the handler unsubscribes even if the entity is missing; the
        // hologram behaviour is pushed only when both the entity and its owner are found.
        if (loader.IsReady())
        {
            Entity entity = loader.Entity;
            if (entity != null)
            {
                Entity owner = entityManager.GetEntity(EntityType.Person,
                                                       entity.RpgData.AttackerId);
                if (owner != null)
                {
                    entity.PushBehaviour(new BoosterHologramBehaviour(owner, logger));
                }
            }

            loader.OnViewChanged -= OnCreateHologram;
        }
    }

    /// <summary>
    /// Подрыв бомбы
    /// </summary>
    /// <param name="info"></param>
    [RPC, UsedImplicitly]
    void ShakeCamera(uLink.NetworkMessageInfo info)
    {
        LogCommand("ShakeCamera");

        // A CameraShake component is added on first use, and every call writes the same fixed
        // parameters before enabling it.
        GameObject objCamera = Utils3D.FindCamera();
        if (objCamera != null)
        {
            CameraShake shake = objCamera.GetComponent<CameraShake>();
            if (shake == null)
            {
                shake = objCamera.AddComponent<CameraShake>();
            }

            if (shake != null)
            {
                shake.shakeAmplitude = 0.5f;
                shake.decreasePersentage = 0.5f;
                shake.shakeSpeed = 50;
                shake.numberOfShakes = 3;
                shake.shakeRadius = 16;
                shake.shakeCamera = true;
                shake.shakeDelay = 0.0f;
                shake.enabled = true;
            }
        }
    }

    /// <summary>
    /// Появление бонуса на карте
    /// </summary>
    /// <param name="instanceId"></param>
    /// <param name="boosterId"></param>
    /// <param name="position"></param>
    /// <param name="info"></param>
    [RPC, UsedImplicitly]
    private void SpawnBooster(int instanceId, int boosterId, Vector3 position, uLink.NetworkMessageInfo info)
    {
        LogCommand("SpawnBooster", instanceId, boosterId, position);
        if (entityManager != null)
        {
            if (entityManager.Config != null)
            {
                // An unknown booster id, or a missing entity manager or config, means no booster
                // is created.
                PersonsConfig.BoosterDesc boosterDesc = entityManager.Config.GetBoosterDesc(boosterId);
                if (boosterDesc != null)
                {
                    // Only the height changes: Y is replaced with the ground height from
                    // Utils3D.GetHeight, and X and Z are kept as received.
                    position = new Vector3(position.x, Utils3D.GetHeight(position, 1), position.z);
                    var rpgData = new EntityRpgData
                    {
                        Id = instanceId,
                        Type = EntityType.Booster,
                        Position = position,
                        Name = boosterDesc.name,
                        BoosterId = boosterId,
                    };

                    EntityLoader loader = entityManager.CreateEntity(rpgData, entityManager.Config);
                    if (loader != null)
                    {
                        //После того как GameObject игрока был создан, нужно выполнить некоторые операции
                        loader.OnViewChanged += OnBoosterCreated;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Обработка после создания бонуса
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="networkManager"></param>
    private void OnBoosterCreated(object sender, INetworkManager networkManager)
    {
        var loader = sender as EntityLoader;
        if (loader == null)
        {
            return;
        }

        Entity entity = loader.Entity;
        if (entity != null)
        {
            if (loader.IsReady())
            {
                // Once the loader is ready it is unsubscribed before the BoosterBehaviour is
                // pushed, so the behaviour is added only once.
                loader.OnViewChanged -= OnBoosterCreated;

                entity.PushBehaviour(new BoosterBehaviour(entityManager, config));
            }
        }
    }

    /// <summary>
    /// Удаление бонуса с карты
    /// </summary>
    /// <param name="instanceId">id инстанса</param>
    /// <param name="taken">Бонус взяли</param>
    /// <param name="info">-</param>
    [RPC, UsedImplicitly]
    private void DestroyBooster(int instanceId, bool taken, uLink.NetworkMessageInfo info)
    {
        LogCommand("DestroyBooster", instanceId, taken);
        if (entityManager != null)
        {
            // A booster that was not taken is removed at once without animation; a taken booster
            // starts its BoosterBehaviour destroy sequence, and one that no longer exists is
            // removed by id.
            if (!taken)
            {
                // Нужно удалить без анимации
                entityManager.RemoveEntity(EntityType.Booster, instanceId);
            }
            else
            {
                // Сущность взяли - нужно воспроизвести анимацию
                Entity entity = entityManager.GetEntity(EntityType.Booster, instanceId);
                if (entity != null)
                {
                    var behaviour = entity.FindBehaviour(BehaviourType.Booster) as BoosterBehaviour;
                    if (behaviour != null)
                    {
                        behaviour.BeginDestroy();
                    }
                }
                else
                {
                    // Пусть сущности уже нет
                    entityManager.RemoveEntity(EntityType.Booster, instanceId);
                }
            }
        }
    }

    /// <summary>
    /// Отправка имени игрока
    /// </summary>
    /// <param name="viewId"></param>
    /// <param name="name"></param>
    /// <param name="teamId"></param>
    [RPC, UsedImplicitly]
    private void PersonName(uLink.NetworkViewID viewId, string name, int teamId, int loginId)
    {
        LogCommand("PersonName", viewId, name, teamId);
        // loginId is not logged but is applied below for other players.
        var view = uLink.NetworkView.Find(viewId);
        // The name is applied only when the view and its PersonDataReceiver already exist.
        if (view == null)
        {
            return;
        }
        var receiver = view.GetComponent<PersonDataReceiver>();
        if (receiver == null)
        {
            return;
        }
        receiver.NickName = name;
        // The nickname is set for every person; the team id and login id are set only when the
        // view does not belong to the local hero. A missing entity manager or hero view counts as
        // another player.
        Entity hero = entityManager != null ? entityManager.Hero : null;
        // Если это не я 
        if (hero == null || hero.View == null || hero.View.viewID != viewId)
        {
            receiver.TeamID   = teamId;
            receiver.LoginId = loginId;
        }
    }

    /// <summary>
    /// Бонус, который начисляется для тестирования. 
    /// Этот бонус распространяется на конкретного игрока. Цифры, на которые изменяется статистика приходят из конфига. 
    /// Бонус не сохраняется на аккаунте. Если вышел из игры или перезашел - бонус пропадает.
    /// </summary>
    public class TestBonusInfo
    {
        /// <summary>
        /// Скорострельность
        /// </summary>
        public int rateOfFire;
        /// <summary>
        /// урон пули
        /// </summary>
        public float damage;
        /// <summary>
        /// время перезарядки
        /// </summary>
        public float reloadTime;
        /// <summary>
        /// вероятность критического удара (+5%)
        /// </summary>
        public float criticalChance;
        /// <summary>
        /// множитель дополнительного урона при криьическом ударе
        /// </summary>
        public float criticalHitMult;

        /// <summary>
        /// Writes one int and four floats in field order; DeSerialize reads them back in that same
        /// order, so any change to one method has to be made in the other.
        /// </summary>
        public static void Serialize(uLink.BitStream stream, object value, params object[] codecOptions)
        {
            var info = (TestBonusInfo)value;
            
            stream.Write(info.rateOfFire);
            stream.Write(info.damage);
            stream.Write(info.reloadTime);
            stream.Write(info.criticalChance);
            stream.Write(info.criticalHitMult);
        }

        public static object DeSerialize(uLink.BitStream stream, params object[] codecOptions)
        {
            // Object initializer assignments run in the order written, which keeps the reads
            // matched to the order used by Serialize.
            return new TestBonusInfo
                {
                   rateOfFire = stream.Read<int>(),
                   damage = stream.Read<float>(),
                   reloadTime = stream.Read<float>(),
                   criticalChance = stream.Read<float>(),
                   criticalHitMult = stream.Read<float>()
            };
        }
    }

    /// <summary>
    /// Получение сообщения о тестовом бонусе
    /// </summary>
    /// <param name="data">параметры бонуса</param>
    [RPC, UsedImplicitly]
    private void TestBonus(TestBonusInfo data)
    {
        if (logger != null)
        {
            // The bonus values are only written to the log; nothing is applied to the game here.
            logger.Send("Test Bonus (for Boris) : Rate of fire = " + data.rateOfFire + ", Damage = " + data.damage + ", Reload time = " + data.reloadTime + ", Critical chance = " + data.criticalChance + ", critical chance multiplier = " + data.criticalHitMult);
        }
    }

    /// <summary>
    /// Пинг
    /// </summary>
    /// <param name="id">игрока</param>
    /// <param name="pingId">id пинга</param>
    /// <param name="time">время сервера</param>
    public void InstancePing(int id, int pingId, float time)
    {
        // Sent to the server through SendRpc, so it is never logged.
        SendRpc("InstancePing", uLink.RPCMode.Server, id, pingId, time);
    }

    /// <summary>
    /// Сохранение настроек игры
    /// </summary>
    /// <param name="settings">настройки</param>
    public void SettingsSave(string settings)
    {
        SendRpc("SettingsSave", uLink.RPCMode.Server, settings);
    }

    /// <summary>
    /// Картингофен уничтожен
    /// </summary>
    /// <param name="id"></param>
    /// <param name="info"></param>
    [RPC, UsedImplicitly]
    private void DestroyTurret(int id, uLink.NetworkMessageInfo info)
    {
        LogCommand("DestroyTurret", id);

        if (entityManager != null)
        {
            Entity entity = entityManager.GetEntity(EntityType.Turret, id);
            if (entity != null)
            {
                // The turret is destroyed only through its TurretBehaviour's BeginDestroy; a
                // missing entity or behaviour is ignored.
                var behaviour = entity.FindBehaviour(BehaviourType.Turret) as TurretBehaviour;
                if (behaviour != null)
                {
                    behaviour.BeginDestroy();
                }
            }
        }
    }

    /// <summary>
    /// Logs an outgoing RPC as "[&lt;-] name: a, b, c" using a pooled StringBuilder that is
    /// returned to the pool after use: SpawnBird with 3, an id, a position and 2 gives "[&lt;-]
    /// SpawnBird: 3, id, position, 2".
    /// </summary>
    private void LogSendMessage(string name, params object[] param)
    {
        // Ping traffic is excluded so it does not flood the log.
        if (name == "InstancePing" || name == "Pong")
        {
            return;
        }
        if (logger != null)
        {
            if (param.Length > 0)
            {
                var sb = ObjectPoolSB.GetObject();
                for (int i = 0; i < param.Length; i++)
                {
                    // The comma separator follows every value except the last, so a single value
                    // is logged without a trailing comma.
                    if (i < param.Length - 1)
                    {
                        sb.AppendFormat("{0}, ", param[i].ToString());
                    }
                    else
                    {
                        sb.Append(param[i].ToString());
                    }
                }
                logger.Send("[<-] " + name + ": " + sb, ErrorLevel.info);
                ObjectPoolSB.Back(sb);
            }
            else
            {
                logger.Send("[<-] " + name, ErrorLevel.info);
            }
        }
    }

    /// <summary>
    /// Builds the same line as LogSendMessage, with the "[-&gt;]" prefix for incoming RPCs; only
    /// the name Pong is excluded.
    /// </summary>
    private void LogCommand(string name, params object[] param)
    {
        if (name == "Pong")
        {
            return;
        }
        if (logger != null)
        {
            if (param.Length > 0)
            {
                var sb = ObjectPoolSB.GetObject();
                for (int i = 0; i < param.Length; i++)
                {
                    if (i < param.Length - 1)
                    {
                        sb.AppendFormat("{0}, ", param[i].ToString());
                    }
                    else
                    {
                        sb.Append(param[i].ToString());
                    }
                }
                logger.Send("[->] " + name + ": " + sb, ErrorLevel.info);
                ObjectPoolSB.Back(sb);
            }
            else
            {
                logger.Send("[->] " + name, ErrorLevel.info);
            }
        }
    }

    /// <summary>
    /// Попадание в ПРО бомбу
    /// </summary>
    /// <param name="birdId">Id птицы</param>
    /// <param name="targetId">Сетевой вид цели</param>
    /// <param name="position">Позиция удара</param>
    public void SendHitPlasmaBird(int birdId, uLink.NetworkViewID targetId, Vector3 position)
    {
        // Sent to the server only and logged.
        SendRpcAndLog("HitPlasmaBird", uLink.RPCMode.Server, birdId, targetId, position);
    }

    /// <summary>
    /// Переключиться на картингофен
    /// </summary>
    /// <param name="id">id картингофена</param>
    public void SendSpawnTurret(int id, uLink.NetworkViewID attackerId)
    {
        // Sent to the server only and logged, with the turret id and the attacker's view ID.
        SendRpcAndLog("OnSpawnTurret", uLink.RPCMode.Server, id, attackerId);
    }

    public void OnRespawnShopItemsRequest(int tutorialAmmo)
    {
        // Sent to the server only; RespawnShopItemAnswer is the matching incoming RPC.
        SendRpcAndLog("RespawnShopItemRequest", uLink.RPCMode.Server, tutorialAmmo);
    }

    [UsedImplicitly, RPC]
    private void RespawnShopItemAnswer(ShopItems items)
    {
        if (networkManager != null)
        {
            // Only the item list from ShopItems reaches the form.
            networkManager.Form.OnRespawnShopItemAnswer(items.Items);
        }
    }

    /// <summary>
    /// Запрос на покупку магии
    /// </summary>
    /// <param name="id">id магии</param>
    /// <param name="isTutorial">Это покупка в обуч. игре</param>
    /// <param name="autoTake">надеть сразу</param>
    /// <param name="isLocation">Решили купить сразу после локации</param>
    public void OnBuyItemRequest(int id, bool isGold, bool autoTake, bool isTutorial, bool isLocation)
    {
        // The attempt is reported to metrica with the item id even when SendRpcAndLog drops the
        // message because the client is not connected.
        SendRpcAndLog("BuyItemRequest", uLink.RPCMode.Server, id, isGold, autoTake, isTutorial, isLocation);
        if (metrica != null)
        {
            metrica.ReportEvent("Try Buy Item Id = " + id);
        }
    }

    /// <summary>
    /// Ответ от сервера на запрос покупки магии или босса
    /// </summary>
    /// <param name="errorCode">результат покупки</param>
    /// <param name="itemId">id купленной магии или босса</param>
    [RPC, UsedImplicitly]
    private void BuyItemAnswer(int errorCode, int itemId)
    {
        LogCommand("BuyItemAnswer", errorCode, itemId);
        // The error code and item id are passed to the form unchanged.
        networkManager.Form.OnLocationBuyItemAnswer(errorCode, itemId);
    }

    public void OnImmediateRessurect()
    {
        // Sent to the server only, with no arguments and no logging.
        SendRpc("OnImmediateRessurect", uLink.RPCMode.Server);
    }

    [UsedImplicitly, RPC]
    private void OnMoneyChange(int gold, int diamonds)
    {
        // Raised with the new gold and diamond values only when there are subscribers.
        if (MoneyChange != null)
        {
            MoneyChange(gold, diamonds);
        }
    }

    /// <summary>
    /// Cheat code. Для тестирования - чит код на выпонение ранговых.
    /// </summary>
    public void SendCheatFinishGame()
    {
        // Sent to the server only and logged.
        SendRpcAndLog("CheatFinishGame", uLink.RPCMode.Server);
    }

    [UsedImplicitly, RPC]
    private void PlaySound(string name)
    {
        LogCommand("PlaySound", name);
        if (OnPlaySound != null)
        {
            // The sound name is passed to subscribers unchanged.
            OnPlaySound(name);
        }
    }

    [UsedImplicitly, RPC]
    private void SetMapObjectState(string name, string condition, float time)
    {
        LogCommand("SetMapObjectState", name, condition, time);
        if (OnAnimateMapObj != null)
        {
            // The object's name, condition and time are passed to OnAnimateMapObj subscribers.
            OnAnimateMapObj(name, condition, time);
        }
    }

    [UsedImplicitly, RPC]
    public void OnPartnerEventCompleted(int eventId, bool isNewEvent)
    {
        // Public as well as an RPC; only the name is logged, not the event id.
        LogCommand("OnPartnerEventCompleted");
        if (PartnerEventCompleted != null)
        {
            PartnerEventCompleted(eventId, isNewEvent);
        }
    }

    [UsedImplicitly, RPC]
    public void OnDailyInfoReceived(int questId, int secondsToFinish, int itemsTotal, int itemsToComplete, int awardId, int awardCount)
    {
        LogCommand("OnDailyInfoReceived");
        if (DailyQuestInfoReceived != null)
        {
            // All six quest values are passed to subscribers in the order received.
            DailyQuestInfoReceived(questId, secondsToFinish, itemsTotal, itemsToComplete, awardId, awardCount);
        }
    }

    [UsedImplicitly]
    [RPC]
    private void Pong(int pingId, float time)
    {
        // Not logged, which keeps frequent ping replies out of the log.
        if (OnPong != null)
        {
            OnPong(pingId, time);
        }
    }

    [UsedImplicitly]
    [RPC]
    private void LongJump(Vector3 destination, uLink.NetworkMessageInfo info)
    {
        LogCommand("LongJump", destination);
        if (OnLongJump != null)
        {
            // Passes the jump destination to subscribers.
            OnLongJump(destination);
        }
    }

    public void CheaterBusted()
    {
        // Sent to the server only, with no arguments and no logging.
        SendRpc("CheaterBusted", uLink.RPCMode.Server);
    }

    public void OnChatMessageRequest(int viewId, string message)
    {
        // Sent to the server only; ChatMessageAnswer handles incoming chat lines.
        SendRpc("ChatMessageRequest", uLink.RPCMode.Server, viewId, message);
    }

    [UsedImplicitly, RPC]
    private void ChatMessageAnswer(int viewId, string message)
    {
        LogCommand("ChatMessageAnswer", viewId, message);

        if (networkManager != null)
        {
            // The sender's view id and the text go to the form.
            networkManager.Form.OnChatMessageRecieved(viewId, message);
        }
    }

    [UsedImplicitly, RPC]
    private void FriendGroupInviteRecieve(int loginId, int groupId, string json, GameType gameType)
    {
        LogCommand("FriendGroupInviteRecieve");
        if (OnFriendGroupInviteRecieve != null)
        {
            // The last argument, isLocation, is always true for invites received through this
            // listener.
            OnFriendGroupInviteRecieve(loginId, groupId, json, gameType, true);
        }
    }

    [UsedImplicitly, RPC]
    private void LocationFriendStatusChange(int loginId, LocationFriendStatus status)
    {
        LogCommand("LocationFriendStatusChange");
        if (OnLocationFriendStatusChange != null)
        {
            OnLocationFriendStatusChange(loginId, status);
        }
    }

    public void SendLocationFriendInvite(int loginId)
    {
        // Sent to the server with the friend's login id; no logging.
        SendRpc("LocationFriendInvite", uLink.RPCMode.Server, loginId);
    }

    public void SendLocationFriendRecieve(int loginId)
    {
        SendRpc("LocationFriendRecieve", uLink.RPCMode.Server, loginId);
    }

    [UsedImplicitly, RPC]
    private void LocationFriendInviteReceive(int loginId, string personName, PersonType personType)
    {
        LogCommand("LocationFriendInviteReceive");
        // Passes the inviter's login id, name and person type to subscribers.
        if (OnLocationFriendInviteReceive != null)
        {
            OnLocationFriendInviteReceive(loginId, personName, personType);
        }
    }

    public void SendDailyQuestRequest()
    {
        // Sent to the server only; DailyQuestAnswer handles the reply with the timer and quest
        // list.
        SendRpc("DailyQuestRequest", uLink.RPCMode.Server);
    }

    [UsedImplicitly, RPC]
    private void DailyQuestAnswer(int timer, List<DailyQuest> dailyQuestList)
    {
        LogCommand("DailyQuestAnswer");
        if (OnDailyQuestAnswer != null)
        {
            OnDailyQuestAnswer(timer, dailyQuestList);
        }
    }

    [UsedImplicitly, RPC]
    private void DailyQuestNotificationReceived(int questId, int progress)
    {
        LogCommand("DailyQuestNotificationReceived");
        if (networkManager != null)
        {
            var form = networkManager.Form;
            if (form != null)
            {
                // Quest progress goes to the form only when the network manager and its Form
                // exist.
                form.OnDailyQuestNotificationReceived(questId, progress);
            }
        }
    }

    [UsedImplicitly, RPC]
    private void LocationShopItemReceive(ShopItems shopItems)
    {
        LogCommand("LocationShopItemReceive");
        if (networkManager != null)
        {
            // Only the item list is passed to the form.
            networkManager.Form.OnLocationShopItemReceived(shopItems.Items);
        }
    }

    public void OnShopItemsRequest(int id, string pointType, string pointCurrency)
    {
        // Sent to the server only; ShopItemsAnswer handles the reply.
        SendRpc("ShopItemsRequest", uLink.RPCMode.Server, id, pointType, pointCurrency);
    }

    [UsedImplicitly, RPC]
    private void ShopItemsAnswer(ShopItems items)
    {
        // The ShopItems object is logged through its ToString.
        LogCommand("ShopItemsAnswer", items);

        if (OnShopItemsAnswer != null)
        {
            // Subscribers receive the item list with its person id and filter id.
            OnShopItemsAnswer( items.Items, items.PersonId, items.FilterId );
        }
        else
        {
            // With no subscriber, the answer is logged with its item count, which is 0 when items
            // or its list is null.
            logger.Send("ShopFilterAnswer OnShopItemsAnswer = null items.count = " + (items == null || items.Items == null ? 0 : items.Items.Count));
        }
    }

    [UsedImplicitly, RPC]
    private void SurvivalGameTimer(int timer)
    {
        LogCommand("SurvivalGameTimer");

        if (OnSurvivalGameTimerAnswer != null)
        {
            OnSurvivalGameTimerAnswer(timer);
        }
        else
        {
            // With no subscriber, the received timer value is logged instead.
            logger.Send("OnSurvivalGameTimer OnSurvivalGameTimerAnswer = null  timer = " + timer);
        }
    }

    [UsedImplicitly, RPC]
    private void OnGuildInviteRecieve(int loginId, string personName, PersonType personType, bool isLocation, string guildName)
    {
        LogCommand("OnGuildInviteRecieve");
        if (OnOnGuildInviteRecieve != null)
        {
            // All five invite values are passed to subscribers unchanged.
            OnOnGuildInviteRecieve(loginId, personName, personType, isLocation, guildName);
        }
    }
    
    [UsedImplicitly, RPC]
    private void SendIndicator(int playerId, int indicatorId, bool isActive)
    {
        LogCommand("SendIndicator");
        if (OnSendIndicatorAnswer != null)
        {
            // Passes the player, indicator id and active flag to subscribers.
            OnSendIndicatorAnswer(playerId, indicatorId, isActive);
        }
    }
    
    [UsedImplicitly, RPC]
    private void KillNotification(bool isKill, int xp, int combo)
    {
        LogCommand("KillNotification", isKill, xp, combo);
        if (OnKillNotification != null)
        {
            // Logs and forwards whether this was a kill, the experience and the combo count.
            OnKillNotification(isKill, xp, combo);
        }
    }

    [UsedImplicitly, RPC]
    private void OnGuildInviteRequestRecieve(int loginId, string personName, PersonType personType, bool isLocation)
    {
        LogCommand("OnGuildInviteRequestRecieve");
        if (OnOnGuildInviteRequestRecieve != null)
        {
            OnOnGuildInviteRequestRecieve(loginId, personName, personType, isLocation);
        }
    }

    public void SendShowConfirmRequest(int id, string pointType, string pointCurrency)
    {
        // Sent to the server and logged; ShowConfirmResponse handles the reply.
        SendRpcAndLog("ShowConfirmRequest", uLink.RPCMode.Server, id, pointType, pointCurrency);
    }

    [UsedImplicitly, RPC]
    private void ShowConfirmResponse(ShopItems items)
    {
        LogCommand("ShowConfirmResponse");
        if (OnShowConfirmResponse != null)
        {
            // fromLocation is always true for responses received through this listener.
            OnShowConfirmResponse(items.Items, true);
        }
    }
    #endregion

    /// <summary>
    /// The event types above use these delegate signatures; each handler passes its RPC arguments
    /// straight through, apart from the fixed flags added for the guild and friend invites and
    /// ShowConfirmResponse.
    /// </summary>
    public delegate void AnimateMapObjHandler(string name, string condition, float time);

    public delegate void AuthRequestHandler(uLink.NetworkMessageInfo info);

    public delegate void DailyQuestAnswerHandler(int timer, List<DailyQuest> dailyQuestList);

    public delegate void DailyQuestInfoReceivedHandler(int questId, int secondsToFinish, int itemsTotal, int itemsToComplete, int awardId, int awardCount);

    public delegate void DisplayVideoOfferHandler();

    public delegate void FriendGroupInviteRecieveHandler(int loginId, int groupId, string json, GameType gameType, bool isLocation);

    public delegate void KillNotificationHandler(bool isKill, int xp, int combo);

    public delegate void LocationFriendInviteReceiveHandler(int loginId, string personName, PersonType personType);

    public delegate void LocationFriendStatusChangeHandler(int loginId, LocationFriendStatus status);

    public delegate void LongJumpHandler(Vector3 destination);

    public delegate void OnGuildInviteRecieveHandler(int loginId, string personName, PersonType personType, bool isLocation, string guildName);

    public delegate void OnGuildInviteRequestRecieveHandler(int loginId, string personName, PersonType personType, bool isLocation);

    public delegate void OnMoneyChangeHandler(int gold, int diamonds);

    public delegate void OnSendIndicatorAnswerHandler(int playerId, int indicatorId, bool isActive);

    public delegate void PartnerEventCompletedHandler(int eventId, bool isNewEvent);

    public delegate void PlaySoundHandler(string name);

    public delegate void PongHandler(int pingId, float time);

    public delegate void ShopItemsAnswerHandler(List<ShopItem> items, int personId, int filterId);

    public delegate void ShowConfirmResponseHandler(List<ShopItem> items, bool fromLocation);

    public delegate void SurvivalGameTimerHandler(int timer);
}
