using System;
using System.Collections.Generic;
using System.Xml;
using Assets.Scripts.Utils.Common;

namespace Assets.Scripts.CommonServerData.Entries
{
    /// <summary>
    /// Бонусы за посещение
    /// </summary>
	class OneDayBonus
	{
        /// <summary>
        /// День
        /// </summary>
		public int dayId;

        /// <summary>
        /// Бонус за отправку
        /// </summary>
		public int sendBonusId = -1;

        /// <summary>
        /// Бонус за прием
        /// </summary>
        public int receiveBonusId = -1;

        /// <summary>
		/// Id события
		/// </summary>
        public int eventId = -1;

		public OneDayBonus(XmlNode node)
		{
			// The day index a bonus is stored under. It is looked up against the days counted
			// since startDay, reduced modulo dayModulo.
			dayId = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "DayId", 0);
			sendBonusId = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "SendBonusId", -1);
			receiveBonusId = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "ReceiveBonusId", -1);
			eventId = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "EventId", -1);
		}
	}

    /// <summary>
    /// Бонусы за посещение
    /// </summary>
	class FriendBonus
	{
		public FriendBonus(XmlNode parent)
		{
			// dayModulo is static, so every FriendBonus that is constructed overwrites it for all
			// instances.
			dayModulo = Assets.Scripts.Utils.Common.XmlUtils.getInt(parent, "DayModulo", 6);

			foreach (XmlNode node in parent.ChildNodes)
			{
				if (node.Name == "OneDayBonus")
				{
					OneDayBonus bonus = new OneDayBonus(node);
					// A repeated DayId replaces the earlier entry; the last one in document order
					// wins.
					dayBonuses[bonus.dayId] = bonus;
				}
			}
		}

		/// <summary>
		/// Дата отсчета
		/// </summary>
        private static	DateTime startDay = new DateTime( 2000, 3 , 1,0,0,0 );

		/// <summary>
		/// Перечень бонусов
		/// </summary>
        private Dictionary <int,OneDayBonus> dayBonuses = new Dictionary< int, OneDayBonus>();

		/// <summary>
		/// Длительность периода повторения бонусов за посещение
		/// </summary>
		private static int dayModulo = 6;

		/// <summary>
		/// Возвращает информацию по бонусам за посещение
		/// </summary>
		internal void GetTodayFriendBonusInfo(out int sendBonusId, out int receiveBonusId, out int eventId)
		{
			sendBonusId = -1;
			receiveBonusId = -1;
			eventId = -1;

			// Whole days since the start date, reduced modulo the period. For example, 13 days
			// with a modulo of 6 gives day 1. The value uses local time, and a DayModulo of 0
			// would throw here.
			int day = (int)(DateTime.Now.Subtract(startDay).TotalDays) % dayModulo;
			
			// Days with no configured entry return -1 for all three ids.
			if (dayBonuses.ContainsKey(day))
			{
				OneDayBonus bonus = dayBonuses[day];

				sendBonusId = bonus.sendBonusId;
				receiveBonusId = bonus.receiveBonusId;
				eventId = bonus.eventId;
			}
		}
    }

    /// <summary>
    /// Бонус за участие в матче
    /// </summary>
	class GameBonus
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		public GameBonus(XmlNode parent)
		{
			bonusId = Assets.Scripts.Utils.Common.XmlUtils.getInt(parent, "Id", -1);
			Gold = Assets.Scripts.Utils.Common.XmlUtils.getInt(parent, "Gold", 0);
			Diamond = Assets.Scripts.Utils.Common.XmlUtils.getInt(parent, "Diamond", 0);
			

			foreach (XmlNode node in parent.ChildNodes)
			{
				if (node.Name == "ItemInBonus")
				{
					// Each ItemInBonus child replaces the previous one, so only the last child
					// takes effect.
					itemInBonus = new ItemInBonus();
					itemInBonus.Id = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "ItemId", -1);
					itemInBonus.Count = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "Count", 0);
					itemInBonus.UniqId = 0; // зарезервированно
				}
			}
		}

		/// <summary>
		/// Id
		/// </summary>
		public int bonusId;

		/// <summary>
		/// Набор предметов за участие в матче
		/// </summary>
		public ItemInBonus itemInBonus;

		/// <summary>
		/// Кол-во бонусного золота
		/// </summary>
		public int Gold;

		/// <summary>
		/// Количество бонусного алмаза
		/// </summary>
		public int Diamond;

		/// <summary>
		/// Информация о предметах
		/// </summary>
		internal void getBonusInfo(out int itemId, out int itemCount)
		{
			// With no item configured, the outputs are -1 and 0.
			if (itemInBonus == null)
			{
				itemId = -1;
				itemCount = 0;
				return;
			}
			itemId = itemInBonus.Id;
			itemCount = itemInBonus.Count;
		}

	}

    /// <summary>
    /// Серии бонусов
    /// </summary>
	class GameEvent
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		public GameEvent(XmlNode node)
		{
			EventId = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "EventId", -1);
			// The event type is lowercased here because GetGameEventType matches case-sensitively.
			gameEventType = EntryHelper.GetGameEventType(Assets.Scripts.Utils.Common.XmlUtils.getString(node, "EventType", string.Empty).ToLower());
			Value = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "Value", 0);
		}

		/// <summary>
		/// ID
		/// </summary>
		public int EventId = -1;

		/// <summary>
		/// Тип события
		/// </summary>
		public GameEventType gameEventType;

		/// <summary>
		/// Количество необходимых повторов для получения бонусов
		/// </summary>
		public int Value;
	}

    /// <summary>
    /// Награда за пвп
    /// </summary>
	class GameReward
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		public GameReward(XmlNode node)
		{
			Position = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "Position", 1);
			GoldReward = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "GoldReward", 0);
			DiamondReward = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "DiamondReward", 0);
		}

	    /// <summary>
		/// Позиция
		/// </summary>
		public int Position;

		/// <summary>
		/// Количество золота
		/// </summary>
		public int GoldReward;

		/// <summary>
		/// Количество алмазов
		/// </summary>
		public int DiamondReward;
	}

    /// <summary>
    /// Награда победителю матча
    /// </summary>
	class GameWinnerReward 
	{
		/// <summary>
		/// Ранг патрона
		/// </summary>
		private int AmmoRank = -1;

		/// <summary>
		/// Ранг птицы
		/// </summary>
		private int BirdRank = -1;

		/// <summary>
		/// Информация о предмете
		/// </summary>
		private int ItemId = -1;

        /// <summary>
        /// Минимальное кол-во участников для получения награды в игре
        /// </summary>
        public int MinPersonCount = 3;

		/// <summary>
		/// Конструктор
		/// </summary>
		internal GameWinnerReward(XmlNode node)
		{
			gold = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "Gold", 0);
			emerald = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "Emerald", 0);

			AmmoRank = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "AmmoRank", -1);
			BirdRank = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "BirdRank", -1);
			ItemId = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "ItemId", -1);
			ItemCount = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "Count", 0);
            // A match needs at least this many participants for the reward to be granted. The
            // default is 3.
            MinPersonCount = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "MinPersonCount", 3);
		}

		/// <summary>
		/// Определяет какие состовляют награду
		/// </summary>
		internal int GetRewardItemId(PersonType personType, ServerDataCollections sdc)
		{
			// Precedence is an explicit ItemId, then AmmoRank, then BirdRank. Only the first one
			// that is set, meaning not -1, is used.
			if (ItemId != -1)
				return ItemId;

			if (AmmoRank != -1)
				return sdc.GetAmmoByPersonTypeAndRank(personType, AmmoRank).ItemId;

			if (BirdRank != -1)
				return sdc.GetBirdInfo(personType, BirdRank).ItemId;

			// A result of -1 means the reward contains no item.
			return -1;
		}

		/// <summary>
		/// Информация о золоте
		/// </summary>
		public int gold;

		/// <summary>
		/// Информация о алмазах
		/// </summary>
		public int emerald;

		/// <summary>
		/// Стак выдаваемых предметов
		/// </summary>
		public int ItemCount;
	}
}
