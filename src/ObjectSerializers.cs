/*
 * Each data type here pairs a static Serialize with a DeSerialize that write and read its fields
 * over a uLink BitStream in one fixed order, so a reader must consume exactly the sequence its
 * writer produced. Collection types write an int count and then pass each element to that element
 * type's own Serialize. Their DeSerialize reads the count and runs the element reader that many
 * times. Enums travel as ints and are cast back on read. Some types also build their contents from
 * lobby state: FilterInfos computes filter signs, DORRENIXFriendList gathers online friends, and
 * FriendGuildInfo merges login and guild records and then derives a guild status.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using uLink;

/// <summary>
/// Holds a list of shop items together with the person and filter ids it was built for.
/// </summary>
class ShopItems
{
	public List<ShopItem> Items = new List<ShopItem>();
	public int PersonId = -1;
	public int FilterId = -1;

	public ShopItems(int personId, int filterId)
	{
		PersonId = personId;
		FilterId = filterId;
	}

	/// <summary>
	/// Keeps the caller's list object itself, so later changes to that list show up in Items.
	/// PersonId and FilterId stay at -1.
	/// </summary>
	public ShopItems(List<ShopItem> lst)
	{
		Items = lst;
	}

	/// <summary>
	/// Wire layout is PersonId, FilterId, item count, then one ShopItem block per item. With the
	/// list constructor and two items, the stream starts -1, -1, 2.
	/// </summary>
	public static void Serialize(BitStream stream, object value, params object[] codecOptions)
	{
		ShopItems arg = (ShopItems)value;
		stream.Write(arg.PersonId);
		stream.Write(arg.FilterId);
		stream.Write(arg.Items.Count);
		for (int i = 0; i < arg.Items.Count; i++)
		{
			ShopItem.Serialize(stream, arg.Items[i], codecOptions);
		}
	}

	public static object DeSerialize(BitStream stream, params object[] codecOptions)
	{
		int personId = stream.Read<int>();
		int filterId = stream.Read<int>();
		int num = stream.Read<int>();
		// The ids come before the count, as Serialize writes them, and the object is built from
		// them before any items are added.
		ShopItems obj = new ShopItems(personId, filterId);
		for (int i = 0; i < num; i++)
		{
			obj.Items.Add(ShopItem.DeSerialize(stream, codecOptions) as ShopItem);
		}
		return obj;
	}

	public override string ToString()
	{
		return "PersonId = " + PersonId + ", FilterId = " + FilterId + ", Count = " + Items.Count;
	}
}
/// <summary>
/// Holds named float values for one weapon upgrade level, sent as a count followed by key and value
/// pairs.
/// </summary>
class WeaponInfo
{
	/// <summary>
	/// WeaponInfoCollection.DeSerialize reads this many per person type.
	/// </summary>
	public const int MAX_WEAPON_UPGRADE = 7;
	public Dictionary<string, float> values = new Dictionary<string, float>();

	public static void Serialize(BitStream stream, object value, params object[] codecOptions)
	{
		WeaponInfo arg = (WeaponInfo)value;
		stream.Write(arg.values.Count);
		foreach (KeyValuePair<string, float> current in arg.values)
		{
			stream.Write(current.Key);
			stream.Write(current.Value);
		}
	}

	public static object DeSerialize(BitStream stream, params object[] codecOptions)
	{
		WeaponInfo weaponInfo = new WeaponInfo();
		int num = stream.Read<int>();
		for (int i = 0; i < num; i++)
		{
			string key = stream.Read<string>();
			float value = stream.Read<float>();
			// Add throws on a repeated key, so a stream that carries the same key twice fails
			// here.
			weaponInfo.values.Add(key, value);
		}
		return weaponInfo;
	}
}
/// <summary>
/// Maps each person type to its list of WeaponInfo entries, one per upgrade.
/// </summary>
class WeaponInfoCollection
{
	public Dictionary<PersonType, List<WeaponInfo>> data = new Dictionary<PersonType, List<WeaponInfo>>();

	/// <summary>
	/// No counts go on the wire: each person-type key is followed directly by its WeaponInfo
	/// blocks. DeSerialize can read the data back only when it holds six keys with
	/// MAX_WEAPON_UPGRADE entries each, because that is the exact shape it reads.
	/// </summary>
	public static void Serialize(BitStream stream, object value, params object[] codecOptions)
	{
		WeaponInfoCollection arg = (WeaponInfoCollection)value;
		foreach (KeyValuePair<PersonType, List<WeaponInfo>> current in arg.data)
		{
			// Dictionary enumeration order sets the key order on the wire. The reader takes each
			// key from the stream, so the order does not matter to it.
			stream.Write((int)current.Key);
			for (int i = 0; i < current.Value.Count; i++)
			{
				WeaponInfo.Serialize(stream, current.Value[i], codecOptions);
			}
		}
	}

	public static object DeSerialize(BitStream stream, params object[] codecOptions)
	{
		WeaponInfoCollection weaponInfoCollection = new WeaponInfoCollection();
		// The bound is fixed instead of read from the stream, so with seven upgrades per key this
		// reads 6 × 7 = 42 WeaponInfo blocks.
		for (int i = 0; i < 6; i++)
		{
			PersonType key = (PersonType)stream.Read<int>();
			List<WeaponInfo> list = new List<WeaponInfo>();
			for (int j = 0; j < WeaponInfo.MAX_WEAPON_UPGRADE; j++)
			{
				WeaponInfo item = (WeaponInfo)WeaponInfo.DeSerialize(stream, codecOptions);
				list.Add(item);
			}
			// Add throws if the stream repeats a person type.
			weaponInfoCollection.data.Add(key, list);
		}
		return weaponInfoCollection;
	}
}
/// <summary>
/// Describes one shop entry. Every field except bInited is sent, but the wire order differs from
/// the declaration order: Position travels just before ExternPoint.
/// </summary>
class ShopItem
{
	public int ItemId;
	public int GoldPrice;
	public int DiamondPrice;
	public int LocationDiamondPrice;
	public int Count;
	public int AvailableCount;
	public string Type;
	public int ToggleId;
	public bool Available;
	public bool IsTaken;
	public int IconId;
	public int Bonus;
	public int Position;
	public float BonusPercent;
	public SignType Sign;
	public bool IsUnlimited;
	public bool IsUnbuyable;
	public int Upgrade;
	public int RequiredRank;
	
	//point properties
	public int PointId;
	public int PointPrice;
	public string PointCurrency;
	public string PointBonus;
	public string PointMaker;

	//point properties to clientside
	public string PointClientCurrency;
	public string PointImage;
	public string PointType;


	/// <summary>
	/// TimerSec and FreeAmmoTime default to -1 and are sent as -1 when nothing sets them.
	/// </summary>
	public int TimerSec=-1;
	public bool IsTutorial;
	public bool IsAccessory;
	public bool IsPremiumFree;
	public int FreeAmmoTime=-1;
	public Dictionary<string, string> Parameters;

	//extern point
	public string ExternPoint;

	/// <summary>
	/// bInited is not serialized. The constructor sets it to false, and because DeSerialize goes
	/// through the constructor, a received item always has it false.
	/// </summary>
	public bool bInited;

	public ShopItem(int itemId)
	{
		ItemId = itemId;
		bInited=false;
	}

	/// <summary>
	/// Each Write must match the Read at the same position in DeSerialize. Adding or moving a field
	/// means changing both methods together.
	/// </summary>
	public static void Serialize(BitStream stream, object value, params object[] codecOptions)
	{
		ShopItem shopItem = (ShopItem)value;
		stream.Write(shopItem.ItemId);
		stream.Write(shopItem.GoldPrice);
		stream.Write(shopItem.DiamondPrice);
		// LocationDiamondPrice goes on the wire as -1 whenever
		// RemoteXmlConfig.EnabledLocationPrice is false. For example, a price of 50 with the flag
		// off arrives as -1.
		stream.Write(RemoteXmlConfig.EnabledLocationPrice?shopItem.LocationDiamondPrice:-1);
		stream.Write(shopItem.Count);
		stream.Write(shopItem.AvailableCount);
		stream.Write(shopItem.Type);
		stream.Write(shopItem.ToggleId);
		stream.Write(shopItem.Available);
		stream.Write(shopItem.IsTaken);
		stream.Write(shopItem.IconId);
		stream.Write(shopItem.Bonus);
		stream.Write(shopItem.BonusPercent);
		stream.Write((int)shopItem.Sign);
		stream.Write(shopItem.IsUnlimited);
		stream.Write(shopItem.IsUnbuyable);
		stream.Write(shopItem.Upgrade);
		stream.Write(shopItem.RequiredRank);
		stream.Write(shopItem.PointId);
		stream.Write(shopItem.PointPrice);
		stream.Write(shopItem.PointCurrency);
		stream.Write(shopItem.PointBonus);
		stream.Write(shopItem.PointMaker);
		stream.Write(shopItem.PointClientCurrency);
		stream.Write(shopItem.PointImage);
		stream.Write(shopItem.PointType);
		stream.Write(shopItem.TimerSec);
		stream.Write(shopItem.IsTutorial);
		stream.Write(shopItem.IsAccessory);
		stream.Write(shopItem.IsPremiumFree);
		stream.Write(shopItem.FreeAmmoTime);
		stream.Write(shopItem.Position);
		stream.Write(shopItem.ExternPoint);
		// The parameters follow as a count and then alternating key and value strings.
		stream.Write(shopItem.Parameters.Count);
		foreach(KeyValuePair<string,string> pair in shopItem.Parameters)
		{
			stream.Write(pair.Key);
			stream.Write(pair.Value);
		}
	}

	public static object DeSerialize(BitStream stream, params object[] codecOptions)
	{
		int num = stream.Read<int>();
		// The first int is the ItemId, passed to the constructor.
		ShopItem shopItem = new ShopItem(num);
		shopItem.GoldPrice = stream.Read<int>();
		shopItem.DiamondPrice = stream.Read<int>();
		shopItem.LocationDiamondPrice = stream.Read<int>();
		shopItem.Count = stream.Read<int>();
		shopItem.AvailableCount = stream.Read<int>();
		shopItem.Type = stream.Read<string>();
		shopItem.ToggleId = stream.Read<int>();
		shopItem.Available = stream.Read<bool>();
		shopItem.IsTaken = stream.Read<bool>();
		shopItem.IconId = stream.Read<int>();
		shopItem.Bonus = stream.Read<int>();
		shopItem.BonusPercent = stream.Read<float>();
		shopItem.Sign = (SignType)stream.Read<int>();
		shopItem.IsUnlimited = stream.Read<bool>();
		shopItem.IsUnbuyable = stream.Read<bool>();
		shopItem.Upgrade = stream.Read<int>();
		shopItem.RequiredRank = stream.Read<int>();
		shopItem.PointId = stream.Read<int>();
		shopItem.PointPrice = stream.Read<int>();
		shopItem.PointCurrency = stream.Read<string>();
		shopItem.PointBonus = stream.Read<string>();
		shopItem.PointMaker = stream.Read<string>();
		shopItem.PointClientCurrency = stream.Read<string>();
		shopItem.PointImage = stream.Read<string>();
		shopItem.PointType = stream.Read<string>();
		shopItem.TimerSec = stream.Read<int>();
		shopItem.IsTutorial = stream.Read<bool>();
		shopItem.IsAccessory = stream.Read<bool>();
		shopItem.IsPremiumFree=stream.Read<bool>();
		shopItem.FreeAmmoTime = stream.Read<int>();
		shopItem.Position = stream.Read<int>();
		shopItem.ExternPoint = stream.Read<string>();

		int paramCount = stream.Read<int>();
		// With a zero count, Parameters stays null rather than becoming an empty dictionary, so
		// code using a received item needs to check for null.
		if(paramCount>0)
		{
			shopItem.Parameters = new Dictionary<string, string>();
			for(int i=0;i<paramCount;++i)
			{
				string key = stream.Read<string>();
				string value = stream.Read<string>();
				// Add throws on a repeated key in the stream.
				shopItem.Parameters.Add(key,value);
			}
		}
		return shopItem;
	}
}

/// <summary>
/// Holds the list of shop filters and computes the sign shown for each filter and for the set as a
/// whole.
/// </summary>
class FilterInfos
{
	static Dictionary<string, int> ef;

	public List<FilterInfo> Items = new List<FilterInfo>();

	public static void Serialize(BitStream stream, object value, params object[] codecOptions)
	{
		FilterInfos arg = (FilterInfos)value;
		stream.Write(arg.Items.Count);
		for (int i = 0; i < arg.Items.Count; i++)
		{
			FilterInfo.Serialize(stream, arg.Items[i], codecOptions);
		}
	}

	public static object DeSerialize(BitStream stream, params object[] codecOptions)
	{
		int num = stream.Read<int>();
		FilterInfos filterInfos = new FilterInfos();
		for (int i = 0; i < num; i++)
		{
			filterInfos.Items.Add(FilterInfo.DeSerialize(stream, codecOptions) as FilterInfo);
		}
		return filterInfos;
	}

	public override string ToString()
	{
		return "Not implemented";
	}

	/// <summary>
	/// Decides whether a filter's sign is cleared. Weapon-upgrade and ammo filters ask the person,
	/// and elixir and equipment filters ask the login, in each case passing the filter Id. Any
	/// other name returns true, so update gives that filter SignType.None.
	/// </summary>
	internal bool ResetedSign(FilterInfo filterInfo, LobbyLogin login, LobbyPerson person)
	{
		string text = filterInfo.Name;
		switch (text)
		{
			case "WeaponUpgrades":
			case "Ammo":
			case "SecondAmmo":
				return person.ResetedSign(filterInfo.Id);

			case "Elixir":
			case "Equip":
				return login.ResetedSign(filterInfo.Id);
		}
		
		return true;
	}

	/// <summary>
	/// Only visible filters change; hidden ones keep whatever Sign they had. A visible filter gets
	/// None when ResetedSign is true and otherwise the value from db.GetShopFilterSign.
	/// </summary>
	internal void update(ServerDataCollections db, LobbyLogin login, LobbyPerson person)
	{
		for (int i = 0; i < Items.Count; i++)
		{
			if (!Items[i].Hidden)
			{
				if (ResetedSign(Items[i], login, person))
				{
					Items[i].Sign = SignType.None;
				}
				else
				{
					Items[i].Sign = db.GetShopFilterSign(Items[i], login, person);
				}
			}
		}
	}

	/// <summary>
	/// Combines the visible filters into one sign by priority: Percent, then Exclamation, then
	/// Question, then None. Signs Question, Percent and None give Percent; Question alone gives
	/// Question; no visible filters give None. It asks GetShopFilterSign again instead of reading
	/// Sign, so the result does not depend on update having run.
	/// </summary>
	internal SignType getSignType(ServerDataCollections db, LobbyLogin login, LobbyPerson person)
	{
		bool flag = false;
		bool flag2 = false;
		bool flag3 = false;
		for (int i = 0; i < Items.Count; i++)
		{
			if (!Items[i].Hidden)
			{
				SignType shopFilterSign = db.GetShopFilterSign(Items[i], login, person);
				if (shopFilterSign == SignType.Percent)
				{
					flag3 = true;
				}
				else if (shopFilterSign == SignType.Exclamation)
				{
					flag2 = true;
				}
				else if (shopFilterSign == SignType.Question)
				{
					flag = true;
				}
			}
		}
		if (flag3)
		{
			return SignType.Percent;
		}
		if (flag2)
		{
			return SignType.Exclamation;
		}
		if (flag)
		{
			return SignType.Question;
		}
		return SignType.None;
	}
}
/// <summary>
/// One filter's id, name, visibility, sign and type, sent in the order Id, Name, Hidden, Sign,
/// FilterType.
/// </summary>
class FilterInfo
{
	public string Name;
	public bool Hidden;
	public SignType Sign;
	public int Id;
	public FilterType FilterType;

	public FilterInfo(int id, string name, bool hidden, SignType sign, FilterType filterType)
	{
		this.Id = id;
		Name = name;
		Hidden = hidden;
		Sign = sign;
		FilterType = filterType;
	}

	public static void Serialize(BitStream stream, object value, params object[] codecOptions)
	{
		FilterInfo arg = (FilterInfo)value;
		stream.Write(arg.Id);
		stream.Write(arg.Name);
		stream.Write(arg.Hidden);
		stream.Write((int)arg.Sign);
		stream.Write((int)arg.FilterType);
	}

	public static object DeSerialize(BitStream stream, params object[] codecOptions)
	{
		int id = stream.Read<int>();
		string name = stream.Read<string>();
		bool hidden = stream.Read<bool>();
		SignType sign = (SignType)stream.Read<int>();
		FilterType filterType = (FilterType)stream.Read<int>();
		return new FilterInfo(id, name, hidden, sign, filterType);
	}
}

/// <summary>
/// A counted list of FriendGiftStatus entries.
/// </summary>
class FriendGiftStatuses
{
	public List<FriendGiftStatus> Items = new List<FriendGiftStatus>();

	public static void Serialize(BitStream stream, object value, params object[] codecOptions)
	{
		FriendGiftStatuses arg = (FriendGiftStatuses)value;
		stream.Write(arg.Items.Count);
		for (int i = 0; i < arg.Items.Count; i++)
		{
			FriendGiftStatus.Serialize(stream, arg.Items[i], codecOptions);
		}
	}

	public static object DeSerialize(BitStream stream, params object[] codecOptions)
	{
		int num = stream.Read<int>();
		FriendGiftStatuses friendGiftStatuses = new FriendGiftStatuses();
		for (int i = 0; i < num; i++)
		{
			friendGiftStatuses.Items.Add(FriendGiftStatus.DeSerialize(stream, codecOptions) as FriendGiftStatus);
		}
		return friendGiftStatuses;
	}
}
/// <summary>
/// A login id paired with its gift status; the status is sent as an int.
/// </summary>
class FriendGiftStatus
{
	public int LoginId;
	public GiftStatus Status;

	public FriendGiftStatus(int id, GiftStatus status)
	{
		LoginId = id;
		Status = status;
	}

	public static void Serialize(BitStream stream, object value, params object[] codecOptions)
	{
		FriendGiftStatus arg = (FriendGiftStatus)value;
		stream.Write( arg.LoginId);
		stream.Write((int)arg.Status);
	}

	public static object DeSerialize(BitStream stream, params object[] codecOptions)
	{
		int loginId = stream.Read<int>();
		GiftStatus gs = (GiftStatus)stream.Read<int>();
		return new FriendGiftStatus(loginId, gs);
	}
}


/// <summary>
/// A friend's login, skill, person type, name and rating, sent in that declared order.
/// </summary>
class SimpleFriendDorrenixInfo {
	public int LoginId;
	public int SkillId;
	public PersonType Type;
	public string Name;
	public int Rating;
	
	public static void Serialize(BitStream stream, object value, params object[] codecOptions) {
		SimpleFriendDorrenixInfo arg = (SimpleFriendDorrenixInfo)value;
		stream.Write(arg.LoginId);
		stream.Write(arg.SkillId);
		stream.Write((int)arg.Type);
		stream.Write(arg.Name);
		stream.Write(arg.Rating);
	}
	
	public static object DeSerialize(BitStream stream, params object[] codecOptions) {

		// Object initializer members are evaluated in the order written, so these reads follow the
		// sequence Serialize writes.
		var obj =  new SimpleFriendDorrenixInfo
		{
			LoginId = stream.Read<int>(),
			SkillId = stream.Read<int>(),
			Type = (PersonType)stream.Read<int>(),
			Name = stream.Read<string>(),
			Rating = stream.Read<int>()
		};
		return obj;
	}
	
}
/// <summary>
/// Group fields plus skill, person type, name, game type and rating. The wire order is the
/// declaration order, with every enum sent as an int.
/// </summary>
class FriendDorrenixInfo
{
	public int LoginId;
	public int GroupId;
	public int Count;
	public bool IsLobby;
	public GroupStatus Status;
	public int SkillId;
	public PersonType Type;
	public string Name;
	public GameType GameType;
	public int Rating;
	
	public static void Serialize(BitStream stream, object value, params object[] codecOptions)
	{
		FriendDorrenixInfo arg = (FriendDorrenixInfo)value;
		stream.Write(arg.LoginId);
		stream.Write(arg.GroupId);
		stream.Write(arg.Count);
		stream.Write(arg.IsLobby);
		stream.Write((int)arg.Status);
		stream.Write(arg.SkillId);
		stream.Write((int)arg.Type);
		stream.Write(arg.Name);
		stream.Write((int)arg.GameType);
		stream.Write(arg.Rating);
	}
	
	public static object DeSerialize(BitStream stream, params object[] codecOptions)
	{
		
		// The initializer order is the read order and must stay aligned with Serialize.
		var obj = new FriendDorrenixInfo
		{
			LoginId = stream.Read<int>(),
			GroupId = stream.Read<int>(),
			Count = stream.Read<int>(),
			IsLobby = stream.Read<bool>(),
			Status = (GroupStatus)stream.Read<int>(),
			SkillId = stream.Read<int>(),
			Type = (PersonType)stream.Read<int>(),
			Name = stream.Read<string>(),
			GameType = (GameType)stream.Read<int>(),
			Rating = stream.Read<int>(),
		};
		return obj;
	}
}

/// <summary>
/// A friend's group id, member count, lobby flag, status and game type, sent in declaration order.
/// </summary>
class FriendGroupInfo
{
	public int LoginId;
	public int GroupId;
	public int Count;
	public bool IsLobby;
	public GroupStatus Status;
	public GameType GameType;

	public static void Serialize(BitStream stream, object value, params object[] codecOptions)
	{
		FriendGroupInfo arg = (FriendGroupInfo)value;
		stream.Write(arg.LoginId);
		stream.Write(arg.GroupId);
		stream.Write(arg.Count);
		stream.Write(arg.IsLobby);
		stream.Write((int)arg.Status);
		stream.Write((int)arg.GameType);
	}

	public static object DeSerialize(BitStream stream, params object[] codecOptions)
	{
		return new FriendGroupInfo
		{
			LoginId = stream.Read<int>(),
			GroupId = stream.Read<int>(),
			Count = stream.Read<int>(),
			IsLobby = stream.Read<bool>(),
			Status = (GroupStatus)stream.Read<int>(),
			GameType = (GameType)stream.Read<int>()
		};
		
	}

}
/// <summary>
/// A counted list of SimpleFriendDorrenixInfo entries, either built from a login's online friends
/// or received from a stream.
/// </summary>
class DORRENIXFriendList
{
	public List<SimpleFriendDorrenixInfo> DorrenixItems=new List<SimpleFriendDorrenixInfo>();
	
	/// <summary>
	/// Used by DeSerialize; it leaves DorrenixItems empty until the entries are read.
	/// </summary>
	public DORRENIXFriendList()
	{
		
	}
	
	/// <summary>
	/// Only friends that resolve to a login and are online are listed; an empty or null friend list
	/// gives an empty DorrenixItems.
	/// </summary>
	public DORRENIXFriendList(LobbyLogin login)
	{
		List<int> lst =login.GetFriendList();
		if(lst==null || lst.Count==0) {
			return;
		}
		for(int i=0;i<lst.Count;++i) {
			// Ids that do not resolve to a login are skipped, as are logins that are not online.
			LobbyLogin flg = LoginCollections.GetLoginById(lst[i]);
			if(flg !=null && flg.bOnline) {
				SimpleFriendDorrenixInfo sfgi = new SimpleFriendDorrenixInfo();
				sfgi.LoginId=flg.loginId;
				// The name, skill, type and rating are copied from the friend's login and person
				// at the moment this runs.
				sfgi.Name = flg.FullPersonName;
				sfgi.SkillId = flg.Person.SkillId;
				sfgi.Type = flg.personType;
				sfgi.Rating=flg.Person.CurrentRating;
				DorrenixItems.Add(sfgi);
			}
		}
	}
	
	public static void Serialize(BitStream stream, object value, params object[] codecOptions)
	{
		DORRENIXFriendList arg = (DORRENIXFriendList)value;
		stream.Write(arg.DorrenixItems.Count);
		for (int i = 0; i < arg.DorrenixItems.Count; i++)
		{
			SimpleFriendDorrenixInfo.Serialize(stream, arg.DorrenixItems[i], codecOptions);
		}
	}
	
	public static object DeSerialize(BitStream stream, params object[] codecOptions)
	{
		DORRENIXFriendList res = new DORRENIXFriendList();
		
		int num = stream.Read<int>();
		for (int i= 0; i < num; i++)
		{
			res.DorrenixItems.Add(SimpleFriendDorrenixInfo.DeSerialize(stream, codecOptions) as SimpleFriendDorrenixInfo);
		}
		return res;
	}
}

/// <summary>
/// Holds a friend's group entries and dorrenix entries as two separate lists.
/// </summary>
class FriendGroupInfos
{
	public List<FriendGroupInfo> Items = new List<FriendGroupInfo>();
	public List<FriendDorrenixInfo> DorrenixItems=new List<FriendDorrenixInfo>();

	/// <summary>
	/// Two counted lists travel back to back: the group entries first, then the dorrenix entries, each
	/// led by its own count.
	/// </summary>
	public static void Serialize(BitStream stream, object value, params object[] codecOptions)
	{
		FriendGroupInfos arg = (FriendGroupInfos)value;
		stream.Write(arg.Items.Count);
		for (int i = 0; i < arg.Items.Count; i++)
		{
			FriendGroupInfo.Serialize(stream, arg.Items[i], codecOptions);
		}
		stream.Write(arg.DorrenixItems.Count);
		for (int i = 0; i < arg.DorrenixItems.Count; i++)
		{
			FriendDorrenixInfo.Serialize(stream, arg.DorrenixItems[i], codecOptions);
		}
	}

	public static object DeSerialize(BitStream stream, params object[] codecOptions)
	{
		FriendGroupInfos friendGroupInfos = new FriendGroupInfos();
		int num = stream.Read<int>();
		for (int i = 0; i < num; i++)
		{
			friendGroupInfos.Items.Add(FriendGroupInfo.DeSerialize(stream, codecOptions) as FriendGroupInfo);
		}
		// The second count sits right after the last group entry, so both loops must run in this
		// order to stay aligned with Serialize.
		int num2 = stream.Read<int>();
		for (int i = 0; i < num2; i++)
		{
			friendGroupInfos.DorrenixItems.Add(FriendDorrenixInfo.DeSerialize(stream, codecOptions) as FriendDorrenixInfo);
		}
		return friendGroupInfos;
	}

}

/// <summary>
/// Describes one login from the owner's point of view: the login's guild, name, type, rating,
/// online flag and a guild status computed from both guilds.
/// </summary>
class FriendGuildInfo
{
	public int LoginId;
	/// <summary>
	/// These defaults (-1 and empty strings) stay in place when neither the login nor any guild
	/// supplies a value.
	/// </summary>
	public int GuildId=-1;
	public string GuildName = string.Empty;
	public GuildStatus Status;
	public string FullPersonName = string.Empty;
	public PersonType type;
	public int Rating =-1;
	public bool Online;
	public int GuildRating=-1;
	
	/// <summary>
	/// Fields are filled in layers, each later source overwriting the earlier ones: first the login
	/// record, then the login's member entry in g, then the owner guild's selfInvites or
	/// loginGuilds entry. For example, an online login found in neither guild keeps the name and
	/// rating from its login record.
	/// </summary>
	public FriendGuildInfo(int ownerLoginId, int loginId, Guild ownerGuild, Guild g)
	{
		this.LoginId = loginId;

		#region login hesabýndaki veriler
		// If the login is not found, Online stays false, FullPersonName stays empty and Rating
		// stays -1.
		LobbyLogin lgLogin = LoginCollections.GetLoginById(loginId);
		if (lgLogin != null)
		{
			this.Online = lgLogin.bOnline;
			this.FullPersonName = lgLogin.FullPersonName;
			this.type = lgLogin.personType;
			this.Rating = lgLogin.Person.CurrentRating;
		}
		#endregion

		#region GuildMember deki veriler
		if (g != null)
		{
			GuildRating = g.RatingPosition;
			GuildId = g.GuildId;
			GuildName = g.Name;
			LoginGuild lg;
			// The member entry in g replaces the name, type and rating taken from the login.
			if (g.loginGuilds.TryGetValue(loginId, out lg))
			{
				this.FullPersonName = lg.Name;
				this.type = lg.PersonType;
				this.Rating = lg.Rating
	;
			}
		}
		#endregion

		#region OwnerGuild üzerindeki veriler
		if (ownerGuild != null)
		{
			LoginGuild lg;
			// selfInvites is checked before loginGuilds, so its entry wins when both hold the same
			// loginId.
			if (ownerGuild.selfInvites.TryGetValue(loginId, out lg))
			{
				this.FullPersonName = lg.Name;
				this.type = lg.PersonType;
				this.Rating = lg.Rating;
			}
			else if (ownerGuild.loginGuilds.TryGetValue(loginId, out lg))
			{
				this.FullPersonName = lg.Name;
				this.type = lg.PersonType;
				this.Rating = lg.Rating;
			}
		}
		#endregion

		#region Statü durumu
		if (ownerGuild != null)
		{
			// For a master owner, the checks run in this order: a self-invite with no friend guild
			// gives Recieved; the same guild gives InGuild; an entry in invites gives Invited; no
			// friend guild gives Invitable; anything else gives None.
			if (ownerLoginId == ownerGuild.MasterLoginId)
			{
				if (ownerGuild.selfInvites.ContainsKey(loginId) && g == null)
					this.Status = GuildStatus.Recieved;
				else if (g != null && g.GuildId == ownerGuild.GuildId)
					this.Status = GuildStatus.InGuild;
				else if (ownerGuild.invites.Contains(loginId))
					this.Status = GuildStatus.Invited;
				else if (g == null)
					this.Status = GuildStatus.Invitable;
				else
					this.Status = GuildStatus.None;
			}
			else
			{
				// An owner who is not the master only distinguishes InGuild from None.
				if (g != null && g.GuildId == ownerGuild.GuildId)
					this.Status = GuildStatus.InGuild;
				else
					this.Status = GuildStatus.None;
			}
		}
		else if (g != null)
		{
			// The owner has no guild but the friend does. The result is None unless g.CanInvitable
			// is true. After that: Invited if g.selfInvites holds the owner, Recieved if g.invites
			// holds the owner and the friend is g's master, and otherwise Invitable.
			if (!g.CanInvitable)
			{
				this.Status = GuildStatus.None;
			}
			else
				if (g.selfInvites.ContainsKey(ownerLoginId))
				this.Status = GuildStatus.Invited;
			else if (g.invites.Contains(ownerLoginId) && loginId == g.MasterLoginId)
				this.Status = GuildStatus.Recieved;
			else
				this.Status = GuildStatus.Invitable;
		}
		else
		{
			// With neither guild present, the status is always None.
			this.Status = GuildStatus.None;
		}
		#endregion

	}

	/// <summary>
	/// Used by DeSerialize, whose initializer overwrites every field in the wire order.
	/// </summary>
	public FriendGuildInfo()
	{
		
	}
	/// <summary>
	/// Wire order is LoginId, GuildId, GuildName, Status, FullPersonName, type, Rating, Online,
	/// GuildRating, with enums sent as ints.
	/// </summary>
	public static void Serialize(BitStream stream, object value, params object[] codecOptions)
	{
		FriendGuildInfo arg = (FriendGuildInfo)value;
		stream.Write(arg.LoginId);
		stream.Write(arg.GuildId);
		stream.Write(arg.GuildName);
		stream.Write((int)arg.Status);
		stream.Write(arg.FullPersonName);
		stream.Write((int)arg.type);
		stream.Write(arg.Rating);
		stream.Write(arg.Online);
		stream.Write(arg.GuildRating);
	}
	
	
	public static object DeSerialize(BitStream stream, params object[] codecOptions)
	{
		return new FriendGuildInfo
		{
			LoginId = stream.Read<int>(),
			GuildId = stream.Read<int>(),
			GuildName = stream.Read<string>(),
			Status = (GuildStatus)stream.Read<int>(),
			FullPersonName = stream.Read<string>(),
			type = (PersonType)stream.Read<int>(),
			Rating = stream.Read<int>(),
			Online = stream.Read<bool>(),
			GuildRating = stream.Read<int>()
		};
	}
}

/// <summary>
/// A counted list of FriendGuildInfo entries.
/// </summary>
class FriendGuildInfos
{
	public List<FriendGuildInfo> Items = new List<FriendGuildInfo>();

	public static void Serialize(BitStream stream, object value, params object[] codecOptions)
	{
		FriendGuildInfos arg = (FriendGuildInfos)value;
		stream.Write(arg.Items.Count);
		for (int i = 0; i < arg.Items.Count; i++)
		{
			FriendGuildInfo.Serialize(stream, arg.Items[i], codecOptions);
		}
	}

	public static object DeSerialize(BitStream stream, params object[] codecOptions)
	{
		int num = stream.Read<int>();
		FriendGuildInfos friendGuildInfos = new FriendGuildInfos();
		for (int i = 0; i < num; i++)
		{
			friendGuildInfos.Items.Add(FriendGuildInfo.DeSerialize(stream, codecOptions) as FriendGuildInfo);
		}
		return friendGuildInfos;
	}
}
