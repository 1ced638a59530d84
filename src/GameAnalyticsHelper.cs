/*
 * Builds URL-style key=value query strings for player events (currency payments, item, feature and
 * guild purchases, kills, deaths, class and level progress, logouts, instance and game counts) and
 * passes each to the auth server protocol system on the TCP transport. Each event carries an event
 * name and the player's session id. Every Send method first drops the event when the login or its
 * session id is missing, then builds its parameters and calls SendTrack. SendTrack does nothing if
 * the transport, TCP manager or auth server system is absent. The builders share one StringBuilder
 * without locking, so they must not run concurrently.
 */
using System.Text;
using Assets.Scripts.CommonServerData.Entries;
using UnityEngine;

internal class GameAnalyticsHelper
{
	private TransportManager transport;

	private ILogger logger;

	/// <summary>
	/// Shared scratch buffer for the builder methods. Each method empties it before appending, so
	/// the previous event's text never carries into the next.
	/// </summary>
	private StringBuilder sb = new StringBuilder();

	public GameAnalyticsHelper(TransportManager _transport, ILogger _logger)
	{
		this.transport = _transport;
		this.logger = _logger;
	}

	public void SendPaymentTrack(LobbyLogin login, CurrencyType currencyType, int currencycount, GetCurrencySource source)
	{
		if (login == null || string.IsNullOrEmpty(login.sessionId))
		{
			return;
		}
		// Setting Length to zero empties the reused buffer without allocating a new one.
		this.sb.Length = 0;
		// The currency type is sent as its integer enum value, while Source is sent as the enum
		// member's name.
		this.sb.Append("loginId=").Append(login.loginId).Append("&VirtualCurrencyAmount=").Append(currencycount);
		this.sb.Append("&GameCurrencyType=").Append((int)currencyType);
		this.sb.Append("&Source=").Append(source.ToString());
		// These pairs are the same literal suffix for every payment event, whatever the arguments.
		this.sb.Append("&PaymentType=1&Revenue=0&RevenueCurrency=RUB&Payout=0&PayoutCurrency=RUB&IsFreeAction=true");
		this.SendTrack("BuyEmerald", login.sessionId, this.sb.ToString());
	}

	public void SendBuyItemTrack(LobbyLogin login, Item item, int currency, CurrencyType currencyType, int count, bool IsFree, BuyItemSource source)
	{
		if (login == null || item == null || string.IsNullOrEmpty(login.sessionId))
		{
			return;
		}
		this.sb.Length = 0;
		this.sb.Append("loginId=").Append(login.loginId);
		this.sb.Append("&ItemType=").Append(item.itemType.ToString());
		// The item's own ToTrackJson text is appended unescaped, like every other value in these
		// strings.
		this.sb.Append("&Item=").Append(item.ToTrackJson());
		this.sb.Append("&Source=").Append(source.ToString());
		this.sb.Append("&eventGroup=Purchase");
		this.sb.Append("&VirtualCurrencyAmount=").Append(currency.ToString());
		// Despite its key, VirtualCurrencyName carries the numeric enum value of the currency
		// type, not a name.
		this.sb.Append("&VirtualCurrencyName=").Append(((int)currencyType).ToString());
		// Appending string.Empty keeps the key with an empty value, e.g.
		// "...&GameCurrency=&Quantity=2".
		this.sb.Append("&GameCurrency=" + string.Empty);
		this.sb.Append("&Quantity=").Append(count.ToString());
		// IsFree is written as lowercase "true" or "false". By contrast, isFirstGame in the kill
		// and death events uses bool.ToString, which gives "True" or "False".
		this.sb.Append("&IsFreeAction=").Append((!IsFree) ? "false" : "true");
		this.SendTrack("BuyItem", login.sessionId, this.sb.ToString());
	}

