using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Xml;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using Assets.Scripts.InstanceServer;
using UnityEngine;
using Xunit;

// The rules a battle rests on: damage, afterburn, cheat checks, cooldowns and booster
// bonuses, through the instance's own classes built as its start code builds them
// (ServerStartGameManager.CreateManagers, PersonDataReceiver.CreateBehaviour/OnInstantiate).
// Frames run on the engine stand-in's loop, so these tests run alone.
[CollectionDefinition("BattleRules", DisableParallelization = true)]
public class BattleRulesCollection
{
}

[Collection("BattleRules")]
public class BattleRulesTests : IDisposable
{
    private static readonly ServerDataCollections Data = LoadData();
    private static readonly GameObject Shared = new GameObject("SharedData");
    private static int nextId = 31400;

    private readonly Log log = new Log();
    private readonly ServerDatabaseManager database = new ServerDatabaseManager(null);
    private readonly InstanceGameManager game;
    private readonly uLink.NetworkView listener;
    private readonly List<GameObject> made = new List<GameObject>();

    public BattleRulesTests()
    {
        database.SetDataCollection(Data);
        LobbyPerson.SetServerDataCollection(Data);
        game = new InstanceGameManager(log, Data);
        game.InitGroup(new SubscribeManager.GroupInfo(GameType.Deathmatch, 1, "zone01", false, 0));
        new ServerBoosterManager(log, database, new AppConfig(), game);
        InstanceEvents.Init();
        GameTypeManager.intance = GameTypeManager.GetGameTypeManager(GameType.Deathmatch, log, game);
        GameStatistics.Instance.SetInstanceGameManager(game);
        listener = Make("Listener").AddComponent<uLink.NetworkView>();
        (Shared.GetComponent<SharedGameData>() ?? Shared.AddComponent<SharedGameData>()).Init(log, null, null, database, listener, game, new AppConfig(), null);
    }

    public void Dispose()
    {
        made.ForEach(UnityEngine.Object.DestroyImmediate);
        GameStatistics.Instance.SetInstanceGameManager(null);
    }

    // A hit deals the attacker's ammo damage less the victim's defence: a machine gun bullet's
    // 1000 stays 1000 on a bare head and becomes 950 under the helmet (Defence 5).
    [Fact]
    public void AHitDealsTheAmmoDamageLessTheVictimsDefence()
    {
        ServerPersonBehaviour gunner = Person(PersonType.Machinegunner, Vector3.zero);
        ServerPersonBehaviour bare = Person(PersonType.Sniper, Vector3.one);
        ServerPersonBehaviour helmeted = Person(PersonType.Sniper, Vector3.one, l => l.persons[PersonType.Sniper].HeadId = 1401);
        bare.OnAmmoHit(Vector3.forward, AmmoType.Bullet, false, Vector3.zero, gunner.View, 500f, 100, 1);
        helmeted.OnAmmoHit(Vector3.forward, AmmoType.Bullet, false, Vector3.zero, gunner.View, 500f, 100, 1);
        Assert.Equal(9000, bare.Health);
        Assert.Equal(9050, helmeted.Health);
    }

    // Distance rules per weapon: a rocket falls off over its DamageArea (500: 250 away gives 900);
    // a flame hit within half its DamageRange deals MaxDamage, beyond it MinDamage, scaled by
    // elapsed over the rate of fire (the upgrade's +5 range makes 501 near: 1000 * 50 / 100 = 500,
    // without it 800 * 50 / 100 = 400); a shotgun hit at 300 deals 20 % split among its victims.
    [Fact]
    public void RocketsFallOffFlamesReachWithTheUpgradeAndShotgunPelletsSplit()
    {
        ServerPersonBehaviour rocketeer = Person(PersonType.Rocketeer, Vector3.zero);
        ServerPersonBehaviour flamer = Person(PersonType.Flamethrower, Vector3.zero);
        ServerPersonBehaviour upgraded = Person(PersonType.Flamethrower, Vector3.zero, l => l.persons[PersonType.Flamethrower].WeaponUpgrade = 1);
        ServerPersonBehaviour shotgun = Person(PersonType.Shotgun, Vector3.zero);
        ServerPersonBehaviour[] victims = { Person(PersonType.Sniper, Vector3.one), Person(PersonType.Sniper, Vector3.one), Person(PersonType.Sniper, Vector3.one), Person(PersonType.Sniper, Vector3.one) };
        victims[0].OnAmmoHit(Vector3.forward, AmmoType.Rocket, true, Vector3.zero, rocketeer.View, 250f, 0, 1);
        victims[1].OnAmmoHit(Vector3.forward, AmmoType.Flame, false, Vector3.zero, flamer.View, 501f, 50, 1);
        victims[2].OnAmmoHit(Vector3.forward, AmmoType.Flame, false, Vector3.zero, upgraded.View, 501f, 50, 1);
        victims[3].OnAmmoHit(Vector3.forward, AmmoType.Shot, false, Vector3.zero, shotgun.View, 300f, 0, 3);
        Assert.Equal(new[] { 9100, 9600, 9500, 9934 }, Array.ConvertAll(victims, v => v.Health));
    }

