/*
 * Packs the player's selected consumables and equipment, price points and login lists into network
 * records, and converts them to and from a uLink BitStream. BagIcons holds five id and count
 * pairs. They are filled either from a lobby login plus server item data, or from values already
 * decoded. PricePointInfos maps a price type to a price id and its xml text. LoginsInfoData holds
 * login entries built from a BitStream or from a socket command. Each type's Serialize and
 * DeSerialize must write and read the same fields in the same order, because the stream carries no
 * field names.
 */
using System;
using System.Collections.Generic;
using uLink;

internal class BagIcons
{
    /// <summary>
    /// Every id and count starts at -1, and the parameterless constructor keeps these values.
    /// </summary>
    public int PrimaryAmmoId = -1;
    public int PrimaryAmmoCount = -1;
    public int SecondaryAmmoId = -1;
    public int SecondaryAmmoCount = -1;
    public int HealthPotionId = -1;
    public int HealthPotionCount = -1;
    public int EnergyPotionId = -1;
    public int EnergyPotionCount = -1;
    public int EquipmentId = -1;
    public int EquipmentCount = -1;

    public BagIcons() { }

    public BagIcons(int primaryAmmoId, int primaryAmmoCount, int secondaryAmmoId, int secondaryAmmoCount,
                    int healthPotionId, int healthPotionCount, int energyPotionId, int energyPotionCount,
                    int equipmentId, int equipmentCount)
    {
        PrimaryAmmoId = primaryAmmoId;
        PrimaryAmmoCount = primaryAmmoCount;
        SecondaryAmmoId = secondaryAmmoId;
        SecondaryAmmoCount = secondaryAmmoCount;
        HealthPotionId = healthPotionId;
        HealthPotionCount = healthPotionCount;
        EnergyPotionId = energyPotionId;
        EnergyPotionCount = energyPotionCount;
        EquipmentId = equipmentId;
        EquipmentCount = equipmentCount;
    }

    /// <summary>
    /// Reads the current selections from the login's person and from the login itself. Primary ammo
    /// gets count -1 when the server data lists its id as an ItemAmmo that IsFree for this login.
    /// Otherwise, including when the id is not an ItemAmmo, it takes the person's stored ammo
    /// count.
    /// </summary>
    public BagIcons(LobbyLogin login, Assets.Scripts.CommonServerData.ServerDataCollections sdb)
    {
        LobbyPerson person = login.Person;
        PrimaryAmmoId = person.selectedAmmoId;
        Assets.Scripts.CommonServerData.Entries.ItemAmmo ammo = sdb.GetItemById(PrimaryAmmoId) as Assets.Scripts.CommonServerData.Entries.ItemAmmo;
        PrimaryAmmoCount = ammo != null && ammo.IsFree(login) ? -1 : person.GetAmmoCount(PrimaryAmmoId);

        int selectedBird = person.selectedBirdsRank;
        Assets.Scripts.CommonServerData.Entries.ItemBird birdInfo = sdb.GetBirdInfo(login.personType, selectedBird);
        // When no bird entry matches the person type and selected rank, the id becomes -1, but the
        // count is still read from the person for that rank.
        SecondaryAmmoId = birdInfo != null ? birdInfo.ItemId : -1;
        SecondaryAmmoCount = person.GetBirdCount(selectedBird);

        HealthPotionId = login.selectedHPElixir;
        HealthPotionCount = login.elixirCount(login.selectedHPElixir);

        EnergyPotionId = login.selectedEnergyElixir;
        EnergyPotionCount = login.elixirCount(login.selectedEnergyElixir);

        EquipmentId = login.selectedEquipId;
        EquipmentCount = login.EquipCount(login.selectedEquipId);
    }

    /// <summary>
    /// Writes the ten ints in field declaration order, each pair as id then count. DeSerialize
    /// reads them back in this exact order and hands them to the ten-argument constructor in its
    /// parameter order, so reordering any one of the three scrambles the fields.
    /// </summary>
    public static void Serialize(BitStream stream, object value, params object[] codecOptions)
    {
        BagIcons icons = (BagIcons)value;

        stream.Write<int>(icons.PrimaryAmmoId);
        stream.Write<int>(icons.PrimaryAmmoCount);
        stream.Write<int>(icons.SecondaryAmmoId);
        stream.Write<int>(icons.SecondaryAmmoCount);
        stream.Write<int>(icons.HealthPotionId);
        stream.Write<int>(icons.HealthPotionCount);
        stream.Write<int>(icons.EnergyPotionId);
        stream.Write<int>(icons.EnergyPotionCount);
        stream.Write<int>(icons.EquipmentId);
        stream.Write<int>(icons.EquipmentCount);
    }

