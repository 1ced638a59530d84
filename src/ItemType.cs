/// <summary>
/// Kinds of shop items, read from the item XML by name (EntryHelper.GetItemType). Item, Gold and
/// Gems are the kinds of prize a minigame slot shows (MinigameForm).
/// </summary>
public enum ItemType
{
    None = 0,
    Weapon,
    Wear,
    Ammo,
    SecondAmmo,
    Elixir,
    WeaponUpgrade,
    Equip,
    ItemPack,
    GoldPack,
    DiamondPack,
    Premium,
    FreeResurrect,
    MiniGameSlot,
    TournamentTicket,
    Guild,
    Medal,
    Accessory,
    Item,
    Gold,
    Gems,
}
