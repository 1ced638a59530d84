/*
 * Holds server-wide settings as static fields with built-in defaults and replaces them from an
 * encoded XML config string. Init decodes the string through ZipUtils, parses it and hands the
 * RemoteXmlConfig root to FillData, which overwrites each setting, rebuilds the admin and
 * rating-exclusion sets, loads per-game-type schedules through InitGameTypes and finally passes
 * the node to ServerDataCollections. GameTypeInfo carries one game type's limits and daily time
 * window, computes whether that window is upcoming or running, and defines the uLink codec that
 * sends a reduced view of it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using Assets.Scripts.Utils.Common;
using UnityEngine;

static class RemoteXmlConfig
{
	public static int endPointNoobTimeSec = 180;
	static public Dictionary<GameType,GameTypeInfo> gameTypeInfos = new Dictionary<GameType, GameTypeInfo>();

	static public int FreeAmmoTimer = 10 * 60;
	static public bool EnabledGuilds = false;
	static public bool EnabledBooster = true;
	static public int GuildMaxMembers = 5;

    static public bool EnabledLocationPrice = true;

    static public int PremiumDiscount = 15;
    static public int PremiumGoldRewardForGame = 10;
    static public int PremiumXPRewardForGame = 20;
    static public bool PremiumFreeFirstAmmo = true;

    static public int FriendGameBonus = 1;

    static public int MaxGuildWarDeath = 50;

    static public int GuildModeTimeSec = 20 * 60;
    static public int GuildWarRate = 200;

    static public List<int> RankingList = new List<int>{3,7};
    static public SubscribeManager.GameRankingType CurrentGameRankingType = SubscribeManager.GameRankingType.Rank;

    static public bool autoAimPC = true;
    static public bool autoAimMob = true;

	static public int KomboKillTimeSec = 2;
    static public int FriendSkillId;
    static public int GoldForFriend;
    static public bool StartFullScreen;
    static public int AutoBanHours;
    static public int MineTimeToLiveSec = 60;
    static public int MineGasTimeToLiveSec = 60;
    static public int DisplayPraisedNum = 2;
    static public int MaxSurvivalMembers;

    static public int BoosterSpawnTime;
    static public int BoosterLiveTime;

    static public HashSet<int> adminLogins = new HashSet<int>();

	static public void Reset()
	{
		
	}

    /// <summary>
    /// A missing RemoteXmlConfig root returns with no setting changed; an exception while decoding,
    /// parsing or filling is caught and Reset is called, and fields FillData had already assigned
    /// keep their new values.
    /// </summary>
    static public void Init(string data, ServerDataCollections sdc)
    {
        try
        {
            data = ZipUtils.GetUnZipBase64DecodeXorString(data, string.Empty);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(data);
            XmlNode xmlConfig = doc["RemoteXmlConfig"];
            if(xmlConfig == null)
            {
                return;
            }
            FillData(xmlConfig, sdc);
        }
        catch(System.Exception)
        {
            Reset();
        }
    }

    /// <summary>
    /// Every listed field is reassigned on each call, each reader given its own default value, so
    /// earlier values do not carry over.
    /// </summary>
    static private void FillData(XmlNode node, ServerDataCollections sdc)
    {
        EnabledGuilds = XmlUtils.GetBoolean(node, "EnabledGuilds", false);
        GuildMaxMembers = XmlUtils.getInt(node, "GuildMaxMembers", 5);
        EnabledBooster = XmlUtils.GetBoolean(node, "EnabledBooster", true);

        EnabledLocationPrice = XmlUtils.GetBoolean(node, "EnabledLocationPrice", true);

        var rankingType = XmlUtils.getString(node, "GameRankingType", "rank");
        // Any value other than "rank", compared case-insensitively, selects Reputation; for
        // example "RANK" gives Rank and "rep" gives Reputation.
        CurrentGameRankingType = rankingType.ToLower() == "rank" ? SubscribeManager.GameRankingType.Rank : SubscribeManager.GameRankingType.Reputation;

        RankingList = XmlUtils.ConvertToList(XmlUtils.getString(node, "GameRanks", string.Empty));

        PremiumDiscount = XmlUtils.getInt(node, "PremiumDiscount", 15);
        PremiumGoldRewardForGame = XmlUtils.getInt(node, "PremiumGoldRewardForGame", 10);
        PremiumXPRewardForGame = XmlUtils.getInt(node, "PremiumXPRewardForGame", 10);
        PremiumFreeFirstAmmo = XmlUtils.GetBoolean(node, "PremiumFreeFirstAmmo", true);

        MaxGuildWarDeath = XmlUtils.getInt(node, "MaxGuildWarDeath", 50);
        FriendGameBonus = XmlUtils.getInt(node, "FriendGameBonus", 1);

        GuildWarRate = XmlUtils.getInt(node, "GuildWarRate", 200);

        autoAimPC = XmlUtils.GetBoolean(node, "AutoAimPC", true);
        autoAimMob = XmlUtils.GetBoolean(node, "AutoAimMob", true);

        KomboKillTimeSec = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "KomboKillTimeSec", 2);
        FriendSkillId = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "FriendSkillForGold", 2);
        GoldForFriend = XmlUtils.getInt(node, "GoldForFriend", 100);
        StartFullScreen = XmlUtils.GetBoolean(node, "StartFullScreen", false);
        AutoBanHours = XmlUtils.getInt(node, "AutoBanHours", 24);

        adminLogins = new HashSet<int>(XmlUtils.getList(node, "Admins"));
        
        // The exclusion list is rebuilt on each load; names that map to GameType.None and repeated
        // game types are skipped. IgnorInRating and GameTypeInfo.Serialize read it.
        var list = XmlUtils.ConvertToListStr(node, "IgnorInRatingGameTypes");
        ignorRatingGameType.Clear();
        for(int i = 0; i  < list.Count; ++i)
        {
            var gt = EntryHelper.GetGameType(list[i].ToLower());
            if(gt != GameType.None && !ignorRatingGameType.Contains(gt))
            {
                ignorRatingGameType.Add(gt);
            }
        }

		FreeAmmoTimer = XmlUtils.getInt(node, "FreeAmmoTimer", 10*60);

        MineTimeToLiveSec = XmlUtils.getInt(node, "MineTimeToLiveSec", 60);
        MineGasTimeToLiveSec = XmlUtils.getInt(node, "MineGasTimeToLiveSec", 60);

        DisplayPraisedNum = XmlUtils.getInt(node, "DisplayPraisedNum", 2);

        BoosterSpawnTime = XmlUtils.getInt(node, "BoosterSpawnTime", 30);
        BoosterLiveTime = XmlUtils.getInt(node, "BoosterLiveTime", 300);

		// Only a GameTypes child triggers InitGameTypes, so without one the previous gameTypeInfos
		// and endPointNoobTimeSec remain.
		foreach(XmlNode child in node.ChildNodes)
		{
			switch(child.Name)
			{
				case "GameTypes":
					InitGameTypes(child, sdc);
					break;
			}
		}

		// Called after all fields above are set, with the same root node.
		sdc.InitRemoteConfig(node);
    }

	/// <summary>
	/// Clears and refills gameTypeInfos from the Type children; when two entries name the same game
	/// type, the later one replaces the earlier.
	/// </summary>
	static void InitGameTypes(XmlNode node, ServerDataCollections sdc)
	{
		gameTypeInfos.Clear();
		endPointNoobTimeSec = XmlUtils.getInt(node, "EndPointNoobTimeSec", 180);
		foreach(XmlNode child in node.ChildNodes)
		{
			if(child.Name == "Type")
			{
				var gt = EntryHelper.GetGameType(XmlUtils.getString(child, "GameType", string.Empty).ToLower());
				var timeSec = XmlUtils.getInt(child, "TimeSec", 300);
				var endPointTimeSec = XmlUtils.getInt(child, "EndPointTimeSec", 120);
				var members = XmlUtils.getInt(child, "Members", 6);
				var enabled = XmlUtils.GetBoolean(child, "Enabled", true);
				var minRank = XmlUtils.getInt(child, "MinRank", 0);

				var inf = new GameTypeInfo{EndPointTimeSec = endPointTimeSec, GameType = gt, TimeSec = timeSec, Members = members, Enabled = enabled, MinRank = minRank};

                // An absent or unparsable ShowTime or HideTime becomes DateTime.MaxValue; a
                // MaxValue ShowTime makes GetState report NotExist.
                if(!System.DateTime.TryParse(Assets.Scripts.Utils.Common.XmlUtils.getString(child, "ShowTime", string.Empty), out inf.ShowTime))
                    inf.ShowTime = System.DateTime.MaxValue;
                if(!System.DateTime.TryParse(Assets.Scripts.Utils.Common.XmlUtils.getString(child, "HideTime", string.Empty), out inf.HideTime))
                    inf.HideTime = System.DateTime.MaxValue;

				gameTypeInfos[gt] = inf;
			}
		}
        // These two values are taken from ServerDataCollections once the dictionary is filled.
        MaxSurvivalMembers = sdc.GetGameMembersCount(GameType.Survival);
        GuildModeTimeSec = sdc.GetGameTimeSec(GameType.GuildMode);
	}

    static internal bool IsAdmin(int loginId)
    {
        return adminLogins.Contains(loginId);
    }

    static List<GameType> ignorRatingGameType = new List<GameType>();

    static internal bool IgnorInRating(GameType gameType)
    {
        return ignorRatingGameType.Contains(gameType);
    }
}

class GameTypeInfo
{
	public GameType GameType;
	public int TimeSec;
	public int EndPointTimeSec;
	public int Members;
	public bool Enabled;
	public int MinRank;
    public DateTime ShowTime;
    public DateTime HideTime;

	public GameTypeInfo() { }

	/// <summary>
	/// Only the time of day of ShowTime and HideTime is used, so the window repeats daily, and time
	/// receives seconds until the next change. Example with show 18:00 and hide 20:00: at 17:00
	/// PreStart with 3600; at 19:00 Run with 3600; at 21:00 PreStart with (18:00 - 21:00) + 86400 =
	/// 75600, the wait until the next day's start.
	/// </summary>
	public TournamentState GetState(out int time)
	{
        if(ShowTime == DateTime.MaxValue)
        {
            time = 0;
            return TournamentState.NotExist;
        }
        TimeSpan currTime = DateTime.Now.TimeOfDay;
        if(ShowTime.TimeOfDay > currTime)
        {
            time = (int)(ShowTime.TimeOfDay - currTime).TotalSeconds;
            return TournamentState.PreStart;
        }
        if(HideTime.TimeOfDay < currTime)
        {
            time = (int)(ShowTime.TimeOfDay - currTime).TotalSeconds + 3600*24;
            return TournamentState.PreStart;
        }
        time = (int)(HideTime.TimeOfDay - currTime).TotalSeconds;
        return TournamentState.Run;
	}

    #region For bitstream tools
	//For bitstream tools
	public TournamentState state;
	/// <summary>
	/// Together with state and inRating, filled only by DeSerialize; Serialize computes these
	/// values afresh from GetState and IgnorInRating.
	/// </summary>
	public int timeSec;
	public bool inRating;
	/// <summary>
	/// Must run before uLink sends or receives a GameTypeInfo or a List of them.
	/// </summary>
	public static void RegisterBitStreamCodecs()
    {
        uLink.BitStreamCodec.Add<GameTypeInfo>(DeSerialize, Serialize);
        uLink.BitStreamCodec.Add<List<GameTypeInfo>>(BitStreamHelper.GetListDeserializer<GameTypeInfo>(DeSerialize), BitStreamHelper.GetListSerializer<GameTypeInfo>(Serialize));
    }

    /// <summary>
    /// Writes game type, Enabled, MinRank, state, seconds and inRating in the order DeSerialize
    /// reads them back; TimeSec, EndPointTimeSec, Members and the show and hide times are not sent.
    /// </summary>
    static public void Serialize(uLink.BitStream stream, object value, params object[] codecOptions)
    {
		var info = (GameTypeInfo) value;
		int tempTime;
		var ts = info.GetState(out tempTime);
		var inRating = !RemoteXmlConfig.IgnorInRating(info.GameType);
		stream.Write((int) info.GameType);

		stream.Write(info.Enabled);
		stream.Write(info.MinRank);
		stream.Write(ts);
		stream.Write(tempTime);
		stream.Write(inRating);
    }

    static public object DeSerialize(uLink.BitStream stream, params object[] codecOptions)
    {
		var t = new GameTypeInfo()
		{
			GameType =(GameType) stream.Read<int>(),
			Enabled = stream.Read<bool>(),
			MinRank = stream.Read<int>(),
			state = (TournamentState) stream.Read<int>(),
			timeSec = stream.Read<int>(),
			inRating = stream.Read<bool>(),
		};

		return t;
    }
    #endregion
}