    // Afterburn: a burning ammo's hit starts its afterburn 1.5 s after the last hit; it ticks its
    // MaxDamage (damage koeff 1 near) once a second for its Count and then ends.
    [Fact]
    public void AnAfterburnStartsAfterTheHitTicksEachSecondAndEnds()
    {
        ItemAmmo burning = new ItemAmmo(Node("<Ammo ItemId='1130' MinDamage='800' MaxDamage='1000' DamageType='fire'><Afterburn MinDamage='100' MaxDamage='300' Count='3'/></Ammo>"), Data.GetItemById);
        ServerPersonBehaviour flamer = Person(PersonType.Flamethrower, Vector3.zero, null, p => p.currentAmmo = burning);
        ServerPersonBehaviour victim = Person(PersonType.Sniper, Vector3.one);
        victim.OnAmmoHit(Vector3.forward, AmmoType.Flame, false, Vector3.zero, flamer.View, 100f, 100, 1);
        Assert.Equal(9000, victim.Health);
        Run(1f);
        Assert.Equal(9000, victim.Health);
        Run(1f);
        Assert.NotNull(victim.GetAfterburnEffect(AfterBurnSourceType.Ammo, -1));
        Assert.True(victim.Health < 9000);
        Run(5f);
        Assert.Equal(9000 - 3 * 300, victim.Health);
        Assert.Null(victim.GetAfterburnEffect(AfterBurnSourceType.Ammo, -1));
    }

    // Over-drawn ammo: a shooter whose spawned bullets exceed the magazine the instance gave it
    // (CheatVerifier.OnSpawnBullet counts them) hits no one any more.
    [Fact]
    public void AShooterWhoFiredMoreThanItsMagazineHitsNoOne()
    {
        ServerPersonBehaviour gunner = Person(PersonType.Machinegunner, new Vector3(10f, 0f, 0f));
        ServerPersonBehaviour victim = Person(PersonType.Sniper, Vector3.zero);
        for (int i = 0; i < gunner.weapon.MagazineCapacity; i++)
        {
            Fire(gunner);
        }
        HitTarget(victim, gunner, AmmoType.Bullet, new Vector3(10f, 0f, 0f), 10f);
        Assert.Equal(9000, victim.Health);
        Fire(gunner);
        HitTarget(victim, gunner, AmmoType.Bullet, new Vector3(10f, 0f, 0f), 10f);
        Assert.Equal(9000, victim.Health);
    }

    // Too-fast fire: three sniper shots within 0.3 s (mean gap 100 ms against a rate of 1500 ms)
    // make the next hit do no damage; the flamethrower is never checked for its rate.
    [Fact]
    public void ShotsFasterThanTheRateOfFireDoNoDamageExceptTheFlamethrowers()
    {
        ServerPersonBehaviour sniper = Person(PersonType.Sniper, Vector3.zero);
        ServerPersonBehaviour flamer = Person(PersonType.Flamethrower, Vector3.zero);
        ServerPersonBehaviour victim = Person(PersonType.Machinegunner, Vector3.one);
        for (int i = 0; i < 6; i++)
        {
            CheatVerifier.OnSpawnBullet(sniper.View.viewID);
            CheatVerifier.OnSpawnBullet(flamer.View.viewID);
            PlayerLoop.RunFrame(0.1f);
        }
        victim.OnAmmoHit(Vector3.forward, AmmoType.Bullet, false, Vector3.zero, sniper.View, 500f, 100, 1);
        Assert.Equal(10000, victim.Health);
        Assert.Contains(log.Lines, l => l.StartsWith("SpeedAmmoCheater"));
        victim.OnAmmoHit(Vector3.forward, AmmoType.Flame, false, Vector3.zero, flamer.View, 100f, 100, 1);
        Assert.Equal(9000, victim.Health);
    }

