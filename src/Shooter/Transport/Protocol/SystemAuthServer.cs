/*
 * Server-side endpoint of the "AS" command system. It builds outgoing commands for login, account,
 * rating, guild, tournament, tracking and payment traffic, and routes incoming commands through
 * the base Callbacks table to handlers that decode parameters and then raise events or update
 * LobbyLogin objects directly. Outgoing commands come from GetTcpCommand and are filled with
 * AddParameter in a fixed order that the peer reads back. Some are wrapped by GetTranslateCommand
 * so the "TR" system forwards them to a rating or auth node. Most incoming handlers return early
 * when nothing subscribes; otherwise they rewind the command and read it field by field. A
 * request-reply path keeps callbacks in ReturnedCallbacks, keyed by the request's first integer
 * parameter and fired when an "RC" command carries that id back.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.CommonServerData.Entries;
using Jalvivio.Client.Utils.Transport;
using Jalvivio.Utils.Sockets;
using UnityEngine;

namespace Shooter.Transport.Protocol
{
	/// <summary>
	/// Command system registered under SysCode "AS". Incoming command codes map to handlers in the
	/// inherited Callbacks table. Each handler reads parameters in exactly the order the sender
	/// wrote them, so any change to a wire layout must be made on both sides.
	/// </summary>
	internal class SystemAuthServer : SystemBase
	{
		/// <summary>
		/// Stores this object in the static Instance, so the most recently constructed instance is
		/// the one Instance returns. Each incoming code is then bound to its handler.
		/// internalPingCallback is subscribed to the ping event here, before any outside code can
		/// subscribe. That makes it the first handler invoked, and it reads the ping id while the
		/// command is still at its first parameter.
		/// </summary>
		public SystemAuthServer() : base(SysCode)
		{
			SystemAuthServer.Instance = this;
			this.Callbacks[SystemAuthServer.GetTicketRequest] = OnGetTicketReceived;
			this.Callbacks[SystemAuthServer.GetAuthRequest] = OnGetAuthReceived;
			this.Callbacks[SystemAuthServer.GetPingCommand] = OnPingCommand;
			this.Callbacks[SystemAuthServer.RequestLoginCommand] = OnRequestLogin;
			this.Callbacks[SystemAuthServer.LoginAccountChangeCommand] = OnLoginAccountChangeCommand;
			this.Callbacks[SystemAuthServer.RatingPositionCommand] = OnRatingPosition;
			this.Callbacks[SystemAuthServer.LoginParamsStringCommand] = OnLoginParamsString;
			this.Callbacks[SystemAuthServer.ReceiveBonusCommand] = OnReceiveBonusCommand;
			this.Callbacks[SystemAuthServer.RaitingAchievement] = OnRaitingAchievement;
			this.Callbacks[SystemAuthServer.XmlChangedCommand] = OnXmlChanged;
			this.Callbacks[SystemAuthServer.sCommandFriendLevelUp] = OnFriendLevelUp;
			this.Callbacks[SystemAuthServer.PriceInfoCommand] = OnPriceInfo;
			this.Callbacks[SystemAuthServer.LoginKickCommand] = OnLoginKick;
			this.Callbacks[SystemAuthServer.ResultTournamentCommand] = OnResultTournament;
			this.Callbacks[SystemAuthServer.sCommandGoldPayments] = OnCommandGoldPayments;
			this.Callbacks[SystemAuthServer.sCommandPaymentOffer] = OnCommandPaymentOffer;
			this.Callbacks[SystemAuthServer.sCommandLoginRating] = OnCommandLoginRating;
			this.Callbacks[SystemAuthServer.FriendReferesInfoCommand] = OnFriendReferesInfo;
			this.Callbacks[SystemAuthServer.sCommandLoginsInfo] = OnLoginsInfo;
			this.Callbacks[SystemAuthServer.GuildRatingsCommand] = OnGuildRating;

			this.OnPingCommandReceived += new ReceiveCommandHandler(this.internalPingCallback);

			this.Callbacks[sCommandReturnedCallbacks] = OnReturnedCallback;
		}

		public event ReceiveCommandHandler GetTicketReceived;

		public event ReceiveCommandHandler GetAuthReceived;

		public event ReceiveCommandHandler OnPingCommandReceived;

		public event ReceiveCommandHandler OnRequestLoginReceived;

		public event ReceiveCommandHandler OnLoginAccountChangeCommandReceived;

		public event SystemAuthServer.OnRatingPositionReceive OnRatingPositionReceived;

		public event ReceiveCommandHandler OnGuildRatingReceived;

		public event SystemAuthServer.LoginParamsStringCommandHandler OnLoginParamsStringReceived;

		public event SystemAuthServer.ReceiveBonusHandler OnReceiveBonus;

		public event Action<List<int>, List<int>, bool> OnRaitingAchievementReceived;

		public event Action<List<int>> OnResultTournamentReceived;

		public event Action<string, string> OnXmlChangedReceived;

		public event Action<int, int, int> OnFriendLevelUpReceived;

		public event SystemAuthServer.PriceInfoReceivedHandler OnPriceInfoReceived;

		public event SystemAuthServer.LoginKickHandler LoginKick;

		public event Action<LobbyLogin> OnMoneyChange;

		public event Action<LobbyLogin> OnLoginRatingReceived;

		public event Action<int, int, int> OnFriendReferesInfoReceived;

		public event Action<int, string, LoginsInfoData> OnLoginsInfoReceived;

		/// <summary>
		/// Completes a request sent through Send with a callback. The first integer of the "RC"
		/// command is the id that was recorded from the request's first parameter. The callback
		/// receives the command with that id already read, so its first Next call returns the
		/// following parameter.
		/// </summary>
		internal void OnReturnedCallback(ISocketCommand command)
		{
			command.SaveParameters = false;
			command.Reset();
			int callbackId = command.NextAsInteger();
			// Scanning from the end means that when two pending entries share an id, the newest
			// one fires first. Only that entry is removed, and the older one stays until a later
			// reply or pruning. An id with no match is ignored.
			for (int i = ReturnedCallbacks.Count - 1; i >= 0; i--)
			{
				SystemAuthServer.TimeAction action = ReturnedCallbacks[i];
				if (action.Id == callbackId)
				{
					action.collback(command);
					ReturnedCallbacks.RemoveAt(i);
					break;
				}
			}
		}

		/// <summary>
		/// Sends a command and registers collback to run when an "RC" reply arrives with the same
		/// id. The id is taken from the command's first parameter, so callers must add a unique
		/// integer as the first AddParameter.
		/// </summary>
		internal void Send(Connection connection, ISocketCommand command, Action<ISocketCommand> collback)
		{
			// Entries older than 120 seconds of Unity Time.time are discarded. For example, at
			// Time.time 300 the cutoff is 180: an entry created at 170 is removed, and one created
			// at 185 stops the loop. Pruning happens only here, so stale entries stay in the list
			// until the next Send.
			float now = Time.time - 120f;
			// Entries are appended in time order. This loop walks from the start and stops at the
			// first entry newer than the cutoff.
			while (ReturnedCallbacks.Count > 0)
			{
				SystemAuthServer.TimeAction action = ReturnedCallbacks[0];
				if (action.createTime < now)
				{
					ReturnedCallbacks.RemoveAt(0);
				}
				else
				{
					break;
				}
			}
			// Rewinds the freshly built command so NextAsInteger returns the first parameter the
			// caller added. The callback is recorded before sending so that a fast reply can
			// already find it.
			command.Reset();
			SystemAuthServer.TimeAction action2 = new SystemAuthServer.TimeAction
			{
				Id = command.NextAsInteger(),
				createTime = Time.time,
				collback = collback
			};
			ReturnedCallbacks.Add(action2);
			this.Send(connection, command);
		}

		/// <summary>
		/// Builds a command addressed to the "TR" system that carries a target node type, system
		/// code and command code as its first three parameters. Callers append their own payload
		/// after these. For example, SendDissolveGuild produces (Rating, "RT", "DG", guildId).
		/// </summary>
		protected ISocketCommand GetTranslateCommand(NodeType nodeType, string dst_systemcode, string dst_commandcode)
		{
			ISocketCommand translateCommand = this.GetTcpCommand(sTranslateSystem, sTranslateCommand);
			translateCommand.AddParameter((int) nodeType);
			translateCommand.AddParameter(dst_systemcode);
			translateCommand.AddParameter(dst_commandcode);
			return translateCommand;
		}

		/// <summary>
		/// Sends an empty ticket request. The reply comes back under the same code and is delivered
		/// through OnGetTicketReceived, where a subscriber can decode it with ParseGetTicket.
		/// </summary>
		public void GetTicket()
		{
			ISocketCommand command = this.GetTcpCommand(SysCode, GetTicketRequest);
			this.Send(this.Connection, command);
		}

		/// <summary>
		/// The command is rewound once before the event is raised, not once per subscriber. If
		/// several handlers each parse it, reads continue from wherever the previous handler
		/// stopped.
		/// </summary>
		protected virtual void OnGetTicketReceived(ISocketCommand command)
		{
			if (this.GetTicketReceived == null)
			{
				return;
			}
			command.SaveParameters = false;
			command.Reset();
			this.GetTicketReceived(command);
		}

		/// <summary>
		/// Reads one string from the command's current position. It depends on the caller having
		/// rewound the command, as OnGetTicketReceived does.
		/// </summary>
		public static SystemAuthServer.GetTicketData ParseGetTicket(ISocketCommand command)
		{
			return new SystemAuthServer.GetTicketData
			{
				ticket = command.NextAsString()
			};
		}

		/// <summary>
		/// Sends the ticket and then the node type. The reply carries an error code that
		/// ParseGetAuth reads.
		/// </summary>
		public void GetAuth(string ticket, int nodeType)
		{
			ISocketCommand command = this.GetTcpCommand(SysCode, GetAuthRequest);
			command.AddParameter(ticket);
			command.AddParameter(nodeType);
			this.Send(this.Connection, command);
		}

		protected virtual void OnGetAuthReceived(ISocketCommand command)
		{
			if (GetAuthReceived == null)
			{
				return;
			}
			command.SaveParameters = false;
			command.Reset();
			GetAuthReceived(command);
		}

		public static SystemAuthServer.GetAuthData ParseGetAuth(ISocketCommand command)
		{
			return new SystemAuthServer.GetAuthData
			{
				errorCode = command.NextAsInteger()
			};
		}

		/// <summary>
		/// A constant 1 is written between CurrentOnline and ip. The receiver reads six fields in
		/// the order MaxOnline, CurrentOnline, 1, ip, port, version.
		/// </summary>
		public void GetNodeParams(int MaxOnline, int CurrentOnline, string ip, int port, string version)
		{
			ISocketCommand command = this.GetTcpCommand(SysCode, GetNodeParamsRequest);
			command.AddParameter(MaxOnline);
			command.AddParameter(CurrentOnline);
			command.AddParameter(1);
			command.AddParameter(ip);
			command.AddParameter(port);
			command.AddParameter(version);
			this.Send(this.Connection, command);
		}

		/// <summary>
		/// Read order is ticket, loginId, bonusId, sessionId, tokenRequestId. The struct's fields
		/// are filled in that wire order.
		/// </summary>
		public static SystemAuthServer.RequestLoginData ParseRequestLogin(ISocketCommand command)
		{
			return new SystemAuthServer.RequestLoginData
			{
				ticket = command.NextAsString(),
				loginId = command.NextAsInteger(),
				bonusId = command.NextAsInteger(),
				sessionId = command.NextAsString(),
				tokenRequestId = command.NextAsString()
			};
		}

		protected virtual void OnRequestLogin(ISocketCommand command)
		{
			if (this.OnRequestLoginReceived == null)
			{
				return;
			}
			command.SaveParameters = false;
			command.Reset();
			this.OnRequestLoginReceived(command);
		}

		/// <summary>
		/// Answers a login request under the same "R2" code used for the incoming request.
		/// tokenRequestId is sent back so the reply carries the value from ParseRequestLogin.
		/// </summary>
		public void RequestLogin(Errors respCode, int loginId, string ticket, bool isNew, string tokenRequestId)
		{
			ISocketCommand command = this.GetTcpCommand(SysCode, RequestLoginCommand);
			command.AddParameter((int) respCode);
			command.AddParameter(loginId);
			command.AddParameter(ticket);
			command.AddParameter(isNew);
			command.AddParameter(tokenRequestId);
			this.Send(this.Connection, command);
		}

		/// <summary>
		/// Reply to SendLoginAccountChangeCommand. Subscribers decode the raw command with
		/// ParseLoginAccountParams.
		/// </summary>
		protected virtual void OnLoginAccountChangeCommand(ISocketCommand command)
		{
			if (this.OnLoginAccountChangeCommandReceived == null)
			{
				return;
			}
			command.SaveParameters = false;
			command.Reset();
			this.OnLoginAccountChangeCommandReceived(command);
		}

		/// <summary>
		/// The incoming layout differs from the outgoing one. This reads loginId, success, summ,
		/// itemId, autoTake, reason, fromInst, source, lAfterUpdate, buyParams. The struct declares
		/// success before loginId, but the initializer assigns in wire order, and that order is
		/// what matters.
		/// </summary>
		public static SystemAuthServer.LoginAccountParams ParseLoginAccountParams(ISocketCommand command)
		{
			return new SystemAuthServer.LoginAccountParams
			{
				loginId = command.NextAsInteger(),
				success = command.NextAsBoolean(),
				summ = command.NextAsInteger(),
				itemId = command.NextAsInteger(),
				autoTake = command.NextAsBoolean(),
				reason = command.NextAsInteger(),
				fromInst = command.NextAsBoolean(),
				source = command.NextAsInteger(),
				lAfterUpdate = command.NextAsInteger(),
				buyParams = command.NextAsString()
			};
		}

		/// <summary>
		/// Echoes a ping id back to the sender under the "PI" code.
		/// </summary>
		private void PingCommand(int id)
		{
			ISocketCommand command = this.GetTcpCommand(SysCode, GetPingCommand);
			command.AddParameter(id);
			this.Send(this.Connection, command);
		}

		/// <summary>
		/// The constructor subscribes internalPingCallback, so this event is non-null and every
		/// ping is answered unless that handler is removed.
		/// </summary>
		protected virtual void OnPingCommand(ISocketCommand command)
		{
			if (this.OnPingCommandReceived == null)
			{
				return;
			}
			command.SaveParameters = false;
			command.Reset();
			this.OnPingCommandReceived(command);
		}

		/// <summary>
		/// Relies on OnPingCommand having rewound the command, so the integer read here is the
		/// ping's first parameter.
		/// </summary>
		private void internalPingCallback(ISocketCommand command)
		{
			int id = command.NextAsInteger();
			this.PingCommand(id);
		}

		/// <summary>
		/// Routed through the translate system to the auth node's "DS" system. The payload is
		/// loginId, then level, after the three translate header parameters.
		/// </summary>
		internal void SendLoginLevel(int loginId, int level)
		{
			ISocketCommand translateCommand = this.GetTranslateCommand(NodeType.Auth, sAuthSystem, LoginLevelCommand);
			translateCommand.AddParameter(loginId);
			translateCommand.AddParameter(level);
			this.Send(this.Connection, translateCommand);
		}

		internal void SendLoginLanguage(int loginId, string code)
		{
			ISocketCommand translateCommand = this.GetTranslateCommand(NodeType.Auth, sAuthSystem, LoginLanguageCommand);
			translateCommand.AddParameter(loginId);
			translateCommand.AddParameter(code);
			this.Send(this.Connection, translateCommand);
		}

		internal void SendLoginNew(int loginId, bool isNew)
		{
			ISocketCommand command = this.GetTcpCommand(SysCode, LoginIsNewCommand);
			command.AddParameter(loginId);
			command.AddParameter(isNew);
			this.Send(this.Connection, command);
		}

		internal void GetFriendReferersInfo(int loginId)
		{
			ISocketCommand command = this.GetTcpCommand(SysCode, FriendReferesInfoCommand);
			command.AddParameter(loginId);
			this.Send(this.Connection, command);
		}

		/// <summary>
		/// The same online count is written twice. The receiver reads two integers.
		/// </summary>
		internal void SendLobbyOnline(int ionline)
		{
			ISocketCommand command = this.GetTcpCommand(SysCode, sCommandGetOnLineStatistic);
			command.AddParameter(ionline);
			command.AddParameter(ionline);
			this.Send(this.Connection, command);
		}

		internal void SendDissolveGuild(int guildId)
		{
			ISocketCommand translateCommand = this.GetTranslateCommand(NodeType.Rating, sRatingSystem, DissolveGuildCommand);
			translateCommand.AddParameter(guildId);
			this.Send(this.Connection, translateCommand);
		}

		internal void SendGuildRatingsRequest()
		{
			ISocketCommand translateCommand = this.GetTranslateCommand(NodeType.Rating, sRatingSystem, GuildRatingsCommand);
			this.Send(this.Connection, translateCommand);
		}

		/// <summary>
		/// The diamond-grant helpers here and below differ only in reason. Each one sends itemId
		/// -1, autoTake false, fromInst false, BuyItemSource.None and empty buyParams, with a
		/// session id from getSessionIdForTrack for this count and source.
		/// </summary>
		internal void AddDailyBonusInDiamond(LobbyLogin login, int count, GetCurrencySource source)
		{
			string sessionId = login.getSessionIdForTrack(count, source);
			this.SendLoginAccountChangeCommand(login.loginId, count, -1, false, AccountChangeReason.DailyBonus, false,
				sessionId, BuyItemSource.None, source, string.Empty);
		}

		internal void AddGameRewardInDiamonds(LobbyLogin login, int count, GetCurrencySource source)
		{
			string sessionId = login.getSessionIdForTrack(count, source);
			this.SendLoginAccountChangeCommand(login.loginId, count, -1, false, AccountChangeReason.GameReward, false,
				sessionId, BuyItemSource.None, source, string.Empty);
		}

		internal void AddOfferRewardInDiamonds(LobbyLogin login, int count, GetCurrencySource source)
		{
			string sessionId = login.getSessionIdForTrack(count, source);
			this.SendLoginAccountChangeCommand(login.loginId, count, -1, false, AccountChangeReason.PaymentOffer, false, sessionId, BuyItemSource.None, source, string.Empty);
		}

		/// <summary>
		/// Uses the account-change command as a balance query: summ is 0, the reason is
		/// AccountRequest, and the session id is empty. The answer arrives through
		/// OnLoginAccountChangeCommand.
		/// </summary>
		internal void GetTotalAccountSumm(int loginId)
		{
			this.SendLoginAccountChangeCommand(loginId, 0, -1, false, AccountChangeReason.AccountRequest, false, string.Empty, BuyItemSource.None, GetCurrencySource.None, string.Empty);
		}

		internal void AddGameBonus(LobbyLogin login, int count, GetCurrencySource source)
		{
			string sessionId = login.getSessionIdForTrack(count, source);
			this.SendLoginAccountChangeCommand(login.loginId, count, -1, false, AccountChangeReason.GameBonus, false,
				sessionId, BuyItemSource.None, source, string.Empty);
		}

		/// <summary>
		/// Purchases go through the same account-change command with an empty session id and
		/// GetCurrencySource.None. Only the caller-supplied purchase fields vary.
		/// </summary>
		internal void BuyItemRequest(int loginId, int summ, int itemId, bool autoTake, AccountChangeReason reason,
			bool fromInst, BuyItemSource source, string buyParams)
		{
			this.SendLoginAccountChangeCommand(loginId, summ, itemId, autoTake, reason, fromInst,
				string.Empty, source, GetCurrencySource.None, buyParams);
		}

		/// <summary>
		/// Wire order is loginId, summ, itemId, autoTake, reason, fromInst, source, gamefts,
		/// currencysource, buyParams. Enums are sent as ints. gamefts receives the session id from
		/// the helpers above.
		/// </summary>
		private void SendLoginAccountChangeCommand(int loginId, int summ, int itemId, bool autoTake,
			AccountChangeReason reason, bool fromInst, string gamefts, BuyItemSource source,
			GetCurrencySource currencysource, string buyParams)
		{
			ISocketCommand command = this.GetTcpCommand(SysCode, LoginAccountChangeCommand);
			command.AddParameter(loginId);
			command.AddParameter(summ);
			command.AddParameter(itemId);
			command.AddParameter(autoTake);
			command.AddParameter((int) reason);
			command.AddParameter(fromInst);
			command.AddParameter((int) source);
			command.AddParameter(gamefts);
			command.AddParameter((int) currencysource);
			// A null buyParams is sent as an empty string, so the tenth field is always present
			// for the receiver.
			command.AddParameter((!string.IsNullOrEmpty(buyParams)) ? buyParams : string.Empty);
			this.Send(this.Connection, command);
		}

		public void SendWarResult(int guild1, int guild2, int result)
		{
			ISocketCommand command = this.GetTcpCommand(SysCode, sCommandWarResult);
			command.AddParameter(guild1);
			command.AddParameter(guild2);
			command.AddParameter(result);
			this.Send(this.Connection, command);
		}

		/// <summary>
		/// Always writes 16 parameters so the receiver can read a fixed layout. Fields that do not
		/// apply get filler values rather than being left out.
		/// </summary>
		internal void UpdateRatingInfo(LobbyLogin login, int personType, string personName, bool bKiller, int xp, bool bDead,
			bool needAnswer, XPSource source, GameType gameType, int rank, bool sameGuild, bool bFinishGame)
		{
			ISocketCommand command = this.GetTcpCommand(SysCode, UpdateRatingCommand);
			command.AddParameter(login.loginId);
			command.AddParameter(personType);
			command.AddParameter(personName);
			command.AddParameter(bKiller);
			command.AddParameter(xp);
			command.AddParameter(bDead);
			command.AddParameter(needAnswer);
			command.AddParameter((int) source);
			command.AddParameter((int) gameType);
			// The tournament id is included only for tournament games. Every other game type sends
			// -1 in the same slot.
			if (gameType == GameType.Tournament)
			{
				command.AddParameter(TournamentInfo.TournamentId);
			}
			else
			{
				command.AddParameter(-1);
			}
			command.AddParameter(rank);
			// Without a guild, the three guild slots carry -1, 0 and an empty name. rank is the
			// caller's value and is separate from the guild's RankId.
			Guild guild = login.Guild;
			command.AddParameter((guild != null) ? guild.GuildId : (-1));
			command.AddParameter((guild != null) ? guild.RankId : 0);
			command.AddParameter((guild != null) ? guild.Name : string.Empty);
			command.AddParameter(sameGuild);
			command.AddParameter(bFinishGame);
			this.Send(this.Connection, command);
		}

		/// <summary>
		/// Decodes loginId and then bonusId before raising the event.
		/// </summary>
		protected virtual void OnReceiveBonusCommand(ISocketCommand command)
		{
			if (this.OnReceiveBonus == null)
			{
				return;
			}
			command.SaveParameters = false;
			command.Reset();
			int loginId = command.NextAsInteger();
			int bonusId = command.NextAsInteger();
			this.OnReceiveBonus(loginId, bonusId);
		}

		/// <summary>
		/// Reads loginId, personType, position and guildPosition in that order.
		/// </summary>
		protected virtual void OnRatingPosition(ISocketCommand command)
		{
			if (this.OnRatingPositionReceived == null)
			{
				return;
			}
			command.SaveParameters = false;
			command.Reset();
			int loginId = command.NextAsInteger();
			int personType = command.NextAsInteger();
			int position = command.NextAsInteger();
			int guildPosition = command.NextAsInteger();
			this.OnRatingPositionReceived(loginId, personType, position, guildPosition);
		}

		/// <summary>
		/// Raw command is passed on, rewound. This is the answer to SendGuildRatingsRequest.
		/// </summary>
		internal void OnGuildRating(ISocketCommand command)
		{
			if (this.OnGuildRatingReceived == null)
			{
				return;
			}
			command.SaveParameters = false;
			command.Reset();
			this.OnGuildRatingReceived(command);
		}

		/// <summary>
		/// Reply to RequestLoginParams under the same "LS" code: loginId, a reference string and
		/// externMod.
		/// </summary>
		internal void OnLoginParamsString(ISocketCommand command)
		{
			if (this.OnLoginParamsStringReceived == null)
			{
				return;
			}
			command.SaveParameters = false;
			command.Reset();
			int loginId = command.NextAsInteger();
			string refString = command.NextAsString();
			string externMod = command.NextAsString();
			this.OnLoginParamsStringReceived(loginId, refString, externMod);
		}

		/// <summary>
		/// Payload is a flag followed by two count-prefixed integer lists. For example,
		/// true,2,5,7,1,3 gives nums [5,7], numsold [3] and reached true. A count of zero or less
		/// yields an empty list without reading any elements. The event receives the lists first
		/// and the flag last.
		/// </summary>
		internal void OnRaitingAchievement(ISocketCommand command)
		{
			if (this.OnRaitingAchievementReceived == null)
			{
				return;
			}
			command.SaveParameters = false;
			command.Reset();
			bool reached = command.NextAsBoolean();
			int count = command.NextAsInteger();
			List<int> nums = new List<int>();
			for (int i = 0; i < count; i++)
			{
				nums.Add(command.NextAsInteger());
			}
			int countold = command.NextAsInteger();
			List<int> numsold = new List<int>();
			for (int i = 0; i < countold; i++)
			{
				numsold.Add(command.NextAsInteger());
			}
			this.OnRaitingAchievementReceived(nums, numsold, reached);
		}

		/// <summary>
		/// Two strings, type then data, are forwarded without further parsing.
		/// </summary>
		internal void OnXmlChanged(ISocketCommand command)
		{
			if (this.OnXmlChangedReceived == null)
			{
				return;
			}
			command.SaveParameters = false;
			command.Reset();
			string xmlType = command.NextAsString();
			string xmlData = command.NextAsString();
			this.OnXmlChangedReceived(xmlType, xmlData);
		}

		/// <summary>
		/// Reads id, friendId and level in order.
		/// </summary>
		internal void OnFriendLevelUp(ISocketCommand command)
		{
			if (this.OnFriendLevelUpReceived == null)
			{
				return;
			}
			command.SaveParameters = false;
			command.Reset();
			int id = command.NextAsInteger();
			int friendId = command.NextAsInteger();
			int level = command.NextAsInteger();
			this.OnFriendLevelUpReceived(id, friendId, level);
		}

		/// <summary>
		/// Reply to GetFriendReferersInfo: loginId, referrer count and referrer level.
		/// </summary>
		internal void OnFriendReferesInfo(ISocketCommand command)
		{
			if (this.OnFriendReferesInfoReceived == null)
			{
				return;
			}
			command.SaveParameters = false;
			command.Reset();
			int loginId = command.NextAsInteger();
			int referresCount = command.NextAsInteger();
			int referresLevel = command.NextAsInteger();
			this.OnFriendReferesInfoReceived(loginId, referresCount, referresLevel);
		}

		/// <summary>
		/// Reads type, id and the price XML text, and forwards them unparsed.
		/// </summary>
		internal void OnPriceInfo(ISocketCommand command)
		{
			if (this.OnPriceInfoReceived == null)
			{
				return;
			}
			command.SaveParameters = false;
			command.Reset();
			string priceType = command.NextAsString();
			int priceId = command.NextAsInteger();
			string priceXml = command.NextAsString();
			this.OnPriceInfoReceived(priceType, priceId, priceXml);
		}

		/// <summary>
		/// Reads only the login id of the login to kick.
		/// </summary>
		internal void OnLoginKick(ISocketCommand command)
		{
			if (this.LoginKick == null)
			{
				return;
			}
			command.SaveParameters = false;
			command.Reset();
			int loginId = command.NextAsInteger();
			this.LoginKick(loginId);
		}

		/// <summary>
		/// Game type is sent as its int value after the login id.
		/// </summary>
		internal void LoginPing(int loginId, GameType gametype)
		{
			ISocketCommand command = this.GetTcpCommand(SysCode, LoginPingCommand);
			command.AddParameter(loginId);
			command.AddParameter((int) gametype);
			this.Send(this.Connection, command);
		}

		internal void RequestLoginParams(int loginId, int refType, string externMod)
		{
			ISocketCommand command = this.GetTcpCommand(SysCode, LoginParamsStringCommand);
			command.AddParameter(loginId);
			command.AddParameter(refType);
			command.AddParameter(externMod);
			this.Send(this.Connection, command);
		}

		internal void SendTrack(string eventType, string sessionId, string paramsString)
		{
			ISocketCommand command = this.GetTcpCommand(SysCode, TrackCommand);
			command.AddParameter(eventType);
			command.AddParameter(sessionId);
			command.AddParameter(paramsString);
			this.Send(this.Connection, command);
		}

		/// <summary>
		/// Reason is sent as an int, followed by the block length in minutes.
		/// </summary>
		internal void SendLoginBlock(int loginId, LoginBlockReason blockReason, int minutes)
		{
			ISocketCommand command = this.GetTcpCommand(SysCode, LoginBlock);
			command.AddParameter(loginId);
			command.AddParameter((int) blockReason);
			command.AddParameter(minutes);
			this.Send(this.Connection, command);
		}

		internal void SendLoginUnload(int loginId)
		{
			ISocketCommand command = this.GetTcpCommand(SysCode, LoginUnload);
			command.AddParameter(loginId);
			this.Send(this.Connection, command);
		}

		internal void SendTournamentStateCommand(TournamentState state)
		{
			ISocketCommand command = this.GetTcpCommand(SysCode, TournamentStateCommand);
			command.AddParameter((int) state);
			this.Send(this.Connection, command);
		}

		/// <summary>
		/// A count-prefixed integer list. A count of zero or less gives an empty list.
		/// </summary>
		internal void OnResultTournament(ISocketCommand command)
		{
			if (this.OnResultTournamentReceived == null)
			{
				return;
			}
			command.SaveParameters = false;
			command.Reset();
			int resultCount = command.NextAsInteger();
			List<int> resList = new List<int>();
			for (int i = 0; i < resultCount; i++)
			{
				resList.Add(command.NextAsInteger());
			}
			this.OnResultTournamentReceived(resList);
		}

		/// <summary>
		/// Sent through the translate system to the rating node. count is the only payload after
		/// the header.
		/// </summary>
		internal void SendResultTournamentRequest(int count)
		{
			ISocketCommand command = this.GetTranslateCommand(NodeType.Rating, sRatingSystem, ResultTournamentCommand);
			command.AddParameter(count);
			this.Send(this.Connection, command);
		}

		internal void LoginRatingRequest(int loginId)
		{
			ISocketCommand command = this.GetTranslateCommand(NodeType.Rating, sRatingSystem, sCommandLoginRating);
			command.AddParameter(loginId);
			this.Send(this.Connection, command);
		}

		/// <summary>
		/// No subscriber check: ratings are written onto the login even when nobody listens. If the
		/// login is not in LoginCollections, the six ratings are left unread and nothing changes.
		/// </summary>
		internal void OnCommandLoginRating(ISocketCommand command)
		{
			command.SaveParameters = false;
			command.Reset();
			int loginId = command.NextAsInteger();
			LobbyLogin login = LoginCollections.GetLoginById(loginId);
			if (login != null)
			{
				// The six ratings arrive in a fixed class order: Machinegunner, Rocketeer,
				// Flamethrower, Plasmagun, Shotgun, Sniper.
				int rating1 = command.NextAsInteger();
				int rating2 = command.NextAsInteger();
				int rating3 = command.NextAsInteger();
				int rating4 = command.NextAsInteger();
				int rating5 = command.NextAsInteger();
				int rating6 = command.NextAsInteger();
				login.persons[PersonType.Machinegunner].CurrentRating = rating1;
				login.persons[PersonType.Rocketeer].CurrentRating = rating2;
				login.persons[PersonType.Flamethrower].CurrentRating = rating3;
				login.persons[PersonType.Plasmagun].CurrentRating = rating4;
				login.persons[PersonType.Shotgun].CurrentRating = rating5;
				login.persons[PersonType.Sniper].CurrentRating = rating6;
				if (this.OnLoginRatingReceived != null)
				{
					this.OnLoginRatingReceived(login);
				}
			}
		}

		/// <summary>
		/// Grants an offer bonus only when CheckOffer returns true for the login's offers. Unknown
		/// logins are ignored.
		/// </summary>
		internal void OnCommandPaymentOffer(ISocketCommand command)
		{
			command.SaveParameters = false;
			command.Reset();
			int loginId = command.NextAsInteger();
			bool allow = command.NextAsBoolean();
			int value = command.NextAsInteger();
			LobbyLogin login = LoginCollections.GetLoginById(loginId);
			if (login != null)
			{
				int bonusPercent = 0;
				if (login.CheckOffer(login.LoginOffers, out bonusPercent, true))
				{
					if (allow)
					{
						// Integer arithmetic with the multiplication first. For value 250 and
						// bonusPercent 10 the bonus is 25. For value 5 at 10% it is 50/100 = 0.
						// When allow is true the bonus goes out as diamonds through the
						// account-change command; otherwise it is added locally as gold.
						this.AddOfferRewardInDiamonds(login, value * bonusPercent / 100, GetCurrencySource.PaymentOffer);
					}
					else
					{
						login.AddGold(value * bonusPercent / 100, GetCurrencySource.PaymentOffer);
					}
				}
			}
		}

		/// <summary>
		/// Processes a batch of count entries, each loginId, transId, value. All three fields are
		/// read even for unknown logins so the following entries stay aligned.
		/// </summary>
		internal void OnCommandGoldPayments(ISocketCommand command)
		{
			command.SaveParameters = false;
			command.Reset();
			int count = command.NextAsInteger();
			for (int i = 0; i < count; i++)
			{
				int loginId = command.NextAsInteger();
				string transId = command.NextAsString();
				int value = command.NextAsInteger();
				LobbyLogin login = LoginCollections.GetLoginById(loginId);
				if (login != null)
				{
					// A transaction id already recorded on the login is not credited again. The id
					// is recorded before the gold is added.
					if (!login.HasTransaction(transId))
					{
						login.AddTransaction(transId);
						login.AddGold(value, GetCurrencySource.Purchase);
						if (login.player.isConnected && this.OnMoneyChange != null)
						{
							this.OnMoneyChange(login);
						}
					}
					// Confirmation is sent for every entry whose login is known, including
					// duplicates. Entries for unknown logins are neither credited nor confirmed.
					ISocketCommand responseCommand = this.GetTcpCommand(SysCode, sCommandConfirmGoldPayment);
					responseCommand.AddParameter(transId);
					this.Send(this.Connection, responseCommand);
				}
			}
		}

		/// <summary>
		/// Names follow a count prefix. The reply arrives through OnLoginsInfo starting with the
		/// same loginId and prefix.
		/// </summary>
		internal void SendFriendLoginNameRequest(int loginId, string prefix, string[] loginNames)
		{
			ISocketCommand command = this.GetTcpCommand(SysCode, sCommandLoginsInfo);
			command.AddParameter(loginId);
			command.AddParameter(prefix);
			command.AddParameter(loginNames.Length);
			for (int i = 0; i < loginNames.Length; i++)
			{
				command.AddParameter(loginNames[i]);
			}
			this.Send(this.Connection, command);
		}

		/// <summary>
		/// Same layout as SendFriendLoginNameRequest but without the prefix, under the "FN" code.
		/// </summary>
		internal void SendFriendLoginNameRequestForNotification(int loginId, string[] loginNames)
		{
			ISocketCommand command = this.GetTcpCommand(SysCode, sCommandLoginsInfoForNotification);
			command.AddParameter(loginId);
			command.AddParameter(loginNames.Length);
			for (int i = 0; i < loginNames.Length; i++)
			{
				command.AddParameter(loginNames[i]);
			}
			this.Send(this.Connection, command);
		}

		/// <summary>
		/// After loginId and prefix are read, LoginsInfoData is constructed from the command and
		/// reads the remaining parameters from the current position.
		/// </summary>
		internal void OnLoginsInfo(ISocketCommand command)
		{
			if (this.OnLoginsInfoReceived == null)
			{
				return;
			}
			command.SaveParameters = false;
			command.Reset();
			int loginId = command.NextAsInteger();
			string prefix = command.NextAsString();
			LoginsInfoData loginsInfoData = new LoginsInfoData(command);
			this.OnLoginsInfoReceived(loginId, prefix, loginsInfoData);
		}

		/// <summary>
		/// Passed to the base constructor and used as the system code of most commands built here.
		/// </summary>
		public static string SysCode = "AS";

		/// <summary>
		/// Code of replies that complete callbacks registered by Send.
		/// </summary>
		private static string sCommandReturnedCallbacks = "RC";

		private static string GetTicketRequest = "00";

		private static string GetAuthRequest = "01";

		private static string GetNodeParamsRequest = "02";

		private static string GetPingCommand = "PI";

		private static string RequestLoginCommand = "R2";

		private static string LoginLanguageCommand = "LN";

		private static string LoginUnload = "LU";

		private static string LoginIsNewCommand = "IN";

		private static string FriendReferesInfoCommand = "FR";

		private static string LoginLevelCommand = "LL";

		private static string LoginAccountChangeCommand = "AC";

		private static string UpdateRatingCommand = "UR";

		private static string RatingPositionCommand = "RP";

		private static string LoginPingCommand = "LP";

		private static string LoginParamsStringCommand = "LS";

		private static string ReceiveBonusCommand = "RB";

		private static string RaitingAchievement = "RA";

		private static string TrackCommand = "TC";

		private static string XmlChangedCommand = "XC";

		private static string PriceInfoCommand = "PP";

		private static string LoginBlock = "BL";

		private static string LoginKickCommand = "LK";

		private static string TournamentStateCommand = "TS";

		private static string ResultTournamentCommand = "TR";

		private static string sCommandGetOnLineStatistic = "GO";

		private static string DissolveGuildCommand = "DG";

		private static string GuildRatingsCommand = "GR";

		private static string sCommandGoldPayments = "GP";

		private static string sCommandConfirmGoldPayment = "CP";

		private static string sCommandPaymentOffer = "PO";

		private static string sCommandLoginRating = "LR";

		private static string sCommandWarResult = "WR";

		private static string sCommandFriendLevelUp = "FU";

		private static string sCommandLoginsInfo = "LI";

		private static string sCommandLoginsInfoForNotification = "FN";

		/// <summary>
		/// The translate system and command codes are both "TR". GetTranslateCommand uses them as
		/// the outer address.
		/// </summary>
		private static string sTranslateCommand = "TR";

		private static string sTranslateSystem = "TR";

		private static string sRatingSystem = "RT";

		private static string sAuthSystem = "DS";

		private static string sPaymentService = "PS";

		/// <summary>
		/// Set by the constructor; holds whichever instance was created last.
		/// </summary>
		public static SystemAuthServer Instance;

		/// <summary>
		/// Pending request callbacks in creation order. Send appends and prunes from the front;
		/// OnReturnedCallback removes matched entries.
		/// </summary>
		protected readonly List<SystemAuthServer.TimeAction> ReturnedCallbacks = new List<SystemAuthServer.TimeAction>();

		/// <summary>
		/// One pending callback: the integer id from the request's first parameter and the
		/// Time.time value when it was registered.
		/// </summary>
		public class TimeAction
		{
			public Action<ISocketCommand> collback;

			public float createTime;

			public int Id;
		}

		/// <summary>
		/// Result of ParseGetTicket.
		/// </summary>
		public struct GetTicketData
		{
			public string ticket { get; set; }
		}

		public struct GetAuthData
		{
			public int errorCode { get; set; }
		}

		/// <summary>
		/// Filled by ParseRequestLogin in wire order.
		/// </summary>
		public struct RequestLoginData
		{
			public string ticket { get; set; }

			public int loginId { get; set; }

			public int bonusId { get; set; }

			public string sessionId { get; set; }

			public string tokenRequestId { get; set; }
		}

		/// <summary>
		/// Filled by ParseLoginAccountParams; field order here does not follow the wire order.
		/// </summary>
		public struct LoginAccountParams
		{
			public bool success { get; set; }

			public int loginId { get; set; }

			public int summ { get; set; }

			public int itemId { get; set; }

			public bool autoTake { get; set; }

			public int reason { get; set; }

			public bool fromInst { get; set; }

			public int source { get; set; }

			public int lAfterUpdate { get; set; }

			public string buyParams { get; set; }
		}

		/// <summary>
		/// Parameter order of each delegate matches the order its handler reads the fields.
		/// </summary>
		public delegate void ReceiveBonusHandler(int loginId, int bonusId);

		public delegate void OnRatingPositionReceive(int loginId, int personType, int position, int guild_position);

		public delegate void LoginParamsStringCommandHandler(int loginId, string refString, string externMod);

		public delegate void PriceInfoReceivedHandler(string priceType, int priceId, string priceXml);

		public delegate void LoginKickHandler(int loginId);
	}
}
