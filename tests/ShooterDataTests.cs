/*
 * Loads the shipped shooter data through ServerDataCollections and checks that the entries the
 * lobby relies on exist, then checks how item bonus attributes map to stats.
 */
using System.Collections.Generic;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using Xunit;

public class ShooterDataTests
{
    [Fact]
    public void ShippedShooterDataLoadsAsTheLobbyLoadsIt()
    {
        // The build copies src/Assets/Resources to Assets/Resources beside the test assembly, where
        // the engine stand-in's Resources.Load looks.
        AppConfig cfg = new AppConfig();
        ServerDataCollections data = new ServerDataCollections(cfg, new GameEventManager());
        // Only the success callback sets this, so the assert after Load requires that the callback
        // has already run by the time Load returns.
        bool ready = false;
        data.Load(new ResourceManager(null, null, cfg, null), new PathBuilder(cfg).GetShooterXml(),
            (s, e) => ready = true, (s, e) => Assert.Fail("cfg/shooter did not load"));
        Assert.True(ready);

        // Each person type numbered 1 to 6 must have a weapon, base ammo and bird info for 0.
        for (int i = 1; i <= 6; i++)
        {
            PersonType type = (PersonType)i;
            Assert.NotNull(data.GetWeaponByPersonType(type));
            Assert.NotNull(data.GetBaseAmmoForPerson(type));
            Assert.NotNull(data.GetBirdInfo(type, 0));
        }
        Assert.Contains(data.GetShopFilters().Items, f => f.Name == "Ammo");
        Assert.Contains(data.GetShopFilters().Items, f => f.Name == "Elixir");
        Assert.IsType<ItemPayGuildTax>(data.GetItemById(321));
        Assert.IsType<ItemOffer>(data.GetItemById(322));
        Assert.True(data.ResurrectItemId > 0);
        Assert.IsType<ItemElixir>(data.GetItemById(data.DefaultHPElixir));
        // Survival has one level: a new session after the old one keeps it.
        Assert.Equal("zone01", data.GetRandomLevel2(GameType.Survival, "zone01"));
    }

    [Fact]
    public void BonusAttributesAreReadAsTheirStats()
    {
        System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
        doc.LoadXml("<ItemBonus ItemId=\"131\" UpgradeLevel=\"0\" Regeneration=\"5\" ReflectionBooster=\"1\"/>");
        // Regeneration is read as RegenerationBooster, while ItemId and UpgradeLevel give no pair;
        // Assert.Equal also checks the order of the pairs.
        Assert.Equal(new[] { new KeyValuePair<Stats, int>(Stats.RegenerationBooster, 5), new KeyValuePair<Stats, int>(Stats.ReflectionBooster, 1) },
            EntryHelper.GetBonus(doc.DocumentElement));
    }
}