    // Distances (PersonDataReceiver.checkParams): a hit whose reported places stray 15 m or more
    // from the server's is refused, and a shotgun hit from farther than its reach
    // ((DamageArea + DamageRange + 400) / 100 = 19 m) is refused; a near one lands.
    [Fact]
    public void HitsFromWrongPlacesOrBeyondTheWeaponsReachAreRefused()
    {
        ServerPersonBehaviour shotgun = Person(PersonType.Shotgun, new Vector3(1.5f, 0f, 0f));
        ServerPersonBehaviour victim = Person(PersonType.Sniper, Vector3.zero);
        HitTarget(victim, shotgun, AmmoType.Shot, new Vector3(-14f, 0f, 0f), 14f);
        Assert.Equal(10000, victim.Health);
        shotgun.transform.position = new Vector3(25f, 0f, 0f);
        HitTarget(victim, shotgun, AmmoType.Shot, new Vector3(25f, 0f, 0f), 25f);
        Assert.Equal(10000, victim.Health);
        Assert.Contains(log.Lines, l => l.StartsWith("checkDistanceToTarget: Coordinates are wrong"));
        shotgun.transform.position = new Vector3(1.5f, 0f, 0f);
        HitTarget(victim, shotgun, AmmoType.Shot, new Vector3(1.5f, 0f, 0f), 1.5f);
        Assert.Equal(9000, victim.Health);
    }

    // Potions: a drink spends one potion and heals over time up to full health (30 % of 10000 at
    // 5 % a second); the same potion is refused for Duration + Cooldown (10 s), while the energy
    // potion keeps its own cooldown.
    [Fact]
    public void APotionHealsOverTimeAndIsRefusedDuringItsOwnCooldown()
    {
        ServerPersonBehaviour gunner = Person(PersonType.Machinegunner, Vector3.zero);
        LobbyLogin drinker = null;
        ServerPersonBehaviour victim = Person(PersonType.Sniper, Vector3.one, l =>
        {
            drinker = l;
            l.selectedHPElixir = 131;
            l.selectedEnergyElixir = 139;
            l.AddElixir(131, 3);
            l.AddElixir(139, 3);
        });
        victim.OnAmmoHit(Vector3.forward, AmmoType.Bullet, false, Vector3.zero, gunner.View, 500f, 100, 1);
        victim.OnPersonHealthBottle(PotionType.HealthPotion);
        victim.OnPersonHealthBottle(PotionType.Energy);
        Assert.Equal(new[] { 2, 2 }, new[] { drinker.elixirCount(131), drinker.elixirCount(139) });
        Run(3f);
        victim.OnPersonHealthBottle(PotionType.HealthPotion);
        Assert.Equal(2, drinker.elixirCount(131));
        Assert.InRange(victim.Health, 9001, 9999);
        Run(8f);
        Assert.Equal(10000, victim.Health);
        victim.OnPersonHealthBottle(PotionType.HealthPotion);
        Assert.Equal(1, drinker.elixirCount(131));
    }

    // Birds: a bird of a rank the player holds is spent and its hit deals the bird's damage
    // (DeathDamage 2000); asking for one not held marks a bird cheater, whose birds hurt no one.
    [Fact]
    public void ABirdHeldIsSpentAndHurtsAndOneNotHeldMakesABirdCheater()
    {
        LobbyPerson owner = null;
        ServerPersonBehaviour gunner = Person(PersonType.Machinegunner, Vector3.zero, l => (owner = l.persons[PersonType.Machinegunner]).AddBirds(0, 1));
        ServerPersonBehaviour victim = Person(PersonType.Sniper, Vector3.one);
        ItemBird bird = gunner.GetBirdInfo(0);
        Assert.True(owner.CheckAndRemoveBird(0));
        victim.OnBirdHit(AmmoType.Bird_Machinegunner, bird, Vector3.zero, gunner.View, -1, false);
        Assert.Equal(8000, victim.Health);
        Assert.False(owner.CheckAndRemoveBird(0));
        victim.OnBirdHit(AmmoType.Bird_Machinegunner, bird, Vector3.zero, gunner.View, -1, false);
        Assert.Equal(8000, victim.Health);
    }

