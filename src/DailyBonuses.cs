/*
 * Builds the daily-bonus list sent to a client and encodes it for uLink. DailyBonus holds the
 * prizes parsed from one XML node. OneDailyBonus turns those prizes into rewards for a given
 * login. DailyBonuses collects one OneDailyBonus per configured bonus and marks the ones the login
 * has already taken. Serialize and DeSerialize at both levels write and read the same field order,
 * so a change to one side must be made in the other as well.
 */
using System.Collections.Generic;
using System.Xml;
using Assets.Scripts.CommonServerData.Entries;
using Assets.Scripts.CommonServerData;

class DailyBonuses
{
    public int currentDay;
    public int goldForFriend;
    public List<OneDailyBonus> bonuses = new List<OneDailyBonus>();

	public DailyBonuses()
	{
	}

    public DailyBonuses(LobbyLogin.BonusInfo bonusInfo, ServerDataCollections db, LobbyLogin login)
    {
        goldForFriend = login.StartGoldForFriend;
        
        // Bonuses are fetched by index 0 to TotalDailyBonusCount - 1, and the list keeps that
        // order. Whether a bonus is taken is decided by the bonus's own Id, not by its index.
        for ( int i = 0 ; i < db.TotalDailyBonusCount ; ++i )
        {
            DailyBonus bonus = db.GetBonusById(i);

            OneDailyBonus b = new OneDailyBonus(db, bonus, login);
            if (bonusInfo.takeIds.Contains(bonus.Id))
            {
                b.taken = true;
            }
            bonuses.Add(b);
        }

        // Copied as is from iLastBonus, without any check against the list length.
        currentDay = bonusInfo.iLastBonus;

    }

    /// <summary>
    /// Used for achievement rewards: currentDay and goldForFriend stay 0, and every entry has taken
    /// set to false.
    /// </summary>
    public DailyBonuses(List<Achievement> achList)
    {
        foreach (Achievement ach in achList)
        {
            OneDailyBonus b = new OneDailyBonus(ach.rewards);
            bonuses.Add(b);
        }
    }	

    #region SmartSerializable

    public static void Serialize(uLink.BitStream stream, object value, params object[] codecOptions)
    {
        DailyBonuses db = (DailyBonuses)value;
        stream.Write<int>(db.currentDay);
        stream.Write<int>(db.goldForFriend);
        // The count is written before the entries so that DeSerialize knows how many OneDailyBonus
        // records to read.
        stream.Write<int>(db.bonuses.Count);

        foreach (OneDailyBonus key in db.bonuses)
        {             
            OneDailyBonus.Serialize(stream, key, codecOptions);
        }
    }

    public static object DeSerialize(uLink.BitStream stream, params object[] codecOptions)
    {
        DailyBonuses db = new DailyBonuses();

        db.currentDay = stream.Read<int>();
        db.goldForFriend = stream.Read<int>();

        int cnt = stream.Read<int>();
        for (int i = 0; i < cnt; i++)
        {            
            OneDailyBonus result = (OneDailyBonus)OneDailyBonus.DeSerialize(stream, codecOptions);
            
            db.bonuses.Add(result);
        }
        
        return db;
        
    }

    #endregion
}

class DailyBonus
{
    public int Id;
    public List<GamePrize> prizes = new List<GamePrize>();

    public DailyBonus(XmlNode node)
    {
        Id = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "Id", -1);

        foreach (XmlNode prizeNode in node.ChildNodes)
        {
            GamePrize new_prize = GamePrize.GetGamePrizeGenerator(prizeNode);
            if (new_prize != null)
                prizes.Add(new_prize);
        }
    }
}

class OneDailyBonus
{
    public bool taken;
    
    public List<Reward> rewards = new List<Reward>(); 

    public OneDailyBonus(ServerDataCollections sdc, DailyBonus bonus, LobbyLogin login)
    {
        foreach (GamePrize prize in bonus.prizes)
        { 
            Reward new_reward = prize.GetReward( sdc, login, login.Person );
            if (new_reward!=null)
                rewards.Add(new_reward);
        }
    }

    public OneDailyBonus()
    {
    }

    public OneDailyBonus(List<Reward> list)
    {
        // Keeps the caller's list object itself, so later changes to that list also show up here.
        this.rewards = list;
    }

    #region SmartSerializable

    public static void Serialize(uLink.BitStream stream, object value, params object[] codecOptions)
    {
        OneDailyBonus db = (OneDailyBonus)value;
        stream.Write<bool>(db.taken);      
        stream.Write<int>(db.rewards.Count);

        foreach (Reward key in db.rewards)
        {
            key.Serialize(stream);
        }        
    }

    public static object DeSerialize(uLink.BitStream stream, params object[] codecOptions)
    {
        OneDailyBonus db = new OneDailyBonus();

        db.taken = stream.Read<bool>();
        
        int cnt = stream.Read<int>();
        for (int i = 0; i < cnt; i++)
        {
            // Each Reward constructor must read exactly what Reward.Serialize wrote. Otherwise
            // every later field in the stream is read from the wrong position.
            Reward d = new Reward(stream);
            db.rewards.Add(d);
        }
       
        return db;

    }

    #endregion
}