	public void SendBuyFeatureTrack(LobbyLogin login, ItemType itemtype, string featureSubType, int currency, CurrencyType currencyType, int count, bool IsFree)
	{
		if (login == null || string.IsNullOrEmpty(login.sessionId))
		{
			return;
		}
		this.sb.Length = 0;
		// The feature type is sent as the ItemType member name. featureSubType is passed through
		// verbatim, and a null appends nothing, leaving the value empty.
		this.sb.Append("loginId=").Append(login.loginId).Append("&FeatureType=").Append(itemtype.ToString());
		this.sb.Append("&FeatureSubType=").Append(featureSubType);
		this.sb.Append("&eventGroup=Purchase");
		this.sb.Append("&VirtualCurrencyAmount=").Append(currency.ToString());
		this.sb.Append("&VirtualCurrencyName=").Append(((int)currencyType).ToString());
		this.sb.Append("&GameCurrency=" + string.Empty);
		this.sb.Append("&Quantity=").Append(count.ToString());
		this.sb.Append("&IsFreeAction=").Append((!IsFree) ? "false" : "true");
		this.SendTrack("BuyFeature", login.sessionId, this.sb.ToString());
	}

	public void SendBuyGuildTrack(LobbyLogin login, int currency, CurrencyType currencyType)
	{
		if (login == null || string.IsNullOrEmpty(login.sessionId))
		{
			return;
		}
		this.sb.Length = 0;
		this.sb.Append("loginId=").Append(login.loginId);
		// Guild creation always reports this fixed feature type and subtype, a quantity of one,
		// and a non-free action.
		this.sb.Append("&FeatureType=Guild&FeatureSubType=GuildEstablish&eventGroup=Purchase");
		this.sb.Append("&VirtualCurrencyAmount=").Append(currency.ToString());
		this.sb.Append("&VirtualCurrencyName=").Append(((int)currencyType).ToString());
		this.sb.Append("&GameCurrency=" + string.Empty);
		this.sb.Append("&Quantity=1&IsFreeAction=false");
		this.SendTrack("GuildEstablish", login.sessionId, this.sb.ToString());
	}

	internal void SendKillTrack(LobbyLogin killer, int killerType, int victimType, string levelName, int itemId, Vector3 victimPosition, Vector3 killerPosition, bool isFirstSession)
	{
		if (killer == null || string.IsNullOrEmpty(killer.sessionId))
		{
			return;
		}
		this.sb.Length = 0;
		// Both types arrive as ints and are cast to PersonType so their names are sent; an int
		// with no matching member prints as its number. The kill event lists the killer type
		// first.
		this.sb.Append("loginId=").Append(killer.loginId).Append("&KillerType=").Append(((PersonType)killerType).ToString()).Append("&VictimType=").Append(((PersonType)victimType).ToString());
		// The Map pair is left out entirely when the level name is null or empty.
		if (!string.IsNullOrEmpty(levelName))
		{
			this.sb.Append("&Map=").Append(levelName);
		}
		this.sb.Append("&ItemId=").Append(itemId.ToString());
		// Casting to int truncates toward zero, e.g. x = -3.7 becomes -3 and 12.9 becomes 12.
		this.sb.Append("&VictimX=").Append((int)victimPosition.x);
		this.sb.Append("&VictimY=").Append((int)victimPosition.y);
		this.sb.Append("&VictimZ=").Append((int)victimPosition.z);
		this.sb.Append("&KillerX=").Append((int)killerPosition.x);
		this.sb.Append("&KillerY=").Append((int)killerPosition.y);
		this.sb.Append("&KillerZ=").Append((int)killerPosition.z);
		this.sb.Append("&isFirstGame=").Append(isFirstSession.ToString());
		this.SendTrack("Kill", killer.sessionId, this.sb.ToString());
	}

