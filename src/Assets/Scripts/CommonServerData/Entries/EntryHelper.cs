/*
 * Translates configuration strings, mostly XML attribute names and values, into the game's enum
 * types through static lookup tables and switch statements. Every lookup falls back to a default
 * member instead of failing when the text is unknown, and the default differs per method (None,
 * FlakJacket, Projectile, Any, Easy, Shop, Head). The achievement, reward, free-button, item,
 * damage and person lookups lower-case the input first. The bonus and indicator tables and the
 * game, quest, bool, event, filter and accessory switches compare the text exactly.
 * GetBonus(XmlNode) builds on GetBonus(string) to pull every recognised stat attribute out of one
 * XML element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Assets.Scripts.CommonServerData.Entries
{
class EntryHelper
{
    #region Переменные

    /// <summary>
    /// Keys are matched case-sensitively with the XML attribute names. "Regeneration" is another
    /// name of RegenerationBooster.
    /// </summary>
    private static Dictionary<string, Stats> bonuses = new Dictionary<string, Stats> 
	{
		{ "MaxHP",              Stats.MaxHP              },
		{ "ReloadTime",         Stats.ReloadTime         },
		{ "CriticalChance",     Stats.CriticalChance     },
		{ "CriticalDamage",     Stats.CriticalDamage     },
		{ "KickdownChance",     Stats.KickdownChance     },
		{ "RunSpeed",           Stats.RunSpeed           },
		{ "JumpSpeed",          Stats.JumpSpeed          },
		{ "MagazineCapacity",   Stats.MagazineCapacity   },
		{ "RateOfFire",         Stats.RateOfFire         },
		{ "DamageArea",         Stats.DamageArea         },
		{ "DamageRange",        Stats.DamageRange        },
		{ "Defence",            Stats.Defence            },   
        { "XPforKill",          Stats.XPforKill          },
		{ "ProjectileDefence",  Stats.ProjectileDefence  },
        { "ExplosiveDefence" ,  Stats.ExplosiveDefence   },
		{ "FireDefence",        Stats.FireDefence        },
		{ "PlasmaDefence",      Stats.PlasmaDefence      },
        //бустеры
        { "AdrenalinBooster",   Stats.AdrenalinBooster   }, 
        { "RegenerationBooster",Stats.RegenerationBooster}, 
        { "CrankBooster",       Stats.CrankBooster       }, 
        { "BadDamageBooster",    Stats.BadDamageBooster   }, 
        { "DrainBooster",       Stats.DrainBooster       }, 
        { "ReflectionBooster",  Stats.ReflectionBooster  }, 
        { "SpeedBooster",       Stats.SpeedBooster       }, 
        { "CriticalBooster",    Stats.CriticalBooster    }, 
        { "HologramBooster",    Stats.HologramBooster    }, 
        { "MultiPadBooster",    Stats.MultiPadBooster    }, 
        { "InsanityBooster",    Stats.InsanityBooster    }, 

        { "Regeneration",       Stats.RegenerationBooster}, 

        { "BoosterDuration",    Stats.BoosterDuration    }, 

        { "AllXP",              Stats.AllXP              }, 
        { "WeaponCooldown",     Stats.WeaponCooldown     },
        { "ElectroStun",        Stats.ElectroStun        },
        { "MaxHPPercent" ,      Stats.MaxHPPercent       } 
	};

    /// <summary>
    /// Indicator names are matched with exact case, and GetIndicator maps any name that is not
    /// listed here to FlakJacket.
    /// </summary>
    private static Dictionary<string, IndicatorType> indicators = new Dictionary<string, IndicatorType> {
        { "AdrenalinJet", IndicatorType.AdrenalinJet},
		{ "EpoJet", IndicatorType.EpoJet},
		{ "FocusJet", IndicatorType.FocusJet},
		{ "NanoCoatingJet", IndicatorType.NanoCoatingJet},
		{ "FirstAidKit", IndicatorType.FirstAidKit},
		{ "Maximizer", IndicatorType.Maximizer},
		{ "FlakJacket", IndicatorType.FlakJacket},
        { "HealthBottle", IndicatorType.HealthBottle },
    };

    /// <summary>
    /// Keys are lower-case because GetFreeButtonType lower-cases its input before the lookup, so
    /// "Friends" and "FRIENDS" both resolve to Friends. A key added here with an upper-case letter
    /// could never be matched.
    /// </summary>
    private static Dictionary<string, FreeButtonType> freeButtonType = new Dictionary<string, FreeButtonType>
    {
        { "none", FreeButtonType.None},
        { "friends", FreeButtonType.Friends},
        { "gifts", FreeButtonType.Gifts},
        { "like", FreeButtonType.Like},
        { "gamegroup", FreeButtonType.GameGroup},
        { "freeemeralds", FreeButtonType.FreeEmeralds },
        { "advertisement", FreeButtonType.Advertisement},
    };

    /// <summary>
    /// Read through GetRewardType after lower-casing. "none" and any unknown text both give
    /// RewardType.None, while "empty" maps to its own member, Empty.
    /// </summary>
    private static Dictionary<string, RewardType> reward_types = new Dictionary<string, RewardType>
    {
        // тип без награды, просто выпал из-за вероятности
        {"none",  RewardType.None},
        {"diamonds", RewardType.Diamonds},
        {"gold", RewardType.Gold},
        {"item", RewardType.Item},
        {"empty", RewardType.Empty}
    };

    /// <summary>
    /// All keys must stay lower-case to be reachable, because GetAchType lower-cases the text
    /// first. Spellings such as "raiting1" are the literal strings the data has to contain.
    /// </summary>
    private static Dictionary<string, AchievementType> achievement_types = new Dictionary<string, AchievementType>
    {
        {"firstblood", AchievementType.FirstBlood},
        {"battlesense", AchievementType.BattleSense},
        {"multikill", AchievementType.MultiKill},
        {"killwithoutdying", AchievementType.KillWithoutDying},
        {"killsameplayer", AchievementType.KillSamePlayer},
        {"diewithoutkill", AchievementType.DieWithoutKill},
        {"revenge", AchievementType.Revenge},
        {"killwithlastshot", AchievementType.KillWithLastShot},
        {"luckybastard", AchievementType.LuckyBastard},
        {"killwithbirds", AchievementType.KillWithBirds},
        {"useweapon", AchievementType.UseWeapon},
        {"killpersonwithsametype", AchievementType.KillPersonWithSameType},
        {"firstvictory", AchievementType.FirstVictory},
        {"raiting1", AchievementType.Raiting1},
        {"raiting2", AchievementType.Raiting2},
        {"raiting3", AchievementType.Raiting3},
        {"raiting4", AchievementType.Raiting4},
        {"raiting5", AchievementType.Raiting5},
        {"raiting6", AchievementType.Raiting6},
        {"killpersonfromanotherguild", AchievementType.KillPersonFromAnotherGuild},
        {"killpersonfromanotherguildinmatch", AchievementType.KillPersonFromAnotherGuildInMatch},
        {"victoryguildwar", AchievementType.VictoryGuildWar},
        {"guildrating1", AchievementType.GuildRating1},
        {"guildrating2", AchievementType.GuildRating2},
        {"guildrating3", AchievementType.GuildRating3},
        {"guildrating4", AchievementType.GuildRating4},

    };

    #endregion /* Переменные */

    #region Методы

    /// <summary>
    /// Exact-case lookup: "MaxHP" gives Stats.MaxHP, but "maxhp" gives Stats.None. Both
    /// "Regeneration" and "RegenerationBooster" give Stats.RegenerationBooster. A null text makes
    /// ContainsKey throw ArgumentNullException.
    /// </summary>
    public static Stats GetBonus(string text)
    {
        return bonuses.ContainsKey( text ) ? bonuses[ text ] : Stats.None;
    }
    
    /// <summary>
    /// The fallback is FlakJacket rather than a none value, so a misspelled indicator name becomes
    /// FlakJacket with no error.
    /// </summary>
    public static IndicatorType GetIndicator(string text)
    {
        if (indicators.ContainsKey(text))
            return indicators[text];
        return IndicatorType.FlakJacket;
    }

    /// <summary>
    /// text must not be null, since ToLower is called on it. "FirstBlood" becomes "firstblood" and
    /// maps to FirstBlood, and anything not in the table gives AchievementType.None.
    /// </summary>
    public static AchievementType GetAchType(string text)
    {
        string strongly_text = text.ToLower();
        if (achievement_types.ContainsKey(strongly_text))
            return achievement_types[strongly_text];
        return AchievementType.None;
    }

    /// <summary>
    /// Case-insensitive: "Gold" and "gold" both give RewardType.Gold.
    /// </summary>
    public static RewardType GetRewardType(string text)
    { 
        string strongly_text = text.ToLower();
        if (reward_types.ContainsKey(strongly_text) )
            return reward_types[strongly_text];
        return RewardType.None;
    }

    /// <summary>
    /// Unknown text and "none" both give FreeButtonType.None.
    /// </summary>
    public static FreeButtonType GetFreeButtonType(string text)
    {
        string strongly_text = text.ToLower();
        if (freeButtonType.ContainsKey(strongly_text))
            return freeButtonType[strongly_text];
        return FreeButtonType.None;
    }
    
    /// <summary>
    /// Case-insensitive through lowering: "GoldPack" and "goldpack" both give ItemType.GoldPack.
    /// Unmatched names give ItemType.None.
    /// </summary>
    public static ItemType GetItemType(string text)
    {
        switch ( text.ToLower() )
        {
        case "weapon": return ItemType.Weapon;
        case "wear": return ItemType.Wear;
        case "ammo": return ItemType.Ammo;
        case "secondammo": return ItemType.SecondAmmo;
        case "elixir": return ItemType.Elixir;
        case "weaponupgrade": return ItemType.WeaponUpgrade;
        case "equip": return ItemType.Equip;
        case "itempack": return ItemType.ItemPack;
        case "goldpack": return ItemType.GoldPack;
        case "diamondpack": return ItemType.DiamondPack;
        case "premium": return ItemType.Premium;
        case "freeresurrect": return ItemType.FreeResurrect;
        case "minigameslot": return ItemType.MiniGameSlot;
		case "tournamentticket": return ItemType.TournamentTicket;
		case "guild": return ItemType.Guild;
        case "medal": return ItemType.Medal;
        case "accessory": return ItemType.Accessory;
        }
        return ItemType.None;
    }

    /// <summary>
    /// Unknown or misspelled damage types default to Projectile, so the result cannot be told apart
    /// from an explicit "projectile".
    /// </summary>
    public static DamageType GetDamageType(string text)
    {
        switch ( text.ToLower() )
        {
        case "projectile" : return DamageType.Projectile;
        case "fire" : return DamageType.Fire;
        case "plasma" : return DamageType.Plasma;
        case "electro" : return DamageType.Electro;
        case "poison" : return DamageType.Poison;
        }
        return DamageType.Projectile;
    }

    /// <summary>
    /// Maps weapon names to person types, for example "rocketlauncher" gives Rocketeer. Any other
    /// text, including an empty string, gives PersonType.Any.
    /// </summary>
    internal static PersonType GetPersonType(string text)
    {
        switch (text.ToLower())
        {
            case "machinegun": return PersonType.Machinegunner;
            case "rocketlauncher": return PersonType.Rocketeer;
            case "flamethrower": return PersonType.Flamethrower;
            case "plasmagun": return PersonType.Plasmagun;
            case "shotgun": return PersonType.Shotgun;
            case "sniper": return PersonType.Sniper;
            default: return PersonType.Any;
        }
    }

    /// <summary>
    /// This is an iterator method, so nothing runs until the caller starts enumerating, not even
    /// the null check. Each attribute whose name is a bonus key and whose value parses as an int
    /// yields one pair, in attribute order. Other attributes are skipped. Example: MaxHP="50"
    /// Name="x" Regeneration="abc" RunSpeed="-5" yields (MaxHP, 50) and (RunSpeed, -5). Two keys
    /// map to RegenerationBooster, so an element that carries both can yield that stat twice.
    /// </summary>
    internal static IEnumerable<KeyValuePair<Stats, int>> GetBonus(XmlNode node)
    {
        if (node == null || node.Attributes == null)
            yield break;

        foreach (XmlAttribute attr in node.Attributes)
        {
            Stats stat = GetBonus(attr.Name);
            int value;
            // int.TryParse rejects fractions such as "1.5" and values outside the int range. Such
            // an attribute is dropped, and the rest of the node is still read.
            if (stat != Stats.None && int.TryParse(attr.Value, out value))
                yield return new KeyValuePair<Stats, int>(stat, value);
        }
    }

    /// <summary>
    /// Compares the raw string, so callers must pass lower-case text: "Deathmatch" gives
    /// GameType.None.
    /// </summary>
    internal static GameType GetGameType(string str)
    {
        switch (str)
        {
            case "deathmatch": return GameType.Deathmatch;
			case "teammode": return GameType.TeamMode;
			case "guildmode": return GameType.GuildMode;
			case "tournament": return GameType.Tournament;
            case "duelmode": return GameType.DuelMode;
            case "survival": return GameType.Survival;
            default: return GameType.None;
        }
    }

    /// <summary>
    /// Exact match, and unknown text defaults to Easy rather than to a none value.
    /// </summary>
    internal static QuestType GeQuestType(string str)
    {
        switch (str)
        {
            case "easy": return QuestType.Easy;
            case "hard": return QuestType.Hard;
			case "impossible": return QuestType.Impossible;
            case "survivle": return QuestType.Survivle;
            default: return QuestType.Easy;
        }

    }

    /// <summary>
    /// Only "true" and "false" give a definite value. Everything else, including "True", maps to
    /// Null.
    /// </summary>
    internal static BoolOrNull GeBoolOrNull(string str)
    {
        switch (str)
        {
            case "true": return BoolOrNull.True;
            case "false": return BoolOrNull.False;
            case "null": return BoolOrNull.Null;
            default: return BoolOrNull.Null;
        }

    }
    /// <summary>
    /// Exact match. GameEvent lower-cases the attribute before calling this, so "EnterGame" in its
    /// XML still reaches EnterGame.
    /// </summary>
    internal static GameEventType GetGameEventType(string str)
    {
        switch (str)
        {
            case "entergame": return GameEventType.EnterGame;
            case "learnskill": return GameEventType.LearnSkill;
            default: return GameEventType.None;
        }
    }

    /// <summary>
    /// Both "shop" and any unknown text give Shop.
    /// </summary>
    internal static FilterType GetFilterType(string text)
    {
        switch (text)
        {
            case "shop": return FilterType.Shop;
            case "accessory": return FilterType.Accessory;
            default: return FilterType.Shop;
        }
    }

    /// <summary>
    /// Every input returns Head, because the switch holds only that one case.
    /// </summary>
    internal static AccessoryType GetAccessoryType(string text)
    {
        switch (text)
        {
            case "head": return AccessoryType.Head;
            default:return AccessoryType.Head;
        }
    }
    #endregion /* Методы */
}
}