    public static object DeSerialize(BitStream stream, params object[] codecOptions)
    {
        int primaryAmmoId = stream.Read<int>();
        int primaryAmmoCount = stream.Read<int>();
        int secondaryAmmoId = stream.Read<int>();
        int secondaryAmmoCount = stream.Read<int>();
        int healthPotionId = stream.Read<int>();
        int healthPotionCount = stream.Read<int>();
        int energyPotionId = stream.Read<int>();
        int energyPotionCount = stream.Read<int>();
        int equipmentId = stream.Read<int>();
        int equipmentCount = stream.Read<int>();
        return new BagIcons(primaryAmmoId, primaryAmmoCount, secondaryAmmoId, secondaryAmmoCount, healthPotionId, healthPotionCount, energyPotionId, energyPotionCount, equipmentId, equipmentCount);
    }

    public override string ToString()
    {
        // Joins all ten values with single spaces in serialization order; a free primary ammo with
        // id 5 makes the text start with "5 -1".
        return PrimaryAmmoId.ToString() + " " + PrimaryAmmoCount.ToString() + " " + SecondaryAmmoId.ToString() + " " + SecondaryAmmoCount.ToString() + " " +
               HealthPotionId.ToString() + " " + HealthPotionCount.ToString() + " " + EnergyPotionId.ToString() + " " + EnergyPotionCount.ToString() + " " +
               EquipmentId.ToString() + " " + EquipmentCount.ToString();
    }
}


/// <summary>
/// Maps a price type string to a pair of price id and xml text.
/// </summary>
internal class PricePointInfos
{
    public Dictionary<string, KeyValuePair<int, string> > pricePoints = new Dictionary<string, KeyValuePair<int, string> >();

    public PricePointInfos()
    {

    }

    internal void Add(string priceType, string xml, int priceId)
    {
        // Assigning through the indexer replaces any earlier entry for the same price type, so
        // each type keeps only its last id and xml.
        pricePoints[priceType] = new KeyValuePair<int, string>(priceId, xml);
    }

    public static void Serialize(BitStream stream, object value, params object[] codecOptions)
    {
        PricePointInfos pricePoints = (PricePointInfos)value;
        int count = pricePoints.pricePoints.Count;
        // Wire layout is an int count, then for each entry the type string, the price id and the
        // xml string. Entries go out in dictionary enumeration order, which the reader does not
        // rely on.
        stream.Write<int>(count);

        foreach (KeyValuePair<string, KeyValuePair<int, string> > num in pricePoints.pricePoints)
        {
            stream.Write<string>(num.Key);
            stream.Write<int>(num.Value.Key);
            stream.Write<string>(num.Value.Value);
        }
    }

    public static object DeSerialize(BitStream stream, params object[] codecOptions)
    {
        int count = stream.Read<int>();
        PricePointInfos pricePoints = new PricePointInfos();

        // If the stream repeats a type, Add keeps the later entry, so the result can hold fewer
        // entries than count.
        for (int i = 0; i < count; i++)
        {
            string type = stream.Read<string>();
            int priceId = stream.Read<int>();
            string xml = stream.Read<string>();
            pricePoints.Add(type, xml, priceId);
        }

        return pricePoints;
    }
}


internal class LoginInfoData
{
    public int loginId;
    public string loginName;
    public bool loginOnline;
    public int loginLevel;

    public LoginInfoData()
    {

    }
}


class LoginsInfoData
{
    public List<LoginInfoData> logins = new List<LoginInfoData>();

    /// <summary>
    /// Reads an int count, then for each login its id, name, level and online flag. This order
    /// differs from the field declarations and must match Serialize and the socket-command
    /// constructor.
    /// </summary>
    public LoginsInfoData(BitStream stream)
    {
        int count = stream.Read<int>();

        for (int i = 0; i < count; i++)
        {
            LoginInfoData info = new LoginInfoData();
            info.loginId = stream.Read<int>();
            info.loginName = stream.Read<string>();
            info.loginLevel = stream.Read<int>();
            info.loginOnline = stream.Read<bool>();

            logins.Add(info);
        }
    }

    /// <summary>
    /// Reads the same sequence as the BitStream constructor, taking the values from the socket
    /// command one after another.
    /// </summary>
    public LoginsInfoData(Jalvivio.Utils.Sockets.ISocketCommand command)
    {
        int count = command.NextAsInteger();

        for (int i = 0; i < count; i++)
        {
            LoginInfoData info = new LoginInfoData();
            info.loginId = command.NextAsInteger();
            info.loginName = command.NextAsString();
            info.loginLevel = command.NextAsInteger();
            info.loginOnline = command.NextAsBoolean();

            logins.Add(info);
        }
    }

    public static void Serialize(BitStream stream, object value, params object[] codecOptions)
    {
        LoginsInfoData data = (LoginsInfoData)value;

        stream.Write<int>(data.logins.Count);

        for (int i = 0; i < data.logins.Count; i++)
        {
            LoginInfoData info = data.logins[i];
            stream.Write<int>(info.loginId);
            stream.Write<string>(info.loginName);
            stream.Write<int>(info.loginLevel);
            stream.Write<bool>(info.loginOnline);
        }
    }

    /// <summary>
    /// Delegates to the BitStream constructor so the read order is defined in one place.
    /// </summary>
    public static object DeSerialize(BitStream stream, params object[] codecOptions)
    {
        return new LoginsInfoData(stream);
    }
}
