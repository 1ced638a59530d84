/*
 * Holds the snapshot of a player's lobby state that goes to the client at login. It covers medals,
 * premium time, person data, daily bonus, adverts, new-player prizes, enabled game types and
 * client settings. The two-argument constructor fills it on the server from the LobbyLogin,
 * ServerDataCollections and RemoteXmlConfig, and it also changes the login. The BitStream
 * constructor rebuilds it on the receiving side. RegisterBitStreamCodecs plugs Serialize and
 * DeSerialize into uLink. The stream constructor must read every field in exactly the order
 * Serialize writes it, so a field added to one needs the same position in the other.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using uLink;

internal class LobbyLoginInfo
{
	public int DailyQuestGoldMedal;

	public int DailyQuestSilverMedal;

	public int DailyQuestBronzeMedal;

	/// <summary>
	/// Keyed by person type. The server constructor fills the six types it lists, while the stream
	/// constructor holds whatever keys were sent.
	/// </summary>
	public Dictionary<PersonType, LobbyPersonInfo> persons = new Dictionary<PersonType, LobbyPersonInfo>();

	public int playedGamesCount;

	/// <summary>
	/// Shop items built from whichever of the Game1 and Game2 reward lists the login has not yet
	/// claimed.
	/// </summary>
	public List<ShopItem> loginNewPlayerBonus = new List<ShopItem>();

	public DailyBonuses loginBonusInfo;

	public int friendRankForGold;

	public int goldForFriend;

	public bool StartFullScreen;

	public string Name = string.Empty;

	public string Abbreviation = string.Empty;

	/// <summary>
	/// Stays -1 until a constructor sets it. It is stored as an int and cast to PersonType where a
	/// type is needed.
	/// </summary>
	public int SelectedPersonType = -1;

	public int QuestCompleteCount;

	/// <summary>
	/// Held as a long here but sent as an int.
	/// </summary>
	public long PremiumSeconds;

	public int PremiumDiscount;

	public bool PremiumExpireNotify;

	/// <summary>
	/// Seconds left until the next UTC midnight, taken when the info is built.
	/// </summary>
	public float DayServerTime;

	/// <summary>
	/// Seconds left until the next Monday 00:00 UTC.
	/// </summary>
	public float WeekServerTime;

	public bool bNeedShowAction;

	public bool isShowTournamentInfo;

	public Dictionary<int, ClientAdvertInfo> clientAdvertInfo = new Dictionary<int, ClientAdvertInfo>();

	public bool dalyRewardShow;

	public bool autoAimPC = true;

	public bool autoAimMob = true;

	public string LevelName;

	public GameType GameType;

	public int GuildId;

	public bool EnabledGuilds;

	public List<GameTypeInfo> enabledGameTypes = new List<GameTypeInfo>();

	/// <summary>
	/// Only the stream constructor overwrites this; the server constructor leaves the default of
	/// 10.
	/// </summary>
	public int VideoGoldReward = 10;

	public LobbyLoginInfo()
	{
	}

	public LobbyLoginInfo(LobbyLogin login, ServerDataCollections serverDataCollection)
	{
		friendRankForGold = serverDataCollection.GetSkillById(RemoteXmlConfig.FriendSkillId).Rank;
		goldForFriend = RemoteXmlConfig.GoldForFriend;
		enabledGameTypes = new List<GameTypeInfo>(RemoteXmlConfig.gameTypeInfos.Values);
		StartFullScreen = RemoteXmlConfig.StartFullScreen;
		Name = login.personName;
		Abbreviation = login.personAbbreviation;
		SelectedPersonType = (int)login.personType;
		// PremiumSeconds also sets PremiumExpireNotify through its out parameter.
		PremiumSeconds = login.PremiumSeconds(out PremiumExpireNotify);
		PremiumDiscount = RemoteXmlConfig.PremiumDiscount;
		DateTime uTCNow = DateTime.UtcNow;
		// Example: at 18:00:00 UTC, TimeOfDay is 64800 s, which leaves 21600 s until midnight.
		DayServerTime = 86400f - (float)uTCNow.TimeOfDay.TotalSeconds;
		QuestCompleteCount = login.quests.GetCompleteCount();
		serverDataCollection.getNoobGame(out LevelName, out GameType);
		// DayOfWeek counts Sunday as 0, so num is the whole days after today until Monday: Sunday
		// gives 0, Monday 6 and Saturday 1. On Saturday at 18:00 UTC that is 86400 + 21600 =
		// 108000 s, which ends at Monday 00:00.
		int num = (7 - (int)uTCNow.DayOfWeek) % 7;
		WeekServerTime = (float)(86400 * num) + DayServerTime;
		// All six entries are read straight from login.persons by indexer.
		persons[PersonType.Machinegunner] = new LobbyPersonInfo(login.persons[PersonType.Machinegunner], serverDataCollection);
		persons[PersonType.Rocketeer] = new LobbyPersonInfo(login.persons[PersonType.Rocketeer], serverDataCollection);
		persons[PersonType.Flamethrower] = new LobbyPersonInfo(login.persons[PersonType.Flamethrower], serverDataCollection);
		persons[PersonType.Plasmagun] = new LobbyPersonInfo(login.persons[PersonType.Plasmagun], serverDataCollection);
		persons[PersonType.Shotgun] = new LobbyPersonInfo(login.persons[PersonType.Shotgun], serverDataCollection);
		persons[PersonType.Sniper] = new LobbyPersonInfo(login.persons[PersonType.Sniper], serverDataCollection);
		// AddPersonBonus returns -1 when no daily bonus was added. Any other value sets
		// dalyRewardShow and resets the login's StartGoldForFriend to 0.
		int num2 = login.AddPersonBonus(serverDataCollection);
		dalyRewardShow = num2 != -1;
		loginBonusInfo = login.GetBonusInfo();
		if (dalyRewardShow)
		{
			login.StartGoldForFriend = 0;
		}
		// True only when the server has an action id other than -1 and it differs from the one
		// stored on the login.
		bNeedShowAction = serverDataCollection.actionId != -1 && login.actionId != serverDataCollection.actionId;
		// With no advert info, the dictionary stays as the empty one from the field initializer.
		if (serverDataCollection.advertInfo != null)
		{
			clientAdvertInfo = serverDataCollection.advertInfo.GetClientInfo();
		}
		isShowTournamentInfo = login.bNeedShowTournamentInfo;
		GuildId = login.GuildId;
		EnabledGuilds = RemoteXmlConfig.EnabledGuilds;
		DailyQuestGoldMedal = login.goldMedal;
		DailyQuestSilverMedal = login.silverMedal;
		DailyQuestBronzeMedal = login.bronzeMedal;
		// The capacity fits both lists, but each list is added only if the login lacks its unique
		// bonus id. A login that has both ids gets an empty loginNewPlayerBonus.
		List<GamePrize> list = new List<GamePrize>(serverDataCollection.Game1Rewards.Count + serverDataCollection.Game2Rewards.Count);
		if (!login.HaveUniqBonus(serverDataCollection.Game1RewardsUniqId))
		{
			list.AddRange(serverDataCollection.Game1Rewards);
		}
		if (!login.HaveUniqBonus(serverDataCollection.Game2RewardsUniqId))
		{
			list.AddRange(serverDataCollection.Game2Rewards);
		}
		// Rewards are worked out for login.Person, so PrizeItem entries that need another class
		// give null and are left out.
		loginNewPlayerBonus = GamePrize.GetShopItems(list, login, login.Person, serverDataCollection);
		playedGamesCount = login.PlayedGamesCount;
		autoAimPC = RemoteXmlConfig.autoAimPC;
		autoAimMob = RemoteXmlConfig.autoAimMob;
	}

	/// <summary>
	/// Fields are read in the exact order Serialize writes them. The stream has no field markers,
	/// so one misplaced read shifts every value after it.
	/// </summary>
	public LobbyLoginInfo(BitStream stream)
	{
		DailyQuestGoldMedal = stream.Read<int>(new object[0]);
		DailyQuestSilverMedal = stream.Read<int>(new object[0]);
		DailyQuestBronzeMedal = stream.Read<int>(new object[0]);
		autoAimPC = stream.Read<bool>(new object[0]);
		autoAimMob = stream.Read<bool>(new object[0]);
		EnabledGuilds = stream.Read<bool>(new object[0]);
		Name = stream.Read<string>(new object[0]);
		Abbreviation = stream.Read<string>(new object[0]);
		SelectedPersonType = stream.Read<int>(new object[0]);
		// The value arrives as an int, so on this side the long field only holds int-range values.
		PremiumSeconds = stream.Read<int>(new object[0]);
		PremiumDiscount = stream.Read<int>(new object[0]);
		PremiumExpireNotify = stream.Read<bool>(new object[0]);
		DayServerTime = stream.Read<float>(new object[0]);
		WeekServerTime = stream.Read<float>(new object[0]);
		bNeedShowAction = stream.Read<bool>(new object[0]);
		isShowTournamentInfo = stream.Read<bool>(new object[0]);
		LevelName = stream.Read<string>(new object[0]);
		GameType = (GameType)stream.Read<int>(new object[0]);
		GuildId = stream.Read<int>(new object[0]);
		// A count prefix, followed by that many pairs of an int person type and a LobbyPersonInfo.
		int num = stream.Read<int>(new object[0]);
		for (int i = 0; i < num; i++)
		{
			PersonType key = (PersonType)stream.Read<int>(new object[0]);
			LobbyPersonInfo lobbyPersonInfo = new LobbyPersonInfo(stream);
			persons[key] = lobbyPersonInfo;
		}
		dalyRewardShow = stream.Read<bool>(new object[0]);
		loginBonusInfo = (DailyBonuses)DailyBonuses.DeSerialize(stream, new object[0]);
		// Each advert entry is an int key followed by five strings: image, URL, text, title and
		// date, in that order.
		int num2 = stream.Read<int>(new object[0]);
		clientAdvertInfo.Clear();
		for (int j = 0; j < num2; j++)
		{
			int key2 = stream.Read<int>(new object[0]);
			ClientAdvertInfo value = new ClientAdvertInfo();
			value.AdvertImage = stream.Read<string>(new object[0]);
			value.AdvertURL = stream.Read<string>(new object[0]);
			value.AdvertText = stream.Read<string>(new object[0]);
			value.AdvertTitle = stream.Read<string>(new object[0]);
			value.AdvertDate = stream.Read<string>(new object[0]);
			clientAdvertInfo.Add(key2, value);
		}
		// Bonus items are appended to the list created by the field initializer.
		int num3 = stream.Read<int>(new object[0]);
		for (int k = 0; k < num3; k++)
		{
			ShopItem shopItem = (ShopItem)ShopItem.DeSerialize(stream, new object[0]);
			loginNewPlayerBonus.Add(shopItem);
		}
		playedGamesCount = stream.Read<int>(new object[0]);
		enabledGameTypes = stream.Read<List<GameTypeInfo>>(new object[0]);
		friendRankForGold = stream.Read<int>(new object[0]);
		goldForFriend = stream.Read<int>(new object[0]);
		StartFullScreen = stream.Read<bool>(new object[0]);
		QuestCompleteCount = stream.Read<int>(new object[0]);
		VideoGoldReward = stream.Read<int>(new object[0]);
	}

	public override string ToString()
	{
		string text = "Name = " + Name + " Type = " + (PersonType)SelectedPersonType + "persons : ";
		foreach (PersonType key in persons.Keys)
		{
			text = text + "[" + key + ":" + persons[key] + "]";
		}
		return text;
	}

	/// <summary>
	/// Registers Serialize and DeSerialize as the uLink codec for this type, so BitStream writes
	/// and reads of LobbyLoginInfo go through them.
	/// </summary>
	public static void RegisterBitStreamCodecs()
	{
		BitStreamCodec.Add<LobbyLoginInfo>(DeSerialize, Serialize);
	}

	public static void Serialize(BitStream stream, object value, params object[] codecOptions)
	{
		LobbyLoginInfo obj = (LobbyLoginInfo)value;
		stream.Write(obj.DailyQuestGoldMedal);
		stream.Write(obj.DailyQuestSilverMedal);
		stream.Write(obj.DailyQuestBronzeMedal);
		stream.Write(obj.autoAimPC);
		stream.Write(obj.autoAimMob);
		stream.Write(obj.EnabledGuilds);
		stream.Write(obj.Name);
		stream.Write(obj.Abbreviation);
		stream.Write(obj.SelectedPersonType);
		// Narrowed to int, to match the Read<int> in the stream constructor.
		stream.Write((int)obj.PremiumSeconds);
		stream.Write(obj.PremiumDiscount);
		stream.Write(obj.PremiumExpireNotify);
		stream.Write(obj.DayServerTime);
		stream.Write(obj.WeekServerTime);
		stream.Write(obj.bNeedShowAction);
		stream.Write(obj.isShowTournamentInfo);
		stream.Write(obj.LevelName);
		stream.Write((int)obj.GameType);
		stream.Write(obj.GuildId);
		// The count tells the reader how many pairs follow. Pair order follows dictionary
		// enumeration, which is harmless because each pair carries its key.
		stream.Write(obj.persons.Count);
		foreach (PersonType key in obj.persons.Keys)
		{
			stream.Write((int)key);
			LobbyPersonInfo.Serialize(stream, obj.persons[key], codecOptions);
		}
		stream.Write(obj.dalyRewardShow);
		DailyBonuses.Serialize(stream, obj.loginBonusInfo, codecOptions);
		// Same layout the stream constructor reads: the count, then per entry the key and five
		// strings.
		stream.Write(obj.clientAdvertInfo.Count);
		foreach (int key2 in obj.clientAdvertInfo.Keys)
		{
			stream.Write(key2);
			ClientAdvertInfo clientAdvertInfo = obj.clientAdvertInfo[key2];
			stream.Write(clientAdvertInfo.AdvertImage);
			stream.Write(clientAdvertInfo.AdvertURL);
			stream.Write(clientAdvertInfo.AdvertText);
			stream.Write(clientAdvertInfo.AdvertTitle);
			stream.Write(clientAdvertInfo.AdvertDate);
		}
		stream.Write(obj.loginNewPlayerBonus.Count);
		foreach (ShopItem item in obj.loginNewPlayerBonus)
		{
			ShopItem.Serialize(stream, item);
		}
		stream.Write(obj.playedGamesCount);
		stream.Write(obj.enabledGameTypes);
		stream.Write(obj.friendRankForGold);
		stream.Write(obj.goldForFriend);
		stream.Write(obj.StartFullScreen);
		stream.Write(obj.QuestCompleteCount);
		stream.Write(obj.VideoGoldReward);
	}

	/// <summary>
	/// Codec entry point that builds the object through the stream constructor.
	/// </summary>
	public static object DeSerialize(BitStream stream, params object[] codecOptions)
	{
		return new LobbyLoginInfo(stream);
	}
}
