/*
 * Tracks lobby parties (which FriendGroup each login belongs to) and pending invitations between
 * logins. Two dictionaries map login id to group id and group id to group, and joins, leaves and
 * removals update both. InviteCollections stores each invite under both sender and receiver, so
 * every invite touching a login can be cleared when it leaves. In use, CanAddRequest decides
 * whether an invite may be sent, and AddRequest creates the sender's group if needed and records
 * the invite. CanAcceptInvite then merges the accepting player, or their whole group, into the
 * inviter's group; group size is capped at two in duel mode and three otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.CommonServerData.Entries;

internal class GroupManager
{
	/// <summary>
	/// Invites are directional: sendInvites maps sender to targets and recvInvites maps target to
	/// senders, and every add or remove updates both.
	/// </summary>
	internal class InviteCollections
	{
		private Dictionary<int, List<int>> sendInvites = new Dictionary<int, List<int>>();

		private Dictionary<int, List<int>> recvInvites = new Dictionary<int, List<int>>();

		public InviteCollections()
		{
		}

		/// <summary>
		/// These count distinct senders and receivers holding at least one invite, not individual
		/// invites.
		/// </summary>
		internal void getStats(out int sendinvite_count, out int recvinvite_count)
		{
			sendinvite_count = this.sendInvites.Count;
			recvinvite_count = this.recvInvites.Count;
		}

		/// <summary>
		/// Lists are not deduplicated, so adding a pair twice stores it twice and a single
		/// RemoveInvite removes one copy. CanAddRequest refuses any pair that already has an invite
		/// in either direction.
		/// </summary>
		public void AddInvite(LobbyLogin login, LobbyLogin target)
		{
			if (!this.sendInvites.ContainsKey(login.loginId))
			{
				this.sendInvites[login.loginId] = new List<int>
				{
					target.loginId
				};
			}
			else
			{
				this.sendInvites[login.loginId].Add(target.loginId);
			}
			if (!this.recvInvites.ContainsKey(target.loginId))
			{
				this.recvInvites[target.loginId] = new List<int>
				{
					login.loginId
				};
			}
			else
			{
				this.recvInvites[target.loginId].Add(login.loginId);
			}
		}

		internal bool HaveInvite(LobbyLogin login, LobbyLogin targetLogin)
		{
			// Only the sender index is consulted; the receiver index exists so RemoveInvites can
			// find incoming invites.
			return this.sendInvites.ContainsKey(login.loginId) && this.sendInvites[login.loginId].Contains(targetLogin.loginId);
		}

		internal void RemoveInvites(int loginId)
		{
			if (this.sendInvites.ContainsKey(loginId))
			{
				// Iterates over a copy because RemoveInvite edits the live list and may delete it
				// from the dictionary.
				List<int> list = new List<int>(this.sendInvites[loginId]);
				for (int i = 0; i < list.Count; i++)
				{
					this.RemoveInvite(loginId, list[i]);
				}
			}
			if (this.recvInvites.ContainsKey(loginId))
			{
				// Each incoming invite is removed by naming its sender as the inviter and loginId
				// as the target.
				List<int> list2 = new List<int>(this.recvInvites[loginId]);
				for (int j = 0; j < list2.Count; j++)
				{
					this.RemoveInvite(list2[j], loginId);
				}
			}
		}

		internal void RemoveInvite(int loginId, int targetId)
		{
			if (this.sendInvites.ContainsKey(loginId))
			{
				this.sendInvites[loginId].Remove(targetId);
				// Emptied lists are dropped, so the dictionaries hold only logins with pending
				// invites.
				if (this.sendInvites[loginId].Count == 0)
				{
					this.sendInvites.Remove(loginId);
				}
			}
			if (this.recvInvites.ContainsKey(targetId))
			{
				this.recvInvites[targetId].Remove(loginId);
				if (this.recvInvites[targetId].Count == 0)
				{
					this.recvInvites.Remove(targetId);
				}
			}
		}

		internal void RemoveInvite(LobbyLogin login, LobbyLogin target)
		{
			this.RemoveInvite(login.loginId, target.loginId);
		}
	}

	internal class FriendGroup
	{
		/// <summary>
		/// Static counter shared by all groups, starting at 1 and only increasing for the process
		/// lifetime. Group ids are never reused and never equal the -1 used elsewhere for "no
		/// group".
		/// </summary>
		private static int maxGroupId = 1;

		public int GroupId;

		public List<int> loginIds;

		/// <summary>
		/// Ids of members that have marked themselves ready.
		/// </summary>
		public List<int> readyIds;

		public GameType gameType;

		public int maxSize;

		/// <summary>
		/// Set only by AddRequest for guild-mode groups, otherwise left at 0.
		/// </summary>
		public int guildId;

		public FriendGroup(int loginId, GameType type)
		{
			this.GroupId = GroupManager.FriendGroup.maxGroupId++;
			this.gameType = type;
			this.loginIds = new List<int>(4);
			this.readyIds = new List<int>(4);
			this.loginIds.Add(loginId);
			this.maxSize = this.getMaxGroupSize(this.gameType);
		}

		private int getMaxGroupSize(GameType gameType)
		{
			if (gameType == GameType.DuelMode)
			{
				return 2;
			}
			return 3;
		}

		public bool IsFull
		{
			get
			{
				// Full when the member count equals the mode's limit, e.g. two in duel mode and
				// three otherwise.
				return this.loginIds.Count == this.getMaxGroupSize(this.gameType);
			}
		}

		public int Count
		{
			get
			{
				return this.loginIds.Count;
			}
		}

		/// <summary>
		/// Marking ready twice keeps a single entry; unmarking an id that is not ready does
		/// nothing.
		/// </summary>
		internal void SetReadyStatus(int loginid, bool ready)
		{
			if (ready)
			{
				if (!this.readyIds.Contains(loginid))
				{
					this.readyIds.Add(loginid);
				}
			}
			else if (this.readyIds.Contains(loginid))
			{
				this.readyIds.Remove(loginid);
			}
		}

		public bool AllPersonsReady
		{
			get
			{
				// All members must be ready. Guild mode also requires exactly three members, so a
				// ready guild group of two still returns false.
				return this.loginIds.Count == this.readyIds.Count && (this.gameType != GameType.GuildMode || this.loginIds.Count == 3);
			}
		}
	}

	private ILogger Logger;

	/// <summary>
	/// Login id to group id. A login whose group id is missing from GroupById resolves to null in
	/// GetGroupByLoginId.
	/// </summary>
	private Dictionary<int, int> GroupIdByLoginId = new Dictionary<int, int>();

	private Dictionary<int, GroupManager.FriendGroup> GroupById = new Dictionary<int, GroupManager.FriendGroup>();

	private GroupManager.InviteCollections invites;

	public GroupManager(ILogger logger)
	{
		this.Logger = logger;
		this.invites = new GroupManager.InviteCollections();
	}

	private int getMaxGroupSize(GameType gameType)
	{
		if (gameType == GameType.DuelMode)
		{
			return 2;
		}
		return 3;
	}

	/// <summary>
	/// Reports the target as seen by login. The group id is -1 and the count 1 when the target is
	/// ungrouped, and GameType falls back to Lobby; IsLobby reflects the target's own current game
	/// type. Skill, name and rating come from the target's Person.
	/// </summary>
	internal FriendDorrenixInfo GetDORRENIXFriendGroupInfo(LobbyLogin login, LobbyLogin target, GroupManager.FriendGroup loginGroup)
	{
		FriendDorrenixInfo friendDorrenixInfo = new FriendDorrenixInfo();
		GroupManager.FriendGroup groupByLoginId = this.GetGroupByLoginId(target.loginId);
		friendDorrenixInfo.GroupId = ((groupByLoginId == null) ? -1 : groupByLoginId.GroupId);
		friendDorrenixInfo.IsLobby = (target.gameType == GameType.Lobby);
		friendDorrenixInfo.LoginId = target.loginId;
		friendDorrenixInfo.Count = ((groupByLoginId == null) ? 1 : groupByLoginId.Count);
		friendDorrenixInfo.Status = this.GetGroupStatus(login, target, loginGroup, groupByLoginId);
		friendDorrenixInfo.Type = target.personType;
		friendDorrenixInfo.SkillId = target.Person.SkillId;
		friendDorrenixInfo.Name = target.FullPersonName;
		friendDorrenixInfo.GameType = ((groupByLoginId == null) ? GameType.Lobby : groupByLoginId.gameType);
		friendDorrenixInfo.Rating = target.Person.CurrentRating;
		return friendDorrenixInfo;
	}

	/// <summary>
	/// Same fields as the extended info above, without the person type, skill, name and rating.
	/// </summary>
	internal FriendGroupInfo GetFriendGroupInfo(LobbyLogin login, LobbyLogin target, GroupManager.FriendGroup loginGroup)
	{
		FriendGroupInfo friendGroupInfo = new FriendGroupInfo();
		GroupManager.FriendGroup groupByLoginId = this.GetGroupByLoginId(target.loginId);
		friendGroupInfo.GroupId = ((groupByLoginId == null) ? -1 : groupByLoginId.GroupId);
		friendGroupInfo.IsLobby = (target.gameType == GameType.Lobby);
		friendGroupInfo.LoginId = target.loginId;
		friendGroupInfo.Count = ((groupByLoginId == null) ? 1 : groupByLoginId.Count);
		friendGroupInfo.Status = this.GetGroupStatus(login, target, loginGroup, groupByLoginId);
		friendGroupInfo.GameType = ((groupByLoginId == null) ? GameType.Lobby : groupByLoginId.gameType);
		return friendGroupInfo;
	}

	/// <summary>
	/// Checked in order: already in the asker's group, invite sent by the asker, invite received
	/// from the target, otherwise invitable.
	/// </summary>
	internal GroupStatus GetGroupStatus(LobbyLogin login, LobbyLogin target, GroupManager.FriendGroup group, GroupManager.FriendGroup targetGroup)
	{
		if (group != null && group.loginIds.Contains(target.loginId))
		{
			return GroupStatus.InTeam;
		}
		if (this.invites.HaveInvite(login, target))
		{
			return GroupStatus.Invited;
		}
		if (this.invites.HaveInvite(target, login))
		{
			return GroupStatus.Recieved;
		}
		return GroupStatus.Invitable;
	}

	internal FriendGroupInfos GetGuildFriendGroupInfos(LobbyLogin login)
	{
		GroupManager.FriendGroup groupByLoginId = this.GetGroupByLoginId(login.loginId);
		FriendGroupInfos friendGroupInfos = new FriendGroupInfos();
		Guild guild = login.Guild;
		if (guild != null)
		{
			// Every online guild member other than the requester is listed in DorrenixItems.
			List<int> source = guild.loginGuilds.Keys.ToList<int>();
			if (source != null)
			{
				for (int i = 0; i < source.Count; i++)
				{
					LobbyLogin loginById = LoginCollections.GetLoginById(source[i]);
					if (loginById != null && loginById.loginId != login.loginId && loginById.bOnline)
					{
						friendGroupInfos.DorrenixItems.Add(this.GetDORRENIXFriendGroupInfo(login, loginById, groupByLoginId));
					}
				}
			}
		}
		return friendGroupInfos;
	}

	/// <summary>
	/// Ids in the array go to Items when online. Friends not in the array go to DorrenixItems, so a
	/// friend present in both appears only once, in Items. Unknown or offline logins are skipped.
	/// </summary>
	internal FriendGroupInfos GetFriendGroupInfos(LobbyLogin login, int[] loginIds)
	{
		GroupManager.FriendGroup groupByLoginId = this.GetGroupByLoginId(login.loginId);
		FriendGroupInfos friendGroupInfos = new FriendGroupInfos();
		for (int i = 0; i < loginIds.Length; i++)
		{
			LobbyLogin loginById = LoginCollections.GetLoginById(loginIds[i]);
			if (loginById != null && loginById.bOnline)
			{
				friendGroupInfos.Items.Add(this.GetFriendGroupInfo(login, loginById, groupByLoginId));
			}
		}
		List<int> friendList = login.GetFriendList();
		if (friendList != null)
		{
			for (int j = 0; j < friendList.Count; j++)
			{
				if (!loginIds.Contains(friendList[j]))
				{
					LobbyLogin loginById2 = LoginCollections.GetLoginById(friendList[j]);
					if (loginById2 != null && loginById2.bOnline)
					{
						friendGroupInfos.DorrenixItems.Add(this.GetDORRENIXFriendGroupInfo(login, loginById2, groupByLoginId));
					}
				}
			}
		}
		return friendGroupInfos;
	}

	internal FriendGroupInfo GetFriendInfo(LobbyLogin login, LobbyLogin target)
	{
		GroupManager.FriendGroup groupByLoginId = this.GetGroupByLoginId(login.loginId);
		return this.GetFriendGroupInfo(login, target, groupByLoginId);
	}

	internal bool CanAddRequest(LobbyLogin login, LobbyLogin targetLogin, GameType gameType)
	{
		if (login == null || targetLogin == null || login.loginId == targetLogin.loginId)
		{
			return false;
		}
		// Guild mode requires both players to share a guild, and -1 means no guild.
		if (gameType == GameType.GuildMode && (login.GuildId == -1 || targetLogin.GuildId == -1 || login.GuildId != targetLogin.GuildId))
		{
			return false;
		}
		// A pending invite in either direction blocks a new one.
		if (this.invites.HaveInvite(login, targetLogin) || this.invites.HaveInvite(targetLogin, login))
		{
			return false;
		}
		GroupManager.FriendGroup groupByLoginId = this.GetGroupByLoginId(login.loginId);
		GroupManager.FriendGroup groupByLoginId2 = this.GetGroupByLoginId(targetLogin.loginId);
		// The target's group is passed as gr1, the side that would join, which decides the
		// guild-mode exception in canUnionGroup.
		return this.canUnionGroup(groupByLoginId2, groupByLoginId, gameType);
	}

	/// <summary>
	/// Refuses two members of the same group, counts an ungrouped player as one, and caps the
	/// combined size. Example: in duel mode, two ungrouped players give 1 + 1 = 2, which is
	/// allowed, while in other modes groups of 2 and 2 give 4 &gt; 3, which is refused. When
	/// joining a guild group from a non-guild party, gr1 counts as one, because only that player
	/// leaves their party; a party of 3 joining a guild group of 2 gives 1 + 2 = 3, which is
	/// allowed.
	/// </summary>
	private bool canUnionGroup(GroupManager.FriendGroup gr1, GroupManager.FriendGroup gr2, GameType gameType)
	{
		if (gr1 != null && gr2 != null && gr1.GroupId == gr2.GroupId)
		{
			return false;
		}
		int num = (gr1 != null) ? gr1.Count : 1;
		int num2 = (gr2 != null) ? gr2.Count : 1;
		if (gameType == GameType.GuildMode && gr1 != null && gr1.gameType != GameType.GuildMode)
		{
			return 1 + num2 <= this.getMaxGroupSize(gameType);
		}
		return num + num2 <= this.getMaxGroupSize(gameType);
	}

	internal GroupManager.FriendGroup AddRequest(LobbyLogin login, LobbyLogin targetLogin, GameType gameType)
	{
		// An existing group of the inviter is reused and keeps its own game type even if gameType
		// differs. A new group takes gameType and, in guild mode, the inviter's guild id.
		GroupManager.FriendGroup friendGroup = this.GetGroupByLoginId(login.loginId);
		if (friendGroup == null)
		{
			friendGroup = new GroupManager.FriendGroup(login.loginId, gameType);
			if (gameType == GameType.GuildMode)
			{
				friendGroup.guildId = login.GuildId;
			}
			this.AddGroupToCollection(login, friendGroup);
		}
		// With a null target this only ensures the inviter has a group.
		if (targetLogin != null)
		{
			this.invites.AddInvite(login, targetLogin);
		}
		return friendGroup;
	}

	/// <summary>
	/// Succeeds only if target has invited login and target is in a group. The invite is consumed
	/// only after the size check passes, so a refused acceptance leaves it pending.
	/// </summary>
	internal bool CanAcceptInvite(LobbyLogin login, LobbyLogin target, int groupId, Action<LobbyLogin, bool> LeaveGroupAction, out GroupManager.FriendGroup group)
	{
		group = null;
		if (this.invites.HaveInvite(target, login))
		{
			GroupManager.FriendGroup groupByLoginId = this.GetGroupByLoginId(login.loginId);
			GroupManager.FriendGroup groupByLoginId2 = this.GetGroupByLoginId(target.loginId);
			if (groupByLoginId2 == null)
			{
				return false;
			}
			if (!this.canUnionGroup(groupByLoginId, groupByLoginId2, groupByLoginId2.gameType))
			{
				return false;
			}
			group = groupByLoginId2;
			this.invites.RemoveInvite(target, login);
			if (groupByLoginId != null)
			{
				// Joining a guild group from a non-guild party that has other members moves only
				// the acceptor, via LeaveGroupAction. In every other case the acceptor's whole
				// group is folded into the inviter's group.
				bool flag = groupByLoginId2.gameType == GameType.GuildMode && groupByLoginId.gameType != GameType.GuildMode && groupByLoginId.loginIds.Count > 1;
				if (flag)
				{
					LeaveGroupAction(login, true);
					this.GroupIdByLoginId[login.loginId] = group.GroupId;
					if (!group.loginIds.Contains(login.loginId))
					{
						group.loginIds.Add(login.loginId);
					}
				}
				else
				{
					// Each member of the accepting group is remapped to the inviter's group; the
					// old group's ready flags are not carried over.
					for (int i = 0; i < groupByLoginId.loginIds.Count; i++)
					{
						int num = groupByLoginId.loginIds[i];
						this.GroupIdByLoginId[num] = group.GroupId;
						if (!group.loginIds.Contains(num))
						{
							group.loginIds.Add(num);
						}
					}
					// The old group record is deleted only after all its members point to the new
					// group.
					this.GroupById.Remove(groupByLoginId.GroupId);
				}
			}
			else
			{
				this.GroupIdByLoginId[login.loginId] = group.GroupId;
				if (!group.loginIds.Contains(login.loginId))
				{
					group.loginIds.Add(login.loginId);
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns null both for ungrouped logins and for a login whose mapped group no longer exists.
	/// </summary>
	public GroupManager.FriendGroup GetGroupByLoginId(int loginId)
	{
		if (!this.GroupIdByLoginId.ContainsKey(loginId))
		{
			return null;
		}
		int groupId = this.GroupIdByLoginId[loginId];
		return this.GetGroupById(groupId);
	}

	private GroupManager.FriendGroup GetGroupById(int groupId)
	{
		if (this.GroupById.ContainsKey(groupId))
		{
			return this.GroupById[groupId];
		}
		return null;
	}

	/// <summary>
	/// Overwrites any earlier mapping for the login. It does not add the login to group.loginIds;
	/// the FriendGroup constructor already adds the creator.
	/// </summary>
	public void AddGroupToCollection(LobbyLogin login, GroupManager.FriendGroup group)
	{
		this.GroupIdByLoginId[login.loginId] = group.GroupId;
		this.GroupById[group.GroupId] = group;
	}

	internal void OnUnloadPerson(int loginId)
	{
		if (this.Logger != null)
		{
			this.Logger.Send("GroupManager.OnUnloadPerson(" + loginId.ToString() + ")");
		}
		GroupManager.FriendGroup groupByLoginId = this.GetGroupByLoginId(loginId);
		if (groupByLoginId != null)
		{
			this.RemovePersonFromGroup(loginId, groupByLoginId);
		}
		// Invites are cleared even when the login had no group.
		this.invites.RemoveInvites(loginId);
	}

	internal void RemoveAllInvites(int loginId)
	{
		this.invites.RemoveInvites(loginId);
	}

	internal void RemovePersonFromGroup(int loginId, GroupManager.FriendGroup group)
	{
		if (group == null)
		{
			return;
		}
		// Removes the member's ready flag too; the group is deleted only when its last member
		// leaves.
		group.loginIds.Remove(loginId);
		group.readyIds.Remove(loginId);
		this.GroupIdByLoginId.Remove(loginId);
		if (group.loginIds.Count == 0)
		{
			this.GroupById.Remove(group.GroupId);
		}
	}

	internal void RemovePersonFromGroup(LobbyLogin login, GroupManager.FriendGroup group)
	{
		if (login == null || group == null)
		{
			return;
		}
		this.RemovePersonFromGroup(login.loginId, group);
		// Unlike the int overload, this one also clears all invites sent or received by the login.
		this.RemoveAllInvites(login.loginId);
	}

	internal void ResetReadyStatus(GroupManager.FriendGroup group)
	{
		if (group != null)
		{
			// Clears every ready flag while keeping the members.
			group.readyIds.Clear();
		}
	}

	internal void RemoveAllInvites(GroupManager.FriendGroup group)
	{
		if (group == null)
		{
			return;
		}
		for (int i = 0; i < group.loginIds.Count; i++)
		{
			this.invites.RemoveInvites(group.loginIds[i]);
		}
	}

	internal void RemoveGroup(GroupManager.FriendGroup group)
	{
		if (group == null)
		{
			return;
		}
		// Each member's invites and login mapping are removed before the group itself. The group's
		// loginIds list is left intact, so anyone still holding the object sees the old members.
		for (int i = 0; i < group.loginIds.Count; i++)
		{
			this.invites.RemoveInvites(group.loginIds[i]);
			this.GroupIdByLoginId.Remove(group.loginIds[i]);
		}
		this.GroupById.Remove(group.GroupId);
	}

	internal void getStats(out int group_count, out int groupbylogin_count, out int sendinvite_count, out int recvinvite_count)
	{
		group_count = this.GroupById.Count;
		groupbylogin_count = this.GroupIdByLoginId.Count;
		this.invites.getStats(out sendinvite_count, out recvinvite_count);
	}
}