    // Boosters: the instance spawns one at the level's point (laid out by the Init of the taker,
    // made in the frame the match started); a person standing there takes it (the booster goes),
    // gets its bonus (BadDamageBooster: his hits deal 4x) for its Duration (10 s), and then hits
    // as before.
    [Fact]
    public void ATakenBoosterGivesItsBonusForItsTime()
    {
        // Spawned at once (other tests parse remote configs into these shared settings).
        RemoteXmlConfig.EnabledBooster = true;
        RemoteXmlConfig.BoosterSpawnTime = 0;
        RemoteXmlConfig.BoosterLiveTime = 0;
        Vector3 point = new Vector3(5f, 0f, 5f);
        database.boosterPoints.Add(point);
        ServerPersonBehaviour taker = Person(PersonType.Machinegunner, point);
        taker.gameObject.AddComponent<BoxCollider>();
        Make("Bip001_pos_exp").transform.parent = taker.transform;
        ServerPersonBehaviour victim = Person(PersonType.Sniper, Vector3.one);
        PlayerLoop.RunFrame(0.25f);
        game.serverBoosterManager.Update();
        ServerBoosterBehaviour booster = UnityEngine.Object.FindObjectOfType<ServerBoosterBehaviour>();
        Assert.NotNull(booster);
        made.Add(booster.gameObject);
        Run(0.5f);
        Assert.True(booster == null);
        Assert.Equal(1, taker.GetElixirBonus(Stats.BadDamageBooster));
        victim.OnAmmoHit(Vector3.forward, AmmoType.Bullet, false, Vector3.zero, taker.View, 500f, 100, 1);
        Assert.Equal(6000, victim.Health);
        Run(10f);
        Assert.Equal(0, taker.GetElixirBonus(Stats.BadDamageBooster));
        victim.OnAmmoHit(Vector3.forward, AmmoType.Bullet, false, Vector3.zero, taker.View, 500f, 100, 1);
        Assert.Equal(5000, victim.Health);
    }

    // A login of the match enters the instance, and its person is made as the instance makes it;
    // the first in the frame its entry starts the match, before the booster manager's Update.
    private ServerPersonBehaviour Person(PersonType type, Vector3 at, Action<LobbyLogin> login = null, Action<LobbyPerson> armed = null)
    {
        int id = nextId++;
        LobbyLogin lobbyLogin = new LobbyLogin(false) { loginId = id, personType = type, quests = new LoginQuestCollection() };
        login?.Invoke(lobbyLogin);
        game.group.AddPerson(lobbyLogin, -1);
        uLink.NetworkPlayer player = new uLink.NetworkPlayer(id);
        game.OnLoginEnterGame(id, player);
        GameObject go = Make("Person" + id);
        go.transform.position = at;
        go.AddComponent<uLink.NetworkView>().SetViewID(new uLink.NetworkViewID(id), player);
        ServerPersonBehaviour spb = go.AddComponent<ServerPersonBehaviour>();
        spb.Init(log, database, listener, game);
        LobbyPerson person = lobbyLogin.persons[type];
        person.GetAmmoForBattle(Data, spb, spb.weapon.MagazineCapacity, out _, out _, out _, out _, out _);
        armed?.Invoke(person);
        return spb;
    }

    private static void Fire(ServerPersonBehaviour shooter)
    {
        CheatVerifier.OnSpawnBullet(shooter.View.viewID);
        PlayerLoop.RunFrame(0.25f);
    }

    // The client's OnHitTarget as the instance receives it on the victim's PersonDataReceiver (added
    // here only: on frames it moves a person to its streamed place, which these tests do not stream).
    private static void HitTarget(ServerPersonBehaviour victim, ServerPersonBehaviour attacker, AmmoType type, Vector3 killerPos, float distance)
    {
        typeof(PersonDataReceiver).GetMethod("OnHitTarget", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Invoke(victim.GetComponent<PersonDataReceiver>() ?? victim.gameObject.AddComponent<PersonDataReceiver>(), new object[] { Vector3.forward, type, attacker.View.viewID, distance, 0.1f, 1, killerPos, victim.transform.position, 1, string.Empty });
    }

    private static void Run(float seconds)
    {
        for (float t = 0f; t < seconds; t += 0.25f)
        {
            PlayerLoop.RunFrame(0.25f);
        }
    }

    private GameObject Make(string name)
    {
        GameObject go = new GameObject(name);
        made.Add(go);
        return go;
    }

    private static XmlNode Node(string xml)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(xml);
        return doc.DocumentElement;
    }

    // The shipped data, with the booster's bonus an ItemBonuses entry would give it.
    private static ServerDataCollections LoadData()
    {
        AppConfig cfg = new AppConfig();
        ServerDataCollections data = new ServerDataCollections(cfg, new GameEventManager());
        data.Load(new ResourceManager(null, null, cfg, null), new PathBuilder(cfg).GetShooterXml(), null, null);
        data.GetBoosterById(1).AddBonus(0, Stats.BadDamageBooster, 1);
        return data;
    }

    private class Log : ILogger
    {
        public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();
        public override void Init() { }
        public override void Send(string message) { Lines.Enqueue(message); }
        public override void Send(string message, ErrorLevel level) { Lines.Enqueue(message); }
        public override void Send(string title, string message, ErrorLevel level) { Lines.Enqueue(title + message); }
        public override void AddExtra(string title, string value) { }
        public override void AddTag(string title, string value) { }
    }
}
