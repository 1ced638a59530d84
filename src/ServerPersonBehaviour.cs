/*
 * Holds the server-side state and rules for one player character in a match instance: health,
 * damage, death and respawn, bonuses from elixirs, equipment, skill, weapon and head item, ammo
 * and magazines, and the RPCs that tell clients about each change. Init links the person to its
 * lobby login, computes max health from bonuses and pushes names, indicators, shop items, quests
 * and speeds to clients. Hits enter through OnAmmoHit or OnBirdHit, which compute raw damage and
 * crits. DamagePerson then applies defence, drain and reflection and hands off to
 * NormalDamagePerson or to the attacker's ReflectionDamage; on lethal damage these call Die and
 * record kill, assist and XP statistics. Update drives equipment regeneration, queued damage
 * effects and, ten seconds after death, Resurrect, which waits for OnResurrectConfirm before
 * restoring health. Static events let outside code observe achievements, statistics, kills and the
 * end of death animations for every person at once.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using Assets.Scripts.InstanceServer;
using soldalio.raldedor.PlayServer;
using UnityEngine;
using uLink;
using NetworkView = uLink.NetworkView;
using NetworkPlayer = uLink.NetworkPlayer;
using RPCMode = uLink.RPCMode;

internal class ServerPersonBehaviour : INetworkPersonBehaviour
{
	/// <summary>
	/// Sent to other clients with the death notification as the length of the death state.
	/// </summary>
	private const float DEATH_DURATION = 10f;

	public delegate void OnAchievementUpdateHandler(ServerPersonBehaviour spb, int achievementId);

	public delegate void OnDeathAnimEndHandler(ServerPersonBehaviour spb);

	public delegate void OnUpdateStatisticInfoHandler(LobbyLogin login, int targetLoginId, bool bKiller, int xp, bool bDead, XPSource source, GameType gameType, bool updatePersonGlobalstat);

	/// <summary>
	/// Raised twice per kill by Die: once with bKill true and the killer's first-session flag, and
	/// once with bKill false and the victim's flag.
	/// </summary>
	public delegate void OnKillActionInFirstSessionHandler(bool bKill, int killerLoginId, int killerType, int victimLoginId, int victimType, string levelName, int itemId, Vector3 victimPosition, Vector3 killerPosition, bool isFirstSession);

	/// <summary>
	/// Found on or added to the game object by CheckAndCreateAfterburnBehaviour; OnDie fetches it
	/// again from the game object.
	/// </summary>
	private ServerAfterburnBehaviour afterburn;

	public ItemWeapon weapon;

	/// <summary>
	/// Integer health where 10000 matches the fixed full value that regeneration checks against;
	/// clients only ever receive health / MaxHealth as a fraction, and zero or below means dead.
	/// </summary>
	private int health = 10000;

	/// <summary>
	/// Recomputed in Init from BasePlayerHealth and the MaxHP bonuses; overcharged healing can push
	/// health above it, which MaxHealth accounts for.
	/// </summary>
	private int maxHealth = 10000;

	public int bulletCount;

	public float LastSpawnBullet;

	/// <summary>
	/// Upgrade level from the lobby person, passed to the weapon's bonus lookup in GetBonus.
	/// </summary>
	private int weaponUpgrade;

	private int skillId;

	public Item head;

	private NetworkView view;

	private Animator animator;

	private PersonEffectCollection personEffectCollection;

	public float lastBirdAttack;

	public bool IgnoreCheatDeath;

	/// <summary>
	/// Wall-clock moment of the last death; Update calls Resurrect once ten seconds have passed
	/// since it.
	/// </summary>
	private DateTime dtDeathTime = DateTime.MinValue;

	private BattleSenceAchievInfo battleSenceAchievInfo;

	private ItemEquip currentEquip;

	private float m_EquipCount;

	/// <summary>
	/// Overwritten in Init from the lobby person; it selects the weapon, bird info, base ammo,
	/// tournament lives and whether turret cleanup applies.
	/// </summary>
	private PersonType personType = PersonType.Machinegunner;

	/// <summary>
	/// Time.time of the last hit taken; equipment regeneration waits BattleTimeout seconds after
	/// it.
	/// </summary>
	private float lastDamageTime;

	/// <summary>
	/// Regeneration ticks left. Each hit refills it to MaxHitPoints / BonusValue of the current
	/// equipment, and each heal takes one.
	/// </summary>
	private int healthTick;

	public int Elapsed = 100000;

	/// <summary>
	/// Regeneration heals at most once per second; this holds the time of the last heal.
	/// </summary>
	private float lastRegenTime;

	public static OnDeathAnimEndHandler OnDeathAnimEnd;

	/// <summary>
	/// Set when the resurrect is sent to clients and cleared by OnResurrectConfirm, so the
	/// per-frame call to Resurrect sends it only once while health is still zero or below.
	/// </summary>
	private bool bAlreadyNotifyAboutResurrect;

	/// <summary>
	/// Time.time after which a health potion may be drunk again; reset to zero on death.
	/// </summary>
	private float next_hp_elixir_time;

	private float next_energy_elixir_time;

	private ServerElixirBehaviour elixirs;

	private bool m_bChangeItems;

	/// <summary>
	/// Elixir and booster stat totals keyed by (int)Stats; removal leaves entries at zero instead
	/// of deleting them.
	/// </summary>
	private Dictionary<int, int> bonuses = new Dictionary<int, int>();

	/// <summary>
	/// Login ids that damaged this person since its last death, used for assist credit; the killer
	/// is taken out before assists are recorded.
	/// </summary>
	private List<int> attacker_loginIds = new List<int>();

	/// <summary>
	/// Set when the behaviour starts, so survivalTime counts from spawn on the location, not from
	/// the last respawn.
	/// </summary>
	private float StartLocationTime;

	/// <summary>
	/// Rounds fired that have not yet been reported to achievements; for most person types only
	/// whole magazines are reported and the remainder carries over.
	/// </summary>
	private int totalBulletsSend;

	/// <summary>
	/// True from a lethal hit until DeathAnimEnd raises OnDeathAnimEnd, so that event is raised at
	/// most once per death.
	/// </summary>
	private bool WaitEndOfDeathAnim;

	public IndicatorsCollection indicators;

	public int PlayerId = -1;

	/// <summary>
	/// -1 means no turret; RemoveTurret destroys a turret with a non-negative id for Plasmagun
	/// persons on death.
	/// </summary>
	private int TurretId = -1;

	/// <summary>
	/// Holds damage-over-time records from hits; Update recalculates it every frame and OnDie adds
	/// the death effect.
	/// </summary>
	private PersonDamageCollection personDamageCollection = new PersonDamageCollection();

	/// <summary>
	/// Magazine size cached by OnAmmoCountChange; -1 until first computed.
	/// </summary>
	private int maxCap = -1;

	public static Action<int, LoginBlockReason, int> OnBlockLogin;

	/// <summary>
	/// -1 means no team: CanAttack then lets anyone hit this person, and an attacker with TeamId -1
	/// can hit anyone.
	/// </summary>
	public int TeamId = -1;

	public string PersonName = string.Empty;

	public float lastKillTime;

	public int LoginId = -1;

	/// <summary>
	/// Kill streak: raised when a kill lands within RemoteXmlConfig.KomboKillTimeSec of the
	/// previous one, restarted at 1 otherwise, and zeroed when this person dies.
	/// </summary>
	public int series;

	public static event OnAchievementUpdateHandler OnAchievementUpdate;

	public static event OnUpdateStatisticInfoHandler OnUpdateStatisticInfo;

	public static event OnKillActionInFirstSessionHandler OnKillActionInFirstSession;

	/// <summary>
	/// Raises the statistics event with no target, zero XP and no kill or death, asking only for
	/// the login's global stat update.
	/// </summary>
	public void RatingRequest(LobbyLogin login, GameType gameType)
	{
		if (ServerPersonBehaviour.OnUpdateStatisticInfo != null)
		{
			ServerPersonBehaviour.OnUpdateStatisticInfo(login, -1, bKiller: false, 0, bDead: false, XPSource.KillPerson, gameType, updatePersonGlobalstat: true);
		}
	}

	/// <summary>
	/// Never less than current health, so an overcharged person reports a ratio of 1 rather than
	/// above 1; for example, health 12000 with maxHealth 10000 gives 12000.
	/// </summary>
	public int MaxHealth => Mathf.Max(maxHealth, health);

	public int Health => health;

	public ItemWeapon Weapon => weapon;

	public int WeaponUpgrade => weaponUpgrade;

	public int SkillId => skillId;

	/// <summary>
	/// Whole seconds since Start in Survival games; zero in other modes or without a game manager.
	/// </summary>
	public int survivalTime
	{
		get
		{
			if (instanceGameManager != null && instanceGameManager.GameType == GameType.Survival)
			{
				return (int)(Time.time - StartLocationTime);
			}
			return 0;
		}
	}

	/// <summary>
	/// Earned gold plus real-time bonus from this login's statistics entry in Survival; zero when
	/// there is no entry or in other modes.
	/// </summary>
	public int survivalGold
	{
		get
		{
			if (instanceGameManager != null && instanceGameManager.GameType == GameType.Survival && GameStatistics.Instance.Statistics.TryGetValue(LoginId, out var value))
			{
				return value.goldReward + value.realtimeGoldBonus;
			}
			return 0;
		}
	}

	/// <summary>
	/// With the info gone, Update no longer checks battle achievements, and damage and death stop
	/// reporting to it.
	/// </summary>
	public void ResetBattleStateAchievementInfo()
	{
		battleSenceAchievInfo = null;
	}

	private void Start()
	{
		view = GetComponent<NetworkView>();
		animator = GetComponent<Animator>();
		StartLocationTime = Time.time;
	}

	public NetworkView View => view;

	public Skill selfSkill => database.dataCollections.GetSkillById(skillId);

	/// <summary>
	/// Adds one stat's value from elixirs, the weapon at its upgrade level, the given item (ammo or
	/// bird), the current skill and the head item. Any missing part adds nothing, and without a
	/// database the result is 0. For example, elixir 5 + weapon 10 + skill 3 gives 18.
	/// </summary>
	public int GetBonus(Stats stat, Item item)
	{
		if (database != null)
		{
			int num = 0;
			num += GetElixirBonus(stat);
			if (weapon != null)
			{
				num += weapon.GetBonusValue(stat, WeaponUpgrade);
			}
			if (item != null)
			{
				num += item.GetBonusValue(stat);
			}
			Skill skillById = database.dataCollections.GetSkillById(skillId);
			if (skillById != null)
			{
				num += skillById.GetBonusValue(stat);
			}
			if (head != null)
			{
				num += head.GetBonusValue(stat);
			}
			return num;
		}
		return 0;
	}

	public int GetBonus(Stats stat)
	{
		return GetBonus(stat, null);
	}

	/// <summary>
	/// Returns only the elixir and booster part of a stat; zero if nothing was ever added for it.
	/// </summary>
	public int GetElixirBonus(Stats stat)
	{
		if (bonuses.ContainsKey((int)stat))
		{
			return bonuses[(int)stat];
		}
		return 0;
	}

	private void addOneBonus(int key, int value)
	{
		if (bonuses.ContainsKey(key))
		{
			bonuses[key] += value;
		}
		else
		{
			bonuses[key] = value;
		}
	}

	/// <summary>
	/// Keys never added are ignored, so removing a bonus that was never added changes nothing.
	/// </summary>
	private void removeOneBonus(int key, int value)
	{
		if (bonuses.ContainsKey(key))
		{
			bonuses[key] -= value;
		}
	}

	/// <summary>
	/// Each entry is added first and then OnBonusChange pushes any client-visible effect, so the
	/// client sees the updated total.
	/// </summary>
	public void AddBonuses(Dictionary<int, int> bonusList)
	{
		if (bonusList == null)
		{
			return;
		}
		foreach (KeyValuePair<int, int> bonuse in bonusList)
		{
			addOneBonus(bonuse.Key, bonuse.Value);
			OnBonusChange(bAdd: true, (Stats)bonuse.Key);
		}
	}

	public void RemoveBonuses(Dictionary<int, int> bonusList)
	{
		if (bonusList == null)
		{
			return;
		}
		foreach (KeyValuePair<int, int> bonuse in bonusList)
		{
			removeOneBonus(bonuse.Key, bonuse.Value);
			OnBonusChange(bAdd: false, (Stats)bonuse.Key);
		}
	}

	/// <summary>
	/// These four forward to the effect collection, which is created only in Init; before Init they
	/// do nothing.
	/// </summary>
	public void RemoveBooster(int boosterId)
	{
		if (personEffectCollection != null)
		{
			personEffectCollection.RemoveBooster(boosterId, this);
		}
	}

	public void AddBooster(int boosterId)
	{
		if (personEffectCollection != null)
		{
			personEffectCollection.AddBooster(boosterId, this);
		}
	}

	public void AddEffect(PersonEffects effect)
	{
		if (personEffectCollection != null)
		{
			personEffectCollection.AddEffect(effect, this);
		}
	}

	public void RemoveEffect(PersonEffects effect)
	{
		if (personEffectCollection != null)
		{
			personEffectCollection.RemoveEffect(effect, this);
		}
	}

	/// <summary>
	/// The ElectroStun start is sent only when an add brings the total to exactly 1, and the stop
	/// only when a removal brings it to 0, so stacked sources do not resend. Run speed and reload
	/// time are resent in full.
	/// </summary>
	private void OnBonusChange(bool bAdd, Stats stat)
	{
		switch (stat)
		{
		case Stats.ElectroStun:
			if (View != null)
			{
				int elixirBonus = GetElixirBonus(stat);
				if (elixirBonus == 0 && !bAdd)
				{
					view.RPC("StopElectroStun", View.owner);
				}
				else if (elixirBonus == 1 && bAdd)
				{
					view.RPC("StartElectroStun", View.owner, true);
				}
			}
			break;
		case Stats.RunSpeed:
			SendRunSpeed();
			break;
		case Stats.ReloadTime:
			SendReloadSpeed();
			break;
		}
	}

	/// <summary>
	/// Charges left on the selected equipment. When it drops to zero or below it is clamped to 0,
	/// the equipment's indicator is removed and currentEquip is cleared; every set marks
	/// bChangeItems.
	/// </summary>
	public float EquipCount
	{
		get
		{
			return m_EquipCount;
		}
		set
		{
			m_EquipCount = value;
			if (m_EquipCount <= 0f)
			{
				m_EquipCount = 0f;
				if (currentEquip != null)
				{
					IndicatorType indicator = currentEquip.GetIndicator();
					indicators.ColorCircleRemoveStack(indicator);
				}
				currentEquip = null;
			}
			bChangeItems = true;
		}
	}

	/// <summary>
	/// Heals a living person with Regeneration equipment once per second, but only after
	/// BattleTimeout seconds without a hit, while health is below 10000 and ticks remain. Each heal
	/// adds BonusValue * 100 and costs the smaller of CapForRemove and missing health / 100; for
	/// example, health 9000 with CapForRemove 3 costs min(3, 10) = 3.
	/// </summary>
	private void CheckRegenerateInEquip()
	{
		if (!bDead && currentEquip != null && currentEquip.BonusType == Stats.Regeneration)
		{
			float num = Time.time;
			if (!(num < lastDamageTime + currentEquip.BattleTimeout) && !(num < lastRegenTime + 1f) && health < 10000 && healthTick > 0)
			{
				healthTick--;
				lastRegenTime = num;
				// Measured before healing, so the charge cost reflects what was missing.
				int missingHealth = 10000 - health;
				HealPerson(currentEquip.BonusValue * 100, canOvercharge: false);
				EquipCount -= Math.Min(currentEquip.CapForRemove, missingHealth / 100);
			}
		}
	}

	/// <summary>
	/// Equipment of the OnDie kind spends CapForRemove charges on each death.
	/// </summary>
	private void RemoveEquipOnDie()
	{
		if (currentEquip != null && currentEquip.Event == ItemEquip.EventType.OnDie)
		{
			EquipCount -= currentEquip.CapForRemove;
		}
	}

	/// <summary>
	/// Reports the equipment value when it grants stat. OnAction equipment also spends CapForRemove
	/// charges on every positive check, so calling this is itself a use.
	/// </summary>
	public bool HaveEquipBonus(Stats stat, out int value)
	{
		value = 0;
		if (currentEquip == null)
		{
			return false;
		}
		if (currentEquip.BonusType == stat)
		{
			value = currentEquip.BonusValue;
			if (currentEquip.Event == ItemEquip.EventType.OnAction)
			{
				EquipCount -= currentEquip.CapForRemove;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Exchanges names with this person's client. Every other person's name is sent to this client,
	/// and when the loop reaches this person its own name goes to itself and to every other client
	/// through that client's listener. Persons without a login are skipped.
	/// </summary>
	public void SendPersonName()
	{
		if (instanceGameManager != null)
		{
			List<ServerPersonBehaviour> allPersons = instanceGameManager.GetAllPersons();
			for (int i = 0; i < allPersons.Count; i++)
			{
				ServerPersonBehaviour serverPersonBehaviour = allPersons[i];
				LobbyLogin login = instanceGameManager.getLogin(serverPersonBehaviour.view.owner);
				if (login == null)
				{
					continue;
				}
				if (view.owner.id != serverPersonBehaviour.View.owner.id)
				{
					if ((bool)listener)
					{
						listener.RPC("PersonName", view.owner, serverPersonBehaviour.View.viewID, login.FullPersonName, serverPersonBehaviour.TeamId, serverPersonBehaviour.LoginId);
					}
				}
				else
				{
					LobbyLogin login2 = instanceGameManager.getLogin(view.owner);
					if (login2 == null)
					{
						continue;
					}
					listener.RPC("PersonName", view.owner, view.viewID, login2.FullPersonName, TeamId, login2.loginId);
					for (int j = 0; j < allPersons.Count; j++)
					{
						ServerPersonBehaviour serverPersonBehaviour2 = allPersons[j];
						NetworkView networkView = serverPersonBehaviour2.listener;
						if ((bool)networkView)
						{
							if (serverPersonBehaviour2.View.owner.id != view.owner.id)
							{
								networkView.RPC("PersonName", serverPersonBehaviour2.View.owner, view.viewID, login2.FullPersonName, TeamId, login2.loginId);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// base.Init runs first because the services passed to it are used throughout the rest. Weapon,
	/// skill and head are loaded before health is computed from bonuses. Registering with the game
	/// manager comes before SendPersonName and InitIndicators, which walk its person list.
	/// </summary>
	public override void Init(ILogger logger, ServerDatabaseManager database, NetworkView listener, InstanceGameManager instanceGameManager)
	{
		base.Init(logger, database, listener, instanceGameManager);
		view = GetComponent<NetworkView>();
		personEffectCollection = new PersonEffectCollection(database.dataCollections, listener);
		indicators = new IndicatorsCollection(this);
		if (database != null)
		{
			int num = 0;
			int num2 = 0;
			if ((bool)view)
			{
				LobbyLogin lobbyLoginByNetworkPlayer = GetLobbyLoginByNetworkPlayer(view.owner);
				if (lobbyLoginByNetworkPlayer != null)
				{
					// Marks the login as loaded on this instance and starts its quests for this
					// game type.
					lobbyLoginByNetworkPlayer.loadedOnInstance = true;
					LoginId = lobbyLoginByNetworkPlayer.loginId;
					lobbyLoginByNetworkPlayer.quests.Init(this, instanceGameManager.GameType);
					TeamId = -1;
					if (instanceGameManager != null)
					{
						TeamId = instanceGameManager.getTeamId(lobbyLoginByNetworkPlayer.loginId);
						PlayerId = instanceGameManager.getPlayerIdByNetworkPlayer(view.owner);
					}
					PersonName = lobbyLoginByNetworkPlayer.FullPersonName;
					currentEquip = database.dataCollections.GetEquipById(lobbyLoginByNetworkPlayer.selectedEquipId);
					// Setting EquipCount clears currentEquip when no charges remain.
					EquipCount = lobbyLoginByNetworkPlayer.EquipCount(lobbyLoginByNetworkPlayer.selectedEquipId);
				}
				LobbyPerson lobbyPerson = ((lobbyLoginByNetworkPlayer != null) ? lobbyLoginByNetworkPlayer.persons[lobbyLoginByNetworkPlayer.personType] : null);
				if (lobbyPerson != null)
				{
					battleSenceAchievInfo = AchievementManager.GetBattleSenceAchievInfo(lobbyPerson);
					weaponUpgrade = lobbyPerson.WeaponUpgrade;
					skillId = lobbyPerson.SkillId;
					head = database.dataCollections.GetItemById(lobbyPerson.HeadId);
					personType = lobbyPerson.Type;
					weapon = GetWeapon(database.dataCollections, lobbyPerson);
					num = GetBonus(Stats.MaxHP);
					num2 = GetBonus(Stats.MaxHPPercent);
					// Sets the magazine to its full size, including the MagazineCapacity bonus.
					lobbyPerson.realAmmoInMagazine = weapon.MagazineCapacity + GetBonus(Stats.MagazineCapacity);
				}
			}
			// Max health applies the percent bonus to base health, then adds the flat bonus: base
			// 10000, MaxHPPercent 20 and MaxHP 500 give 10000 * 120 / 100 + 500 = 12500. Without a
			// login or person both bonuses stay 0.
			maxHealth = database.BasePlayerHealth * (100 + num2) / 100 + num;
			health = maxHealth;
		}
		if (instanceGameManager != null)
		{
			instanceGameManager.AddPerson(this);
		}
		SendPersonName();
		InitIndicators();
		GameTypeManager.intance.OnServerPersonBehaviourInit(this);
		SendLocationData();
		SendLocationShopItem();
		SendFriendInviteStatuses();
		SendQuests();
		SendRunSpeed();
		SendReloadSpeed();
		GameStatistics.Instance.SendCanRemove(LoginId, false);
	}

	private void SendRunSpeed()
	{
		int bonus = GetBonus(Stats.RunSpeed);
		view.RPC("ChangeActionSpeed", view.owner, ActionType.Run, bonus);
	}

	/// <summary>
	/// ReloadTime is negated before sending, so a bonus of -20 reaches the client as a speed of 20.
	/// </summary>
	private void SendReloadSpeed()
	{
		int bonus = GetBonus(Stats.ReloadTime);
		int speed = -bonus;
		view.RPC("ChangeActionSpeed", view.owner, ActionType.Reload, speed);
	}

	/// <summary>
	/// Time left on the quests is one day minus the seconds since the quest set was created, plus
	/// one; a set created an hour ago gives 86400 - 3600 + 1 = 82801.
	/// </summary>
	private void SendQuests()
	{
		if (!listener)
		{
			return;
		}
		LobbyLogin lobbyLogin = GetLobbyLogin();
		if (lobbyLogin != null)
		{
			DateTime now = DateTime.Now;
			int expire_time = 86400 - (int)(now - lobbyLogin.quests.CreateTime).TotalSeconds;
			listener.RPC("DailyQuestAnswer", view.owner, expire_time + 1, lobbyLogin.quests.GetDailyQuestList(lobbyLogin, database.dataCollections));
		}
	}

	/// <summary>
	/// Refreshes the view, raises the instance init event and has the booster manager notify this
	/// person's view about spawned boosters.
	/// </summary>
	private void SendLocationData()
	{
		if (!listener)
		{
			return;
		}
		view = GetComponent<NetworkView>();
		InstanceEvents.OnServerPersonBehaviourInit(this);
		instanceGameManager.serverBoosterManager.NotifySpawnBoosters(view);
	}

	/// <summary>
	/// Builds the shop list for this login and the current person type and sends it only to this
	/// person's client; does nothing without data collections or a login.
	/// </summary>
	internal void SendLocationShopItem()
	{
		if (database == null || database.dataCollections == null)
		{
			return;
		}
		LobbyLogin lobbyLogin = instanceGameManager.getLogin(View.owner);
		if (lobbyLogin != null)
		{
			LobbyPerson lobbyPerson = lobbyLogin.persons[PersonType];
			List<ShopItem> locationShopItems = database.dataCollections.getLocationShopItems(lobbyLogin, PersonType);
			ShopItems data = new ShopItems(locationShopItems);
			NetworkView networkView = GetComponent<NetworkView>();
			if ((bool)listener && (bool)networkView)
			{
				listener.RPC("LocationShopItemReceive", networkView.owner, data);
			}
		}
	}

	private void SendFriendInviteStatuses()
	{
		instanceGameManager.LocationFriends.UpdateStatuses(this, listener);
	}

	public bool bDead => health <= 0;

	public void SetTurretId(int id)
	{
		TurretId = id;
	}

	/// <summary>
	/// Without an explosion the animation follows the damage type: plasma or electro, poison, fire,
	/// or ordinary. With an explosion it compares the facing with the direction to the explosion
	/// center: a negative dot gives FrontAndDie, otherwise BackAndDie, so a center straight ahead
	/// (dot 1) gives BackAndDie.
	/// </summary>
	private DeathBehaviour.AnimType GetDeathAnim(Vector3 ammoDir, DamageType damageType, bool explosion, Vector3 center)
	{
		DeathBehaviour.AnimType result = DeathBehaviour.AnimType.DeathInFlame;
		Vector3 vector = base.transform.forward;
		vector.Normalize();
		ammoDir.Normalize();
		if (!explosion)
		{
			switch (damageType)
			{
			case DamageType.Plasma:
			case DamageType.Electro:
				result = DeathBehaviour.AnimType.ElectroDeath;
				break;
			case DamageType.Poison:
				result = DeathBehaviour.AnimType.PoisonDeath;
				break;
			case DamageType.Fire:
				result = DeathBehaviour.AnimType.DeathInFlame;
				break;
			default:
				result = DeathBehaviour.AnimType.OrdinaryDeath;
				break;
			}
		}
		else
		{
			float num = 0f;
			num = ((!explosion) ? Vector3.Dot(-ammoDir, vector) : Vector3.Dot((center - base.transform.position).normalized, vector));
			if (num < 0f)
			{
				result = DeathBehaviour.AnimType.FrontAndDie;
			}
			else
			{
				result = DeathBehaviour.AnimType.BackAndDie;
			}
		}
		return result;
	}

	/// <summary>
	/// Called once health drops to zero. It spends OnDie equipment charges and reports the death to
	/// battle achievements. If the killer has a login, it then runs kill achievements,
	/// first-session kill events and game-type and instance kill handling. Last, it broadcasts the
	/// death animation and killer name to other clients with the tournament lives left, removes the
	/// turret and resets potion cooldowns. It returns early without the victim's view or login.
	/// </summary>
	private void Die(Vector3 ammoDir, DamageType damageType, bool explosion, Vector3 center, bool bSimple, NetworkView attacker, bool useBird, Item damageItem)
	{
		LobbyLogin lobbyLogin = instanceGameManager.getLogin(attacker.owner);
		RemoveEquipOnDie();
		if (battleSenceAchievInfo != null)
		{
			battleSenceAchievInfo.OnDie();
		}
		NetworkView component = GetComponent<NetworkView>();
		if (component == null)
		{
			return;
		}
		LobbyLogin lobbyLogin2 = instanceGameManager.getLogin(component.owner);
		if (lobbyLogin2 == null)
		{
			return;
		}
		if (lobbyLogin != null)
		{
			AchievementManager.OnKillTarget(lobbyLogin, attacker, lobbyLogin2, component, useBird);
			// Listener exceptions are swallowed so they cannot stop the rest of the death
			// handling.
			if (ServerPersonBehaviour.OnKillActionInFirstSession != null && lobbyLogin != null)
			{
				try
				{
					ServerPersonBehaviour component2 = attacker.GetComponent<ServerPersonBehaviour>();
					if (component2 != null)
					{
						ServerPersonBehaviour.OnKillActionInFirstSession(bKill: true, lobbyLogin.loginId, (int)lobbyLogin.personType, lobbyLogin2.loginId, (int)lobbyLogin2.personType, ServerStartGameManager.levelName, (damageItem != null) ? damageItem.ItemId : (-1), base.transform.position, component2.transform.position, lobbyLogin.isFirstSession);
						ServerPersonBehaviour.OnKillActionInFirstSession(bKill: false, lobbyLogin.loginId, (int)lobbyLogin.personType, lobbyLogin2.loginId, (int)lobbyLogin2.personType, ServerStartGameManager.levelName, (damageItem != null) ? damageItem.ItemId : (-1), base.transform.position, component2.transform.position, lobbyLogin2.isFirstSession);
					}
				}
				catch
				{
				}
			}
			GameTypeManager.intance.OnKillTarget(lobbyLogin, lobbyLogin2, useBird, instanceGameManager.GameType);
			// Exceptions from instance event handlers are logged and not passed on.
			try
			{
				InstanceEvents.OnKillTarget(lobbyLogin, lobbyLogin2, useBird, instanceGameManager.GameType);
			}
			catch (Exception ex)
			{
				if (logger != null)
				{
					logger.Send(ex.ToString(), ErrorLevel.exception);
				}
			}
		}
		DeathBehaviour.AnimType anim = DeathBehaviour.AnimType.DeathInFlame;
		anim = (bSimple ? DeathBehaviour.AnimType.OrdinaryDeath : GetDeathAnim(ammoDir, damageType, explosion, center));
		// These describe the killer, not the victim; they stay empty and Any when the killer has
		// no login.
		string personName = string.Empty;
		PersonType personType = PersonType.Any;
		if (lobbyLogin != null)
		{
			personName = lobbyLogin.FullPersonName;
			personType = lobbyLogin.personType;
		}
		if (attacker != null)
		{
			attacker.RPC("OnKillEnemy", attacker.owner);
		}
		int damageItemId = -1;
		if (damageItem != null)
		{
			damageItemId = damageItem.ItemId;
		}
		// Lives are decremented before the broadcast below, so the count clients receive already
		// reflects this death.
		if (instanceGameManager.GameType == GameType.Tournament)
		{
			DecrementTournamentLives(lobbyLogin2);
		}
		if (component != null)
		{
			LobbyLogin.LoginTournamentInfo loginTournamentInfo = lobbyLogin2.loginTournamentInfo;
			component.RPC("NotifyPersonAboutDeath", RPCMode.Others, anim, DEATH_DURATION, personName, (int)personType, damageItemId, loginTournamentInfo.GetLifes(this.personType));
			RemoveTurret();
		}
		// Both potion cooldowns restart at zero, so potions are usable right after respawn.
		next_energy_elixir_time = 0f;
		next_hp_elixir_time = 0f;
	}

	/// <summary>
	/// Uses this person's type, so it must be called on the victim; a login without tournament info
	/// is logged and skipped.
	/// </summary>
	public void DecrementTournamentLives(LobbyLogin victim)
	{
		if (victim.loginTournamentInfo == null)
		{
			if (logger != null)
			{
				logger.Send("DecrementTournamentLives loginTournamentInfo==null", ErrorLevel.error);
			}
			return;
		}
		LobbyLogin.LoginTournamentInfo loginTournamentInfo = victim.loginTournamentInfo;
		loginTournamentInfo.SetLifes(personType, loginTournamentInfo.GetLifes(personType) - 1);
		bChangeItems = true;
	}

	/// <summary>
	/// Only Plasmagun persons have turrets here; the id is reset so the destroy RPC is sent only
	/// once.
	/// </summary>
	public void RemoveTurret()
	{
		NetworkView networkView = GetComponent<NetworkView>();
		if ((bool)networkView && (bool)listener && PersonType == PersonType.Plasmagun && TurretId != -1)
		{
			listener.RPC("DestroyTurret", networkView.owner, TurretId);
			SetTurretId(-1);
		}
	}

	/// <summary>
	/// A dead person, or one in the FallFrontUp or FallBackUp state on the base layer, cannot be
	/// knocked down.
	/// </summary>
	private bool CanKnockDown()
	{
		if (bDead)
		{
			return false;
		}
		if ((bool)animator)
		{
			AnimatorStateInfo currentAnimatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
			if (currentAnimatorStateInfo.IsName("Base Layer.FallFrontUp") || currentAnimatorStateInfo.IsName("Base Layer.FallBackUp"))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// A knockdown is possible only for an explosion with a known attacker and canDrop true while
	/// CanKnockDown holds; its chance is the attacker's KickdownChance bonus with the ammo or bird.
	/// Random.Range(0, 100) returns 0 to 99, so a chance of 25 succeeds on 25 of 100 values and 0
	/// never succeeds. Otherwise projectile damage plays one of three hit animations.
	/// ExplosionNearby is always sent.
	/// </summary>
	private void React(Vector3 ammoDir, ItemAmmo ammo, ItemBird bird, bool explosion, Vector3 center, ServerPersonBehaviour attacker_spb, DamageType damageType, bool canDrop)
	{
		Vector3 vector = base.transform.forward;
		vector.Normalize();
		ammoDir.Normalize();
		int num = 0;
		if (attacker_spb != null && explosion && CanKnockDown() && canDrop)
		{
			Item attackerItem3;
			if (ammo != null)
			{
				Item attackerItem2 = ammo;
				attackerItem3 = attackerItem2;
			}
			else
			{
				Item attackerItem2 = bird;
				attackerItem3 = attackerItem2;
			}
			Item attackerItem = attackerItem3;
			num = attacker_spb.GetBonus(Stats.KickdownChance, attackerItem);
		}
		bool flag = UnityEngine.Random.Range(0, 100) < num;
		float f = Vector3.Dot(vector, ammoDir);
		HitBehaviour.AnimType anim = HitBehaviour.AnimType.Hit0;
		if (flag)
		{
			Quaternion rotation = base.transform.rotation;
			if (explosion)
			{
				Vector3 vector2 = center - base.transform.position;
				vector2.Normalize();
				f = Vector3.Dot(vector2, vector);
				// For explosions the fall rotation faces toward or away from the center, keeping
				// only the yaw.
				Quaternion quaternion = ((!(f > 0f)) ? Quaternion.LookRotation(-vector2) : Quaternion.LookRotation(vector2));
				rotation = Quaternion.Euler(0f, quaternion.eulerAngles.y, 0f);
			}
			else
			{
				f = Vector3.Dot(-ammoDir, vector);
			}
			KnockDownBehaviour.AnimType anim2 = KnockDownBehaviour.AnimType.BackAndUp;
			// A negative dot gives FrontAndUp; zero or positive gives BackAndUp.
			anim2 = ((!(f < 0f)) ? KnockDownBehaviour.AnimType.BackAndUp : KnockDownBehaviour.AnimType.FrontAndUp);
			view.RPC("NotifyPersonAboutFall", view.owner, anim2, rotation);
		}
		else if (damageType == DamageType.Projectile)
		{
			// The integer Range excludes the upper bound, so only 2, 3 and 4 occur, one for each
			// hit animation.
			int num2 = UnityEngine.Random.Range(2, 5);
			switch (num2)
			{
			case 2:
				anim = HitBehaviour.AnimType.Hit0;
				break;
			case 3:
				anim = HitBehaviour.AnimType.Hit1;
				break;
			case 4:
				anim = HitBehaviour.AnimType.Hit2;
				break;
			}
			view.RPC("NotifyPersonAboutHit", view.owner, anim);
		}
		view.RPC("ExplosionNearby", view.owner);
	}

	private void RemoveAllAfterBurnEffects()
	{
		if (afterburn != null)
		{
			afterburn.RemoveAllEffects();
		}
	}

	/// <summary>
	/// Reuses an existing component before adding one; Init runs only on a newly added component.
	/// </summary>
	private void CheckAndCreateAfterburnBehaviour()
	{
		if (afterburn == null)
		{
			afterburn = GetComponent<ServerAfterburnBehaviour>();
		}
		if (afterburn == null)
		{
			afterburn = base.gameObject.AddComponent<ServerAfterburnBehaviour>();
			if (afterburn != null)
			{
				afterburn.Init(listener, logger, (database != null) ? database.dataCollections : null);
			}
		}
	}

	public void CreateAfterBurn(NetworkView attacker, AfterBurnEffect afterburnEffect, float dmgKoeff, Item item)
	{
		CheckAndCreateAfterburnBehaviour();
		if (afterburn != null && afterburnEffect != null)
		{
			afterburn.AddAfterBurnInfo(attacker, afterburnEffect, dmgKoeff, item, false);
		}
	}

	internal ServerAfterburnBehaviour.OneAfterburnInfo GetAfterburnEffect(AfterBurnSourceType sourceType, int sourceId)
	{
		if (afterburn == null)
		{
			return null;
		}
		return afterburn.GetAfterBurnBySource(sourceType, sourceId);
	}

	/// <summary>
	/// Copies target's afterburn that matches sourceType and sourceId onto this person; nothing
	/// happens if target has none.
	/// </summary>
	internal void CopyAfterburn(ServerPersonBehaviour target, AfterBurnSourceType sourceType, int sourceId, bool copyTime)
	{
		CheckAndCreateAfterburnBehaviour();
		if (afterburn != null)
		{
			ServerAfterburnBehaviour.OneAfterburnInfo afterburnEffect = target.GetAfterburnEffect(sourceType, sourceId);
			if (afterburnEffect != null)
			{
				afterburn.AddAfterBurnInfo(afterburnEffect, copyTime);
			}
		}
	}

	internal void AddAfterburnFromBird(NetworkView attacker, ItemBird bird, int birdInstanceId)
	{
		if (bird != null && bird.afterBurnEffect != null)
		{
			CheckAndCreateAfterburnBehaviour();
			if (afterburn != null)
			{
				afterburn.AddAfterBurnInfoFromBird(attacker, bird, birdInstanceId);
			}
		}
	}

	/// <summary>
	/// Records the death in the damage collection and lets the afterburn component react, fetching
	/// it from the game object first.
	/// </summary>
	private void OnDie(NetworkView attacker, DamageType damageType)
	{
		personDamageCollection.AddDieEffect(this, attacker, damageType);
		afterburn = GetComponent<ServerAfterburnBehaviour>();
		if (afterburn != null)
		{
			afterburn.OnDie(attacker, damageType);
		}
	}

	/// <summary>
	/// Goes through HaveEquipBonus, so OnAction equipment granting AllXP spends a charge on each
	/// call.
	/// </summary>
	private int GetXPBonus()
	{
		int value = 0;
		HaveEquipBonus(Stats.AllXP, out value);
		return value;
	}

	/// <summary>
	/// XP for killing target: the target's current skill XP_Reward, plus the attacker's XPforKill
	/// elixir bonus and AllXP equipment bonus. A missing database, login, person or skill gives 0,
	/// and without the skill no attacker bonus is added.
	/// </summary>
	private int GetXPReward(NetworkView attacker, NetworkView target)
	{
		int num = 0;
		if (database != null)
		{
			ServerDataCollections dataCollections = database.dataCollections;
			if (dataCollections != null)
			{
				LobbyLogin loginByNetworkPlayer = GameStatistics.Instance.GetLogin(target.owner);
				if (loginByNetworkPlayer != null)
				{
					LobbyPerson person = loginByNetworkPlayer.Person;
					if (person != null)
					{
						Skill skillById = dataCollections.GetSkillById(person.SkillId);
						if (skillById != null)
						{
							num = skillById.XP_Reward;
							if ((bool)attacker)
							{
								ServerPersonBehaviour component = attacker.GetComponent<ServerPersonBehaviour>();
								if ((bool)component)
								{
									num += component.GetElixirBonus(Stats.XPforKill);
									num += component.GetXPBonus();
								}
							}
						}
					}
				}
			}
		}
		return num;
	}

	public ItemBird GetBirdInfo(int rank)
	{
		if (database != null && database.dataCollections != null)
		{
			return database.dataCollections.GetBirdInfo(personType, rank);
		}
		return null;
	}

	public LobbyLogin GetLobbyLogin()
	{
		NetworkView component = GetComponent<NetworkView>();
		if ((bool)component)
		{
			return GetLobbyLoginByNetworkPlayer(component.owner);
		}
		return null;
	}

	public LobbyLogin GetLobbyLoginByNetworkPlayer(NetworkPlayer player)
	{
		return instanceGameManager?.getLogin(player);
	}

	public LobbyPerson GetLobbyPersonByNetworkPlayer(NetworkPlayer player)
	{
		if (instanceGameManager != null)
		{
			LobbyLogin lobbyLogin = instanceGameManager.getLogin(player);
			return lobbyLogin?.persons[lobbyLogin.personType];
		}
		return null;
	}

	/// <summary>
	/// Total defence is general Defence plus the bonus for the damage type (Fire, Plasma, otherwise
	/// Projectile), each possibly adjusted by the equipment, applied as a percent. For example,
	/// 1000 damage with 30 defence becomes 1000 * 70 / 100 = 700, and a total of 100 brings it to
	/// zero. An active AdrenalinBooster then raises damage taken by
	/// BoosterInfos.AdrenalineReceiveDMGMultiplicator percent.
	/// </summary>
	private void updateDamageUsingDefence(ref int dmg, DamageType dmgType)
	{
		int num = 0;
		Stats stat = Stats.ProjectileDefence;
		switch (dmgType)
		{
		case DamageType.Fire:
			stat = Stats.FireDefence;
			break;
		case DamageType.Plasma:
			stat = Stats.PlasmaDefence;
			break;
		default:
			stat = Stats.ProjectileDefence;
			break;
		}
		num += GetBonus(Stats.Defence);
		num += GetBonus(stat);
		if (currentEquip != null)
		{
			currentEquip.UpdateDamage(this, Stats.Defence, dmg, ref num);
		}
		if (currentEquip != null)
		{
			currentEquip.UpdateDamage(this, stat, dmg, ref num);
		}
		dmg = dmg * (100 - num) / 100;
		if (GetElixirBonus(Stats.AdrenalinBooster) > 0)
		{
			dmg = dmg * (100 + BoosterInfos.AdrenalineReceiveDMGMultiplicator) / 100;
		}
	}

	/// <summary>
	/// Entry point for all direct damage once raw damage is known. A dead victim, a missing view or
	/// no attacker ends it. Defence is applied first, so drain and reflection use the reduced
	/// value. A living attacker with DrainBooster heals by that amount and may overcharge. If the
	/// victim has ReflectionBooster, the victim takes nothing: its unchanged health is broadcast
	/// and the attacker takes the damage in its own ReflectionDamage, or nothing happens if the
	/// attacker is already dead. Otherwise NormalDamagePerson applies it.
	/// </summary>
	public void DamagePerson(Vector3 ammoDir, AmmoType ammoType, DamageType damageType, bool explosion, Vector3 center, NetworkView attacker, int damage, ItemAmmo ammo, ItemBird bird, float dmgKoeff, PersonDataReceiver.TestHitInfo hitInfo, bool canDrop)
	{
		if (bDead)
		{
			return;
		}
		NetworkView networkView = GetComponent<NetworkView>();
		ServerPersonBehaviour component = ((attacker == null) ? null : attacker.GetComponent<ServerPersonBehaviour>());
		if (networkView == null || attacker == null)
		{
			return;
		}
		int num = damage;
		updateDamageUsingDefence(ref damage, damageType);
		if (ammoType == AmmoType.Rocket && (bool)listener)
		{
			listener.RPC("ShakeCamera", networkView.owner);
		}
		// Health before the hit is recorded for the TestHit report that NormalDamagePerson sends.
		hitInfo.healthBefore = health;
		if (component != null && !component.bDead && component.GetElixirBonus(Stats.DrainBooster) > 0)
		{
			component.HealPerson(damage, canOvercharge: true);
		}
		if (component != null && GetElixirBonus(Stats.ReflectionBooster) > 0)
		{
			if (!component.bDead)
			{
				float num2 = (float)health / (float)MaxHealth;
				networkView.RPC("OnChangeHealth", RPCMode.Others, networkView.viewID, num2, false, attacker.viewID, GetDamageReason(ammoType));
				component.ReflectionDamage(networkView, this, damage, damageType, ammo, bird, explosion, center, ammoDir, ammoType);
			}
		}
		else
		{
			NormalDamagePerson(component, attacker, damage, damageType, ammo, bird, explosion, center, ammoDir, ammoType, dmgKoeff, hitInfo, canDrop);
		}
	}

	/// <summary>
	/// Afterburn ammo maps to Afterburn, every bird ammo to SecondaryWeapon, and everything else,
	/// unlisted types included, to PrimaryWeapon.
	/// </summary>
	private DamageReason GetDamageReason(AmmoType ammoType)
	{
		DamageReason result = DamageReason.PrimaryWeapon;
		switch (ammoType)
		{
		case AmmoType.Afterburn:
			result = DamageReason.Afterburn;
			break;
		case AmmoType.Bird_Machinegunner:
		case AmmoType.Bird_Rocketeer:
		case AmmoType.Bird_Flamethrower:
		case AmmoType.Bird_Sniper:
		case AmmoType.Bird_Shot:
		case AmmoType.Bird_Plasmaguner:
			result = DamageReason.SecondaryWeapon;
			break;
		case AmmoType.Bullet:
		case AmmoType.Rocket:
		case AmmoType.Flame:
		case AmmoType.Plasma:
		case AmmoType.Shot:
			result = DamageReason.PrimaryWeapon;
			break;
		}
		return result;
	}

	/// <summary>
	/// Runs on the attacker when its victim reflects, so attacker here is the reflecting victim's
	/// view. Unlike NormalDamagePerson, it sends no TestHit, plays no hit reaction, records no
	/// damage over time, skips OnDie's afterburn handling and always uses the ordinary death
	/// animation. Kill, assist and streak bookkeeping is the same.
	/// </summary>
	private void ReflectionDamage(NetworkView attacker, ServerPersonBehaviour attacker_spb, int damage, DamageType damageType, ItemAmmo ammo, ItemBird bird, bool explosion, Vector3 center, Vector3 ammoDir, AmmoType ammoType)
	{
		health -= damage;
		if (battleSenceAchievInfo != null)
		{
			battleSenceAchievInfo.OnGetDamage();
		}
		lastDamageTime = Time.time;
		if (bDead)
		{
			dtDeathTime = DateTime.Now;
			WaitEndOfDeathAnim = true;
			RemoveAllElixirBonuses();
			Item attackerItem2;
			if (ammo != null)
			{
				Item attackerItem = ammo;
				attackerItem2 = attackerItem;
			}
			else
			{
				Item attackerItem = bird;
				attackerItem2 = attackerItem;
			}
			Item damageItem = attackerItem2;
			Die(ammoDir, damageType, explosion, center, bSimple: true, attacker, bird != null, damageItem);
			view.RPC("OnChangeHealth", RPCMode.Others, view.viewID, 0f, false, attacker.viewID, GetDamageReason(ammoType));
			if (attacker_spb != null && attacker_spb.LoginId != -1)
			{
				// The killer is removed from the assist list so it is credited only for the kill.
				attacker_loginIds.Remove(attacker_spb.LoginId);
				// Within KomboKillTimeSec of the killer's previous kill the streak grows;
				// otherwise it restarts at 1.
				if (attacker_spb.lastKillTime + RemoteXmlConfig.KomboKillTimeSec > Time.time)
				{
					attacker_spb.series++;
				}
				else
				{
					attacker_spb.series = 1;
				}
				attacker_spb.lastKillTime = Time.time;
			}
			// This person's own streak ends with its death.
			series = 0;
			GameStatistics.Instance.AddKillInfo(attacker_spb, attacker, view.owner.id, GetXPReward(attacker, view), selfSkill, logger, ServerPersonBehaviour.OnUpdateStatisticInfo);
			GameStatistics.Instance.AddAssistInfo(attacker, view.owner.id, attacker_loginIds, selfSkill, ServerPersonBehaviour.OnUpdateStatisticInfo);
			GameStatistics.Instance.PrintStatistics(logger);
			// Cleared after the statistics so the next life starts with no assisters.
			attacker_loginIds.Clear();
		}
		else
		{
			float num = (float)health / (float)MaxHealth;
			view.RPC("OnChangeHealth", RPCMode.Others, view.viewID, num, false, attacker.viewID, GetDamageReason(ammoType));
			if (attacker_spb != null && attacker_spb.LoginId != -1 && !attacker_loginIds.Contains(attacker_spb.LoginId))
			{
				attacker_loginIds.Add(attacker_spb.LoginId);
			}
		}
	}

	/// <summary>
	/// Subtracts damage, refills regeneration ticks and reports the hit to the victim's client
	/// through TestHit. On death it sets the death time, handles the die effect, strips elixir
	/// bonuses and calls Die, which gets explosion animations only when canDrop is true; then it
	/// credits the kill, assists and streaks. Otherwise it plays a reaction unless the damage is
	/// afterburn, broadcasts the new health fraction, records the attacker for assists and, for
	/// ammo hits, stores a damage-over-time entry with the ammo's afterburn effect.
	/// </summary>
	private void NormalDamagePerson(ServerPersonBehaviour attacker_spb, NetworkView attacker, int damage, DamageType damageType, ItemAmmo ammo, ItemBird bird, bool explosion, Vector3 center, Vector3 ammoDir, AmmoType ammoType, float dmgKoeff, PersonDataReceiver.TestHitInfo hitInfo, bool canDrop)
	{
		health -= damage;
		if (battleSenceAchievInfo != null)
		{
			battleSenceAchievInfo.OnGetDamage();
		}
		lastDamageTime = Time.time;
		if (currentEquip != null)
		{
			// Each hit refills the ticks; for example, MaxHitPoints 50 with BonusValue 5 gives 10
			// ticks.
			healthTick = currentEquip.MaxHitPoints / currentEquip.BonusValue;
		}
		hitInfo.healthAfter = health;
		view.RPC("TestHit", view.owner, hitInfo);
		if (bDead)
		{
			dtDeathTime = DateTime.Now;
			WaitEndOfDeathAnim = true;
			OnDie(attacker, damageType);
			RemoveAllElixirBonuses();
			Item attackerItem2;
			if (ammo != null)
			{
				Item attackerItem = ammo;
				attackerItem2 = attackerItem;
			}
			else
			{
				Item attackerItem = bird;
				attackerItem2 = attackerItem;
			}
			Item damageItem = attackerItem2;
			Die(ammoDir, damageType, explosion && canDrop, center, bSimple: false, attacker, bird != null, damageItem);
			view.RPC("OnChangeHealth", RPCMode.Others, view.viewID, 0f, false, attacker.viewID, GetDamageReason(ammoType));
			if (attacker_spb != null && attacker_spb.LoginId != -1)
			{
				attacker_loginIds.Remove(attacker_spb.LoginId);
				if (attacker_spb.lastKillTime + RemoteXmlConfig.KomboKillTimeSec > Time.time)
				{
					attacker_spb.series++;
				}
				else
				{
					attacker_spb.series = 1;
				}
				attacker_spb.lastKillTime = Time.time;
			}
			series = 0;
			GameStatistics.Instance.AddKillInfo(attacker_spb, attacker, view.owner.id, GetXPReward(attacker, view), selfSkill, logger, ServerPersonBehaviour.OnUpdateStatisticInfo);
			GameStatistics.Instance.AddAssistInfo(attacker, view.owner.id, attacker_loginIds, selfSkill, ServerPersonBehaviour.OnUpdateStatisticInfo);
			GameStatistics.Instance.PrintStatistics(logger);
			attacker_loginIds.Clear();
		}
		else
		{
			// MaxHealth is at least health, so this fraction never exceeds 1.
			float num = (float)health / (float)MaxHealth;
			if (ammoType != AmmoType.Afterburn)
			{
				React(ammoDir, ammo, bird, explosion, center, attacker_spb, damageType, canDrop);
			}
			view.RPC("OnChangeHealth", RPCMode.Others, view.viewID, num, false, attacker.viewID, GetDamageReason(ammoType));
			if (attacker_spb != null && attacker_spb.LoginId != -1 && !attacker_loginIds.Contains(attacker_spb.LoginId))
			{
				attacker_loginIds.Add(attacker_spb.LoginId);
			}
			// Afterburn ticks are excluded, so they create no further entries.
			if (ammo != null && ammoType != AmmoType.Afterburn)
			{
				AfterBurnEffect afterburnEffect = GetAfterburnEffect(ammo);
				personDamageCollection.AddDamage(this, attacker, afterburnEffect, dmgKoeff, damageType, ammo);
			}
		}
	}

	private AfterBurnEffect GetAfterburnEffect(ItemAmmo ammo)
	{
		if (ammo != null && ammo.afterBurnEffect != null)
		{
			return ammo.afterBurnEffect;
		}
		return null;
	}

	/// <summary>
	/// Rejects a missing attacker, one without a person behaviour, and self. A TeamId of -1 on
	/// either side always allows the hit; otherwise only different teams can hit.
	/// </summary>
	public bool CanAttack(NetworkView attacker)
	{
		if (attacker == null)
		{
			return false;
		}
		ServerPersonBehaviour serverPersonBehaviour = ((attacker == null) ? null : attacker.GetComponent<ServerPersonBehaviour>());
		if (serverPersonBehaviour == null || serverPersonBehaviour == this)
		{
			return false;
		}
		if (TeamId == -1)
		{
			return true;
		}
		if (serverPersonBehaviour.TeamId == -1)
		{
			return true;
		}
		return TeamId != serverPersonBehaviour.TeamId;
	}

	/// <summary>
	/// Damage from an attacker's bird. It stops when this person is dead, there is no bird or no
	/// attacker person, or the attacker's lobby person fails the bird cheat check. Crit values use
	/// the bird item, raw damage comes from the bird, dmgKoeff is 0, and damage of zero or less is
	/// dropped.
	/// </summary>
	public void OnBirdHit(AmmoType ammoType, ItemBird bird, Vector3 center, NetworkView attacker, int damageNum, bool canDrop)
	{
		if (bDead || bird == null)
		{
			return;
		}
		NetworkView networkView = GetComponent<NetworkView>();
		ServerPersonBehaviour serverPersonBehaviour = ((attacker == null) ? null : attacker.GetComponent<ServerPersonBehaviour>());
		if (networkView == null || serverPersonBehaviour == null)
		{
			return;
		}
		LobbyPerson lobbyPersonByNetworkPlayer = GetLobbyPersonByNetworkPlayer(networkView.owner);
		LobbyPerson lobbyPersonByNetworkPlayer2 = GetLobbyPersonByNetworkPlayer(attacker.owner);
		if (CheatVerifier.IsBirdCheater(lobbyPersonByNetworkPlayer2))
		{
			return;
		}
		GetCritParam(serverPersonBehaviour, bird, out var critChance, out var critDamage);
		GetBirdDamage(bird, damageNum, out var damage, out var dmgKoeff, out var damageType, out var explosive);
		PersonDataReceiver.TestHitInfo testHitInfo = new PersonDataReceiver.TestHitInfo();
		testHitInfo.damage = damage;
		testHitInfo.critChance = critChance;
		testHitInfo.critDamage = critDamage;
		testHitInfo.damageType = damageType;
		UpdateDamage(serverPersonBehaviour, ref damage, critChance, critDamage, testHitInfo);
		if (damage > 0)
		{
			DamagePerson(Vector3.zero, ammoType, damageType, explosive, center, attacker, damage, null, bird, dmgKoeff, testHitInfo, canDrop);
		}
	}

	/// <summary>
	/// The ammo is the attacker's current ammo, or the base ammo for this person's type when the
	/// attacker has no lobby person. No ammo, or a failed speed check (which is logged), ends the
	/// hit. Crit and raw damage follow, the hit counts as explosive if the caller or the ammo says
	/// so, and only positive damage reaches DamagePerson, with canDrop true.
	/// </summary>
	public void OnAmmoHit(Vector3 ammoDir, AmmoType ammoType, bool explosion, Vector3 center, NetworkView attacker, float distance, int elapsed, int victimsNum)
	{
		if (bDead)
		{
			return;
		}
		NetworkView networkView = GetComponent<NetworkView>();
		ServerPersonBehaviour serverPersonBehaviour = ((attacker == null) ? null : attacker.GetComponent<ServerPersonBehaviour>());
		if (networkView == null)
		{
			return;
		}
		ItemAmmo itemAmmo = null;
		LobbyPerson lobbyPersonByNetworkPlayer = GetLobbyPersonByNetworkPlayer(networkView.owner);
		LobbyPerson lobbyPersonByNetworkPlayer2 = GetLobbyPersonByNetworkPlayer(attacker.owner);
		if (lobbyPersonByNetworkPlayer2 == null)
		{
			itemAmmo = database.dataCollections.GetBaseAmmoForPerson(personType);
		}
		else
		{
			itemAmmo = lobbyPersonByNetworkPlayer2.currentAmmo;
		}
		if (itemAmmo == null)
		{
			return;
		}
		if (CheatVerifier.IsSpeedAmmoHitCheater(serverPersonBehaviour, itemAmmo))
		{
			if (logger != null)
			{
				logger.Send("SpeedAmmoCheater personType = " + (int)serverPersonBehaviour.personType, " loginId = " + serverPersonBehaviour.LoginId + " Elapsed = " + serverPersonBehaviour.Elapsed, ErrorLevel.warning);
			}
			return;
		}
		GetCritParam(serverPersonBehaviour, itemAmmo, out var critChance, out var critDamage);
		GetAmmoDamage(ammoType, itemAmmo, serverPersonBehaviour, distance, elapsed, victimsNum, out var damage, out var explosive, out var dmgKoeff);
		explosion = ((!explosion) ? explosive : explosion);
		PersonDataReceiver.TestHitInfo testHitInfo = new PersonDataReceiver.TestHitInfo();
		testHitInfo.damage = damage;
		testHitInfo.critChance = critChance;
		testHitInfo.critDamage = critDamage;
		testHitInfo.damageType = itemAmmo.damageType;
		UpdateDamage(serverPersonBehaviour, ref damage, critChance, critDamage, testHitInfo);
		if (damage > 0)
		{
			DamagePerson(ammoDir, ammoType, itemAmmo.damageType, explosion, center, attacker, damage, itemAmmo, null, dmgKoeff, testHitInfo, canDrop: true);
		}
	}

	/// <summary>
	/// One roll of 0 to 99 decides the crit, so critChance 0 never crits and 100 always does. A
	/// crit scales damage by (100 + critDamage) / 100, so 400 with 50 becomes 600. A
	/// BadDamageBooster on the attacker then adds its percent, and hitInfo.crit records the result.
	/// </summary>
	public void UpdateDamage(ServerPersonBehaviour attacker, ref int damage, int critChance, int critDamage, PersonDataReceiver.TestHitInfo hitInfo)
	{
		int num = UnityEngine.Random.Range(0, 100);
		hitInfo.crit = num < critChance;
		if (num < critChance)
		{
			damage = damage * (100 + critDamage) / 100;
		}
		if (attacker != null && attacker.GetElixirBonus(Stats.BadDamageBooster) > 0)
		{
			damage = damage * (100 + BoosterInfos.BadDamageDMGMultiplicator) / 100;
		}
	}

	/// <summary>
	/// Chance and damage come from the attacker's bonuses with the item; CriticalBooster raises the
	/// chance to at least BoosterInfos.CriticalBoosterChance. With no attacker both are 0.
	/// </summary>
	public void GetCritParam(ServerPersonBehaviour attacker, Item item, out int critChance, out int critDamage)
	{
		critChance = 0;
		critDamage = 0;
		if (attacker != null)
		{
			critChance = attacker.GetBonus(Stats.CriticalChance, item);
			critDamage = attacker.GetBonus(Stats.CriticalDamage, item);
			if (attacker.GetElixirBonus(Stats.CriticalBooster) > 0)
			{
				critChance = Mathf.Max(critChance, BoosterInfos.CriticalBoosterChance);
			}
		}
	}

	private ItemWeapon GetWeapon(ServerDataCollections dbCollection, LobbyPerson attackerPerson)
	{
		if (attackerPerson != null)
		{
			return dbCollection.GetWeaponByPersonType(attackerPerson.Type);
		}
		return null;
	}

	private void GetBirdDamage(ItemBird bird, int damageNum, out int damage, out float dmgKoeff, out DamageType damageType, out bool explosive)
	{
		dmgKoeff = 0f;
		damage = bird.GetDamage(damageNum, out damageType, out explosive);
	}

	/// <summary>
	/// Computes raw damage and dmgKoeff per ammo type; dmgKoeff starts at 1 and becomes 0 whenever
	/// reduced far-range damage is chosen. With no attacker or no attacker weapon, damage stays 0.
	/// </summary>
	private void GetAmmoDamage(AmmoType ammoType, ItemAmmo ammo, ServerPersonBehaviour attacker, float distance, int elapsed, int victimsNum, out int damage, out bool explosive, out float dmgKoeff)
	{
		damage = 0;
		dmgKoeff = 1f;
		explosive = false;
		if (ammo != null)
		{
			explosive = ammo.Explosive;
		}
		if (attacker == null || attacker.weapon == null)
		{
			return;
		}
		switch (ammoType)
		{
		case AmmoType.Rocket:
		{
			// Rocket damage falls linearly from MaxDamage at the center toward MinDamage at the
			// DamageArea radius: Max 1000, Min 200, area 500 and distance 250 give 1000 - 800 *
			// 250 / 500 = 600 and dmgKoeff (600 - 200) / 800 = 0.5. Without a DamageArea bonus the
			// damage stays 0.
			int bonus2 = attacker.GetBonus(Stats.DamageArea);
			if (bonus2 > 0)
			{
				damage = (int)((float)ammo.MaxDamage - (float)(ammo.MaxDamage - ammo.MinDamage) * distance / (float)bonus2);
				if (ammo.MaxDamage != ammo.MinDamage)
				{
					dmgKoeff = (float)(damage - ammo.MinDamage) / (float)(ammo.MaxDamage - ammo.MinDamage);
				}
			}
			break;
		}
		case AmmoType.Flame:
		{
			// Within half the DamageRange bonus the flame deals MaxDamage; beyond it, MinDamage
			// with dmgKoeff 0. Damage is then scaled by elapsed over the effective fire interval:
			// RateOfFire 100 with a RateOfFire bonus of 20 gives 80, and elapsed 40 halves the
			// damage.
			int bonus3 = attacker.GetBonus(Stats.DamageRange);
			int num3 = attacker.weapon.RateOfFire * (100 - attacker.GetBonus(Stats.RateOfFire, ammo)) / 100;
			if (distance < (float)(bonus3 / 2))
			{
				damage = ammo.MaxDamage;
			}
			else
			{
				dmgKoeff = 0f;
				damage = ammo.MinDamage;
			}
			if (num3 > 0)
			{
				damage = damage * elapsed / num3;
			}
			break;
		}
		case AmmoType.Plasma:
		{
			// Same range split and elapsed scaling as Flame.
			int bonus4 = attacker.GetBonus(Stats.DamageRange);
			int num4 = attacker.weapon.RateOfFire * (100 - attacker.GetBonus(Stats.RateOfFire, ammo)) / 100;
			if (distance < (float)(bonus4 / 2))
			{
				damage = ammo.MaxDamage;
			}
			else
			{
				dmgKoeff = 0f;
				damage = ammo.MinDamage;
			}
			if (num4 > 0)
			{
				damage = damage * elapsed / num4;
			}
			break;
		}
		case AmmoType.Shot:
		{
			// Falloff uses fixed distances, not the DamageRange bonus: full damage under 200, 20
			// percent under 700, 10 percent beyond, then split evenly across victims. MaxDamage
			// 500 at distance 300 with 2 victims gives 100 / 2 = 50.
			int num = attacker.GetBonus(Stats.DamageRange);
			if (distance < 200f)
			{
				damage = ammo.MaxDamage;
			}
			else if (distance < 700f)
			{
				dmgKoeff = 0f;
				damage = ammo.MaxDamage * 20 / 100;
			}
			else
			{
				dmgKoeff = 0f;
				damage = ammo.MaxDamage * 10 / 100;
			}
			if (victimsNum > 0)
			{
				damage /= victimsNum;
			}
			break;
		}
		default:
			// Other ammo types deal MaxDamage regardless of distance.
			damage = ammo.MaxDamage;
			break;
		}
	}

	/// <summary>
	/// Sends the bird rank, count and radius for battle; rank -1 means no bird, and then the radius
	/// sent is -1.
	/// </summary>
	public void OnBirdCountChange(LobbyPerson lobbyPerson)
	{
		NetworkView networkView = GetComponent<NetworkView>();
		if ((bool)networkView)
		{
			lobbyPerson.GetBirdForBattle(out var rank, out var count);
			ItemBird itemBird = ((rank != -1) ? GetBirdInfo(rank) : null);
			int birdRadius = ((itemBird == null) ? (-1) : itemBird.Radius);
			networkView.RPC("ResponseBirdInfo", networkView.owner, rank, count, birdRadius);
		}
	}

	public void OnBottleChangeCount(PotionType pt, int cooldown, int count)
	{
		NetworkView networkView = GetComponent<NetworkView>();
		if ((bool)networkView)
		{
			networkView.RPC("OnBottleChangeCount", networkView.owner, pt, count, cooldown);
		}
	}

	/// <summary>
	/// Raises OnDeathAnimEnd only once per death, because WaitEndOfDeathAnim is cleared after the
	/// first call.
	/// </summary>
	public void DeathAnimEnd()
	{
		if (bDead)
		{
			if (WaitEndOfDeathAnim && OnDeathAnimEnd != null)
			{
				OnDeathAnimEnd(this);
			}
			WaitEndOfDeathAnim = false;
		}
	}

	/// <summary>
	/// Update calls this every frame once ten seconds have passed since death; it first ends the
	/// death animation wait. If the game type allows it, it picks a random respawn point for the
	/// team, passing the last point used, and remembers the new one. It then clears afterburn,
	/// refills the magazine from stock and tells others to respawn with full health shown. Health
	/// is restored only in OnResurrectConfirm, so bDead stays true until then and the flag keeps
	/// this from being sent again.
	/// </summary>
	public void Resurrect()
	{
		if (!bDead || bAlreadyNotifyAboutResurrect)
		{
			return;
		}
		DeathAnimEnd();
		LobbyLogin lobbyLogin = GetLobbyLogin();
		if (lobbyLogin != null && GameTypeManager.intance.CanResurrect(lobbyLogin, this))
		{
			bAlreadyNotifyAboutResurrect = true;
			Vector3 zero = Vector3.zero;
			Quaternion rotation = Quaternion.identity;
			if (database != null)
			{
				int lastRespawnPointId = instanceGameManager.GetLastRespawnPointId((lobbyLogin != null) ? lobbyLogin.loginId : (-1));
				ServerDatabaseManager.RespawnInfo rndRespawnPoint = database.GetRndRespawnPoint(TeamId, lastRespawnPointId, instanceGameManager);
				instanceGameManager.SetRespawnPoint((lobbyLogin != null) ? lobbyLogin.loginId : (-1), rndRespawnPoint.pointId);
				zero = rndRespawnPoint.pos;
				rotation = Quaternion.Euler(0f, rndRespawnPoint.angle, 0f);
			}
			RemoveAllAfterBurnEffects();
			LobbyPerson person = GetPerson();
			if (person != null)
			{
				int needCapacity = weapon.MagazineCapacity + GetBonus(Stats.MagazineCapacity);
				ReloadAmmo(person, needCapacity, buyAmmo: false);
			}
			view.RPC("NotifyPersonAboutResurrect", RPCMode.Others, zero, rotation);
			view.RPC("OnChangeHealth", RPCMode.Others, view.viewID, 1f, true, view.viewID, DamageReason.Healing);
		}
	}

	/// <summary>
	/// Restores health to the stored maxHealth, without any overcharge, and allows the next
	/// resurrect notification.
	/// </summary>
	public void OnResurrectConfirm()
	{
		if (bDead)
		{
			bAlreadyNotifyAboutResurrect = false;
			health = maxHealth;
		}
	}

	public LobbyPerson GetPerson()
	{
		LobbyLogin lobbyLoginByNetworkPlayer = GetLobbyLoginByNetworkPlayer(view.owner);
		return lobbyLoginByNetworkPlayer?.persons[personType];
	}

	/// <summary>
	/// Accepts a magazine count from the client up to full capacity for non-free ammo. For ranked
	/// ammo the drop from the previous count is reported as rounds spent, so 30 to 22 reports 8;
	/// for rank 0 ammo 0 is reported, which only marks items changed.
	/// </summary>
	public void ReloadAmmoInfo(LobbyPerson person, int currentCapacity)
	{
		LobbyLogin lobbyLogin = GetLobbyLogin();
		int num = weapon.MagazineCapacity + GetBonus(Stats.MagazineCapacity);
		if (currentCapacity <= num && person.currentAmmo != null && !person.currentAmmo.IsFree(lobbyLogin))
		{
			int ammoInMagazine = person.ammoInMagazine;
			person.ammoInMagazine = currentCapacity;
			if (person.currentAmmo.Rank > 0)
			{
				OnAmmoCountChange(ammoInMagazine - currentCapacity);
			}
			else if (!person.currentAmmo.IsFree(lobbyLogin))
			{
				OnAmmoCountChange(0);
			}
		}
	}

	/// <summary>
	/// Non-free ammo left in the magazine goes back to stock first; then GetAmmoForBattle picks
	/// ammo and fills up to needCapacity. The client gets the count, rank, ammo id, effective fire
	/// interval (RateOfFire 200 with a bonus of 25 gives 150) and reload factor (a ReloadTime bonus
	/// of -20 gives 0.8).
	/// </summary>
	public void ReloadAmmo(LobbyPerson person, int needCapacity, bool buyAmmo)
	{
		int currentRank;
		int currentCount;
		ItemAmmo assignedAmmo;
		int currentOperativeCount;
		int currentOperativeAmmo;
		int num = weapon.MagazineCapacity + GetBonus(Stats.MagazineCapacity);
		int num2 = Math.Min(needCapacity, num);
		int ammoInMagazine = person.ammoInMagazine;
		if (ammoInMagazine <= num && person.currentAmmo != null && !person.currentAmmo.IsFree(GetLobbyLogin()))
		{
			person.AddAmmo(person.currentAmmo.ItemId, ammoInMagazine);
			person.ammoInMagazine = 0;
			OnAmmoCountChange(0);
		}
		person.GetAmmoForBattle(database.dataCollections, this, needCapacity, out currentRank, out currentCount, out currentOperativeCount, out currentOperativeAmmo, out assignedAmmo);
		person.realAmmoInMagazine = currentCount;
		int num3 = weapon.RateOfFire * (100 - GetBonus(Stats.RateOfFire, person.currentAmmo)) / 100;
		float reloadtime = (float)(100 + GetBonus(Stats.ReloadTime, person.currentAmmo)) / 100f;
		if ((bool)view)
		{
			view.RPC("ResponseMagazineCapacity", view.owner, currentCount, currentRank, assignedAmmo.ItemId, num3, reloadtime, currentOperativeCount, currentOperativeAmmo, buyAmmo);
		}
	}

	/// <summary>
	/// Health potions use one timer and every other potion type shares the second one.
	/// </summary>
	private bool checkElixirCooldown(PotionType type)
	{
		if (type == PotionType.HealthPotion)
		{
			return Time.time > next_hp_elixir_time;
		}
		return Time.time > next_energy_elixir_time;
	}

	private void SetElixirCooldown(PotionType type, int cooldown)
	{
		if (type == PotionType.HealthPotion)
		{
			next_hp_elixir_time = Time.time + (float)cooldown;
		}
		else
		{
			next_energy_elixir_time = Time.time + (float)cooldown;
		}
	}

	/// <summary>
	/// Reuses or adds the elixir component; Init runs only for a newly added component, and the
	/// info is enabled in either case.
	/// </summary>
	private void CreateElixirComponent(ServerElixirBehaviour.ElixirOnPersonInfo info)
	{
		if (elixirs == null)
		{
			elixirs = GetComponent<ServerElixirBehaviour>();
		}
		if (elixirs == null)
		{
			elixirs = base.gameObject.AddComponent<ServerElixirBehaviour>();
			if (elixirs != null)
			{
				elixirs.Init(listener, logger);
				elixirs.Enable(info);
			}
		}
		else
		{
			elixirs.Enable(info);
		}
	}

	private void RemoveAllElixirBonuses()
	{
		if (elixirs != null)
		{
			elixirs.DisableAll();
		}
	}

	public void addTimeBonus(Stats stat, int value, float duration)
	{
		ServerElixirBehaviour.ElixirOnPersonInfo info = new ServerElixirBehaviour.ElixirOnPersonInfo(this, logger, stat, value, duration);
		CreateElixirComponent(info);
	}

	public void useBooster(Booster booster)
	{
		ServerElixirBehaviour.ElixirOnPersonInfo info = new ServerElixirBehaviour.ElixirOnPersonInfo(booster, this, logger);
		CreateElixirComponent(info);
	}

	/// <summary>
	/// The cooldown starts now and covers the elixir's duration plus its cooldown, for example 10 +
	/// 30 = 40 seconds. One bottle is taken from the login, and the client gets the new count and
	/// that cooldown.
	/// </summary>
	private void drinkElixir(ItemElixir elixir, PotionType type, LobbyLogin login)
	{
		int num = elixir.Duration + elixir.Cooldown;
		SetElixirCooldown(type, num);
		ServerElixirBehaviour.ElixirOnPersonInfo info = new ServerElixirBehaviour.ElixirOnPersonInfo(elixir, this, logger);
		CreateElixirComponent(info);
		login.removeElixir(elixir.ItemId);
		bChangeItems = true;
		int arg = login.elixirCount(elixir.ItemId);
		NetworkView networkView = GetComponent<NetworkView>();
		if ((bool)networkView)
		{
			networkView.RPC("OnBottleChangeCount", networkView.owner, type, arg, num);
		}
	}

	public bool bChangeItems
	{
		get
		{
			return m_bChangeItems;
		}
		set
		{
			m_bChangeItems = value;
		}
	}

	/// <summary>
	/// Always marks items changed; only positive counts feed weapon-use achievements. Rocketeer and
	/// Machinegunner report every round at once; other types report whole magazines and keep the
	/// rest, so with maxCap 30 and 65 rounds pending, 2 is reported and 5 kept.
	/// </summary>
	public void OnAmmoCountChange(int cnt)
	{
		bChangeItems = true;
		if (cnt <= 0)
		{
			return;
		}
		LobbyLogin lobbyLoginByNetworkPlayer = GetLobbyLoginByNetworkPlayer(view.owner);
		totalBulletsSend += cnt;
		if (personType == PersonType.Rocketeer || personType == PersonType.Machinegunner)
		{
			AchievementManager.OnWeaponUse(lobbyLoginByNetworkPlayer, view, totalBulletsSend);
			totalBulletsSend = 0;
			return;
		}
		if (maxCap == -1)
		{
			ItemWeapon weaponByPersonType = database.dataCollections.GetWeaponByPersonType(personType);
			// Computed once and cached, so later magazine bonuses do not change it.
			maxCap = weaponByPersonType.MagazineCapacity + GetBonus(Stats.MagazineCapacity);
		}
		if (maxCap <= 0)
		{
			return;
		}
		int num = totalBulletsSend / maxCap;
		int num2 = totalBulletsSend % maxCap;
		if (num > 0)
		{
			AchievementManager.OnWeaponUse(lobbyLoginByNetworkPlayer, view, num);
		}
		totalBulletsSend = num2;
	}

	/// <summary>
	/// Dead persons are not healed. Without overcharge, health is capped at MaxHealth, which
	/// already includes any existing overcharge, so such a heal never lowers it. The new fraction
	/// is broadcast as healing.
	/// </summary>
	public void HealPerson(int heal, bool canOvercharge)
	{
		if (!bDead)
		{
			health = ((!canOvercharge) ? Math.Min(MaxHealth, health + heal) : (health + heal));
			NetworkView networkView = GetComponent<NetworkView>();
			if ((bool)networkView)
			{
				float num = (float)health / (float)MaxHealth;
				networkView.RPC("OnChangeHealth", RPCMode.Others, networkView.viewID, num, true, networkView.viewID, DamageReason.Healing);
			}
		}
	}

	public int GetBirdRank(out int count)
	{
		count = 0;
		LobbyPerson person = GetPerson();
		if (person == null)
		{
			return -1;
		}
		person.GetBirdForBattle(out var rank, out count);
		return rank;
	}

	/// <summary>
	/// Drinks the selected elixir for the potion type when the person is alive, off cooldown and
	/// owns at least one; an id that does not resolve to an ItemElixir is ignored.
	/// </summary>
	public void OnPersonHealthBottle(PotionType type)
	{
		if (bDead || !checkElixirCooldown(type))
		{
			return;
		}
		NetworkView networkView = GetComponent<NetworkView>();
		if (networkView == null)
		{
			return;
		}
		LobbyLogin lobbyLogin = instanceGameManager.getLogin(networkView.owner);
		if (lobbyLogin == null)
		{
			return;
		}
		int elixirId = ((type == PotionType.HealthPotion) ? lobbyLogin.selectedHPElixir : lobbyLogin.selectedEnergyElixir);
		if (lobbyLogin.elixirCount(elixirId) > 0)
		{
			if (database != null)
			{
				ItemElixir itemElixir = database.dataCollections.GetItemById(elixirId) as ItemElixir;
				if (itemElixir != null)
				{
					drinkElixir(itemElixir, type, lobbyLogin);
				}
			}
		}
	}

	private void LoggerSend(string msg)
	{
		if (logger != null)
		{
			logger.Send(msg);
		}
	}

	private void LoggerSend(string msg, ErrorLevel errlevel)
	{
		if (logger != null)
		{
			logger.Send(msg, errlevel);
		}
	}

	public void AchievementReset(Achievement ach)
	{
		if (ServerPersonBehaviour.OnAchievementUpdate != null)
		{
			ServerPersonBehaviour.OnAchievementUpdate(this, ach.Id);
		}
	}

	/// <summary>
	/// Notifies the owner and awards the achievement XP plus any AllXP equipment bonus, which can
	/// spend an OnAction charge, then raises OnAchievementUpdate.
	/// </summary>
	public void AchievementComplete(Achievement ach, PersonAchievement pAch)
	{
		if ((bool)view)
		{
			view.RPC("OnAchievementComplete", view.owner, ach.Id, ach.bPublic, pAch.ExecCount > 1);
			GameStatistics.Instance.AddAchievementReward(view.owner.id, ach.XPReward + GetXPBonus(), ServerPersonBehaviour.OnUpdateStatisticInfo);
		}
		if (ServerPersonBehaviour.OnAchievementUpdate != null)
		{
			ServerPersonBehaviour.OnAchievementUpdate(this, ach.Id);
		}
	}

	public void AchievementUpdate(Achievement ach)
	{
		if (ServerPersonBehaviour.OnAchievementUpdate != null)
		{
			ServerPersonBehaviour.OnAchievementUpdate(this, ach.Id);
		}
	}

	/// <summary>
	/// Each frame it runs battle achievement checks, equipment regeneration and damage-over-time
	/// recalculation, and attempts a resurrect once the death time is ten seconds past.
	/// </summary>
	private void Update()
	{
		if (battleSenceAchievInfo != null)
		{
			battleSenceAchievInfo.Check(this);
		}
		CheckRegenerateInEquip();
		personDamageCollection.Recalc(this, logger);
		if (bDead && dtDeathTime.AddSeconds(10.0) < DateTime.Now)
		{
			Resurrect();
		}
	}

	public PersonType PersonType => personType;

	/// <summary>
	/// Records a cheat death in the statistics for this login; gameType is not read.
	/// </summary>
	internal void OnCheatExitGame(GameType gameType)
	{
		LobbyLogin lobbyLogin = GetLobbyLogin();
		if (lobbyLogin != null)
		{
			GameStatistics.Instance.AddCheatDeath(lobbyLogin, ServerPersonBehaviour.OnUpdateStatisticInfo);
		}
	}

	internal void RemovePerson()
	{
		LobbyLogin lobbyLogin = GetLobbyLogin();
		if (lobbyLogin != null)
		{
			lobbyLogin.quests.Remove();
		}
	}

	/// <summary>
	/// A person stays valid while its owner still has a login in the game manager.
	/// </summary>
	public bool isValid => GetLobbyLoginByNetworkPlayer(View.owner) != null;

	/// <summary>
	/// Broadcasts an indicator change to every other client; the overload below sends it to one
	/// player only.
	/// </summary>
	internal void NotifyAllAboutColorCircle(IndicatorType circle, bool active)
	{
		listener.RPC("SendIndicator", RPCMode.Others, View.viewID.id, (int)circle, active);
	}

	internal void NotifyAllAboutColorCircle(IndicatorType circle, bool active, NetworkPlayer player)
	{
		listener.RPC("SendIndicator", player, View.viewID.id, (int)circle, active);
	}

	/// <summary>
	/// Shows this person's equipment indicator if charges remain, then sends this client every
	/// indicator already active on other persons, checking each type from AdrenalinJet up to but
	/// not including MaxOnLocation.
	/// </summary>
	internal void InitIndicators()
	{
		if (currentEquip != null)
		{
			IndicatorType indicator = currentEquip.GetIndicator();
			if (EquipCount > 0f)
			{
				indicators.ColorCircleAddStack(indicator);
			}
		}
		List<ServerPersonBehaviour> allPersons = instanceGameManager.GetAllPersons();
		for (int i = 0; i < allPersons.Count; i++)
		{
			ServerPersonBehaviour serverPersonBehaviour = allPersons[i];
			if (view.owner.id == serverPersonBehaviour.View.owner.id)
			{
				continue;
			}
			for (IndicatorType indicatorType = IndicatorType.AdrenalinJet; indicatorType < IndicatorType.MaxOnLocation; indicatorType++)
			{
				if (serverPersonBehaviour.indicators.ColorCircleExist(indicatorType))
				{
					serverPersonBehaviour.NotifyAllAboutColorCircle(indicatorType, active: true, View.owner);
				}
			}
		}
	}
}
