/*
 * Describes one reward (item, icon, count, type and title ids) and moves it between XML, a uLink
 * bit stream and JSON. The stream form is five ints in a fixed order that the stream constructor
 * reads back, and the static Serialize and DeSerialize wrap this in a (stream, value, options)
 * signature. GetShopItem turns the reward into a shop item for a login the first time it is called
 * and caches the result.
 */
using System.Collections.Generic;
using System.Xml;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using Assets.Scripts.Utils.Common;
using Jboy;
using uLink;

internal class Reward
{
    public int ItemId;
    public int IconId;
    public int Count;
    public RewardType Type;
    public int TitleId;
    internal ShopItem shopItem;
    private static Dictionary<string, int> sg;   

    public Reward(RewardType type, int titleId, int count, int itemId, int iconId)
    {
        this.ItemId = itemId;
        this.IconId = iconId;
        this.Count = count;
        this.Type = type;
        this.TitleId = titleId;
    }

    public Reward(XmlNode node)
    {
        // IconId defaults to ItemId and differs only when an IconId attribute is present; a
        // missing ItemId gives -1 for both.
        this.IconId = ItemId = XmlUtils.getInt(node, "ItemId",-1);
        this.IconId = XmlUtils.getInt(node, "IconId", IconId);
        this.Count = XmlUtils.getInt(node, "Count", -1);
        // The type name is lowercased before it is matched.
        this.Type = EntryHelper.GetRewardType(XmlUtils.getString(node, "Type", string.Empty).ToLower());
        this.TitleId = XmlUtils.getInt(node, "TitleId", -1);
    }

    /// <summary>
    /// Reads the five ints in the same order Serialize writes them: item, icon, count, type, title.
    /// </summary>
    public Reward(BitStream stream)
    {
        this.ItemId = stream.Read<int>();
        this.IconId = stream.Read<int>();
        this.Count = stream.Read<int>();
        this.Type = (RewardType)stream.Read<int>();
        this.TitleId = stream.Read<int>();
    }

    /// <summary>
    /// Fields that are absent keep their default of 0. Because ItemId also sets IconId, an IconId
    /// property takes effect only when it comes after ItemId.
    /// </summary>
    public Reward(JsonReader reader)
    {
        reader.ReadObjectStart();
        string str;
        while (reader.TryReadPropertyName(out str))
        {
            switch (str)
            {
                case "ItemId":
                    IconId = this.ItemId = (int)reader.ReadNumber();
                    break;
                case "IconId":
                    IconId = (int)reader.ReadNumber();
                    break;
                case "Count":
                    this.Count = (int)reader.ReadNumber();
                    break;
                case "Type":
                    this.Type = (RewardType)(int)reader.ReadNumber();
                    break;
                case "TitleId":
                    this.TitleId = (int)reader.ReadNumber();
                    break;
            }
        }
        reader.ReadObjectEnd();
    }

    internal void Serialize(BitStream stream)
    {
        stream.Write<int>(ItemId);         
        stream.Write<int>(IconId);
        stream.Write<int>(Count);
        stream.Write<int>((int)Type);
        stream.Write<int>(TitleId);
    }

    public static void Serialize(BitStream stream, object value, params object[] codecOptions)
    {
        Reward reward = (Reward)value;
        reward.Serialize(stream);
    }

    public static object DeSerialize(BitStream stream, params object[] codecOptions)
    {
        return new Reward(stream);
    }

    /// <summary>
    /// Writes a property named Reward holding the object, so it must be called while an enclosing
    /// JSON object is open.
    /// </summary>
    internal void JsonSerialize(JsonWriter writer)
    {
        writer.WritePropertyName("Reward");
        writer.WriteObjectStart();
        {
            writer.WritePropertyName("ItemId");
            writer.WriteNumber(this.ItemId);
            writer.WritePropertyName("IconId");
            writer.WriteNumber(this.IconId);            
            writer.WritePropertyName("Count");
            writer.WriteNumber(this.Count);
            writer.WritePropertyName("Type");
            writer.WriteNumber((int)this.Type);
            writer.WritePropertyName("TitleId");
            writer.WriteNumber(this.TitleId);
        }
        writer.WriteObjectEnd();
    }

    internal ShopItem GetShopItem(ServerDataCollections sdc, LobbyLogin login)
    {
        // The shop item is built once and reused on later calls, even for a different login.
        if (shopItem == null)
        {
            Item tempItem = null;
            // Gold and Diamonds map to fixed item ids instead of ItemId; a type other than the
            // four listed returns null and caches nothing.
            switch (Type)
            {
                case RewardType.Item:
                    tempItem = sdc.GetItemById(ItemId);                                        
                    break;
                case RewardType.Gold:
                    tempItem = sdc.GetItemById(311);
                    break;
                case RewardType.Diamonds:
                    tempItem = sdc.GetItemById(312);
                    break;
                case RewardType.Empty:
                    tempItem = sdc.GetItemById(ItemId);
                    break;
                default:
                    return null;
            }
            {
                // The same timestamp is passed to both the promotion check and the shop item
                // lookup.
                var temp = System.DateTime.Now;
                sdc.CheckPromotion(temp);
                shopItem = tempItem.GetShopItem(login, 1, temp);
                tempItem.ResetShopItem();
            }
            // Replaces the shop item's count with the reward's count.
            shopItem.Count = Count;            
        }
        return shopItem;
    }
}