	internal void SendDeathTrack(LobbyLogin victim, int killerType, int victimType, string levelName, int itemId, Vector3 victimPosition, Vector3 killerPosition, bool isFirstSession)
	{
		if (victim == null || string.IsNullOrEmpty(victim.sessionId))
		{
			return;
		}
		this.sb.Length = 0;
		// Sends the same keys as SendKillTrack, with the victim type listed first, but attributes
		// the event to the victim's login and session id.
		this.sb.Append("loginId=").Append(victim.loginId).Append("&VictimType=").Append(((PersonType)victimType).ToString()).Append("&KillerType=").Append(((PersonType)killerType).ToString());
		if (!string.IsNullOrEmpty(levelName))
		{
			this.sb.Append("&Map=").Append(levelName);
		}
		this.sb.Append("&ItemId=").Append(itemId.ToString());
		this.sb.Append("&VictimX=").Append((int)victimPosition.x);
		this.sb.Append("&VictimY=").Append((int)victimPosition.y);
		this.sb.Append("&VictimZ=").Append((int)victimPosition.z);
		this.sb.Append("&KillerX=").Append((int)killerPosition.x);
		this.sb.Append("&KillerY=").Append((int)killerPosition.y);
		this.sb.Append("&KillerZ=").Append((int)killerPosition.z);
		this.sb.Append("&isFirstGame=").Append(isFirstSession.ToString());
		this.SendTrack("Death", victim.sessionId, this.sb.ToString());
	}

	public void SendHighClassTrack(LobbyLogin login)
	{
		if (login == null || string.IsNullOrEmpty(login.sessionId))
		{
			return;
		}
		int highClassLevel;
		PersonType pType;
		// GetHighClass returns the level and person type through out parameters; nothing is sent
		// unless the level is above zero.
		login.GetHighClass(out highClassLevel, out pType);
		if (highClassLevel > 0)
		{
			// string.Concat over objects calls ToString on each one, so pType appears as its enum
			// name, e.g. "HighClass=<name>&loginId=42".
			string paramsString = string.Concat(new object[]
			{
				"HighClass=",
				pType,
				"&loginId=",
				login.loginId
			});
			this.SendTrack("HighClass", login.sessionId, paramsString);
		}
	}

	public void SendLevelUpTrack(LobbyLogin login)
	{
		if (login == null || string.IsNullOrEmpty(login.sessionId))
		{
			return;
		}
		// The reported level is the login's MaxPersonSkill value.
		string paramsString = string.Concat(new object[]
		{
			"Level=",
			login.MaxPersonSkill,
			"&loginId=",
			login.loginId
		});
		this.SendTrack("Levelup", login.sessionId, paramsString);
	}

	internal void SendLogoutTrack(LobbyLogin login)
	{
		if (login == null || string.IsNullOrEmpty(login.sessionId))
		{
			return;
		}
		string paramsString = "loginId=" + login.loginId;
		this.SendTrack("Logout", login.sessionId, paramsString);
	}

	internal void SendEnterInstanceTrack(LobbyLogin login)
	{
		if (login == null || string.IsNullOrEmpty(login.sessionId))
		{
			return;
		}
		string paramsString = string.Concat(new object[]
		{
			"EnterInstanceCount=",
			login.EnterInstanceCount,
			"&loginId=",
			login.loginId
		});
		this.SendTrack("EnterInstanceCount", login.sessionId, paramsString);
	}

	internal void SendPlayedGamesTrack(LobbyLogin login)
	{
		if (login == null || string.IsNullOrEmpty(login.sessionId))
		{
			return;
		}
		string paramsString = string.Concat(new object[]
		{
			"PlayedGamesCount=",
			login.PlayedGamesCount,
			"&loginId=",
			login.loginId
		});
		this.SendTrack("PlayedGamesCount", login.sessionId, paramsString);
	}

	/// <summary>
	/// This is also callable directly with a prebuilt string, so it rechecks the session id itself.
	/// Each step of transport, then TcpManager, then SystemAuthServer is null-checked, and a
	/// missing one drops the event with no error or log.
	/// </summary>
	public void SendTrack(string eventType, string sessionId, string paramsString)
	{
		if (string.IsNullOrEmpty(sessionId))
		{
			return;
		}
		if (this.transport != null)
		{
			TcpConnectionManager tcpManager = this.transport.TcpManager;
			if (tcpManager != null)
			{
				// The event is handed to whatever SystemAuthServer instance the TCP manager
				// returns for that type.
				Shooter.Transport.Protocol.SystemAuthServer systemAuthServer = tcpManager.GetSystem<Shooter.Transport.Protocol.SystemAuthServer>();
				if (systemAuthServer != null)
				{
					systemAuthServer.SendTrack(eventType, sessionId, paramsString);
				}
			}
		}
	}
}
