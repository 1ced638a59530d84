/* class GuildWarsManager
 * 
 * Управляет хранением, противниками, разделением по группам войны атак гильдий
 **/

using System.Collections.Generic;

/// <summary>
/// Управляет сессией атаки гильдий
/// </summary>
class GuildWarsManager
{
	readonly private ILogger Logger;

	/// <summary>
	/// Управляет списком групп войны гильдии, которые создал пользователь
	/// </summary>
	internal class GuildWarGroup
	{
		public       int GroupId;  // ID группы war'ов в рамках сессии не меняется
		public int GuildId = -1;   // ID гильдии
		public int LeaderLoginId = -1; // Игрок, создавший группу
		public string guildName = string.Empty;   // Имя гильдии
		public List<int> loginIds;// Список Id игроков, находящихся в group'e

		static private int maxGroupId = 1;   // Максимальный id группы
		/// <summary>
		/// Конструктор GuildGroup
		/// </summary>
		/// <param name="group">Группа игроков, назначенных в группу</param>
		/// <param name="guild">Гильдия, которая будет проходить guild_challenge</param>
		public GuildWarGroup(GroupManager.FriendGroup group, Guild guild)
		{
			// Ids come from a static counter shared by every manager. They start at 1 and increase
			// for the whole process, so a new group never reuses a removed group's id.
			GroupId = maxGroupId++;
			// The member list is copied, so later changes to the friend group's list leave this
			// war group unchanged.
			loginIds = new List<int>(group.loginIds);
			GuildId = guild.GuildId;
			guildName = guild.Name;
			// The leader is the member with the highest Xp. Ties go to the earlier member because
			// the comparison is strict: Xp 10, 30, 30 picks the second member. If no id resolves
			// to a login, LeaderLoginId stays -1 and no one passes the leader checks.
			int MaxXp = -1;
			for (int i = 0; i < loginIds.Count; i++)
			{
				var login = LoginCollections.GetLoginById(loginIds[i]);
				if (login != null && login.Person.Xp > MaxXp)
				{
					MaxXp = login.Person.Xp;
					LeaderLoginId = login.loginId;
				}
			}
		}
	};

	/// <summary>
	/// Структура, для управления вызовами в оба конца
	/// </summary>
	internal class InviteCollections
	{
		// Для каждого Id группы список id групп, в которые был послан вызов
		private Dictionary<int, List<int>> sendInvites = new Dictionary<int, List<int>>();
		// Для каждого Id группы список id групп, от которых был получен вызов
		private Dictionary<int, List<int>> recvInvites = new Dictionary<int, List<int>>();

		public InviteCollections() { }

		/// <summary>
		/// Добавляет вызов из группы в группу target
		/// </summary>
		/// <param name="group"></param>
		/// <param name="target"></param>
		public void AddInvite(GuildWarGroup group, GuildWarGroup target)
		{
			int groupId = group.GroupId;
			int target_group_id = target.GroupId;

			// Both maps are updated together: sendInvites is keyed by sender and recvInvites by
			// receiver, so RemoveInvites can clear a group from either side. Adding the same pair
			// twice stores it twice in each list.
			if (!sendInvites.ContainsKey(groupId))
				sendInvites[groupId] = new List<int> { target_group_id };
			else
				sendInvites[groupId].Add(target_group_id);

			if (!recvInvites.ContainsKey(target_group_id))
				recvInvites[target_group_id] = new List<int> { groupId };
			else
				recvInvites[target_group_id].Add(groupId);
		}

		/// <summary>
		/// Проверяет есть ли вызов от группы id в группу targetGroupId
		/// </summary>
		/// <param name="groupId">Id группы, от которой должен был поступить вызов</param>
		/// <param name="targetGroupId">Id группы, к которой аписывается вызов</param>
		/// <returns></returns>
		internal bool HaveInvite(int groupId, int targetGroupId)
		{
			// Only the sender map is consulted here; the receiver map serves as the index used
			// during removal.
			if (sendInvites.ContainsKey(groupId) && sendInvites[groupId].Contains(targetGroupId))
				return true;
			return false;
		}

		/// <summary>
		/// Удаляет все вызовы групп с заданным groupId
		/// </summary>
		/// <param name="groupId">Id группы, все вызовы которой надо удалить</param>
		internal void RemoveInvites(int groupId)
		{
			if (sendInvites.ContainsKey(groupId))
			{
				// The loop walks a copy because RemoveInvite edits the original list and may
				// delete it from the map.
				var invites = new List<int>(sendInvites[groupId]);
				for (int i = 0; i < invites.Count; i++)
					RemoveInvite(groupId, invites[i]);
			}
			if (recvInvites.ContainsKey(groupId))
			{
				var invites = new List<int>(recvInvites[groupId]);
				for (int i = 0; i < invites.Count; i++)
					RemoveInvite(invites[i], groupId);
			}
		}

		/// <summary>
		/// Удаляет вызов от группы groupId в группу targetId
		/// </summary>
		/// <param name="groupId">Id группы, от которой был вызов</param>
		/// <param name="targetId">Id группы, к которой был вызов</param>
		internal void RemoveInvite(int groupId, int targetId)
		{
			if (sendInvites.ContainsKey(groupId))
			{
				sendInvites[groupId].Remove(targetId);
				// Empty lists are dropped, so ContainsKey on either map means the group has at
				// least one invite on that side.
				if (sendInvites[groupId].Count == 0)
					sendInvites.Remove(groupId);
			}
			if (recvInvites.ContainsKey(targetId))
			{
				recvInvites[targetId].Remove(groupId);
				if (recvInvites[targetId].Count == 0)
					recvInvites.Remove(targetId);
			}
		}

		/// <summary>
		/// Удаляет вызов от группы group в группу target
		/// </summary>
		/// <param name="group"></param>
		/// <param name="target"></param>
		internal void RemoveInvite(GuildWarGroup group, GuildWarGroup target)
		{
			RemoveInvite(group.GroupId, target.GroupId);
		}
	};

	private List<GuildWarGroup> guildWarGroups = new List<GuildWarGroup>();
	private Dictionary<int, GuildWarGroup> guildWarGroupsById = new Dictionary<int, GuildWarGroup>();
	/// <summary>
	/// Each login maps to one group id. AddGroup overwrites an existing entry, moving the login to
	/// the newest group while the older group keeps it in its own loginIds.
	/// </summary>
	private Dictionary<int, int> GroupIdByLoginId = new Dictionary<int, int>();
	private InviteCollections invites;

	/// <summary>
	/// Конструктор менеджера
	/// </summary>
	public GuildWarsManager(ILogger logger)
	{
		this.Logger = logger;
		invites = new InviteCollections();
	}

	/// <summary>
	/// Список всех GuildWarGroup
	/// </summary>
	public List<GuildWarGroup> GuildWarGroups
	{
		get { return guildWarGroups; }
	}

	/// <summary>
	/// Добавляет guildWarGroup в качестве группы, которая готова к атаке
	/// </summary>
	/// <param name="gwGroup">Формируемая группа</param>
	internal void AddGroup(GuildWarGroup gwGroup)
	{
		// The group must be in both guildWarGroupsById and guildWarGroups; RemoveGroup only acts
		// on groups present in the dictionary.
		guildWarGroupsById[gwGroup.GroupId] = gwGroup;
		guildWarGroups.Add(gwGroup);
		for (int i = 0; i < gwGroup.loginIds.Count; i++)
			GroupIdByLoginId[gwGroup.loginIds[i]] = gwGroup.GroupId;
	}

	/// <summary>
	/// Удаляет заданную группу
	/// </summary>
	/// <param name="group">Группа, которую надо удалить</param>
	internal void RemoveGroup(GuildWarGroup group)
	{
		if (guildWarGroupsById.ContainsKey(group.GroupId)) {
			guildWarGroups.Remove(group);
			guildWarGroupsById.Remove(group.GroupId);

			// Invites in both directions are cleared, so no remaining group still holds a
			// challenge to or from the removed id.
			invites.RemoveInvites(group.GroupId);

			for (int i = 0; i < group.loginIds.Count; i++) {
				int loginId = group.loginIds[i];
				// The index entry is cleared only if it still points to this group, because a
				// later AddGroup may have reassigned the login.
				if (GroupIdByLoginId.ContainsKey(loginId) && GroupIdByLoginId[loginId] == group.GroupId) {
					GroupIdByLoginId.Remove(loginId);
				}
			}
		}
	}

	/// <summary>
	/// Удаляет вызовы для заданной группы
	/// </summary>
	/// <param name="groupId">Группа, для которой надо удалить вызовы</param>
	internal void RemoveInvites(int groupId)
	{
		invites.RemoveInvites(groupId);
	}

	/// <summary>
	/// Возвращает группу из списка guildWarGroups
	/// </summary>
	/// <param name="groupId">GroupId которого нужно найти в списке guildWarGroups</param>
	/// <returns>найденую группу, или null</returns>
	internal GuildWarGroup GetGroupById(int groupId)
	{
		if (!guildWarGroupsById.ContainsKey(groupId))
			return null;
		return guildWarGroupsById[groupId];
	}

	/// <summary>
	/// Возвращает группу для заданного loginId
	/// </summary>
	/// <param name="loginId">LoginId, для которого надо найти группу</param>
	/// <returns>Найденная группа, если есть, или null</returns>
	internal GuildWarGroup GetGroupByLoginId(int loginId)
	{
		if (!GroupIdByLoginId.ContainsKey(loginId))
			return null;
		int groupId = GroupIdByLoginId[loginId];
		return GetGroupById(groupId);
	}

	/// <summary>
	/// Проверяет нет ли каких сообщений о взаимодействии с заданной группой
	/// </summary>
	/// <param name="groupId">Группа, в которой находится игрок</param>
	/// <param name="targetGroupId">Группа, с которой необходимо проверить взаимодействие</param>
	/// <returns>Статус взаимодействия</returns>
	internal GuildChallengeStatus GetStatus(int groupId, int targetGroupId)
	{
		// The outgoing direction is checked first, so if invites exist both ways the status is
		// Invited.
		if (invites.HaveInvite(groupId, targetGroupId))
			return GuildChallengeStatus.Invited;
		if (invites.HaveInvite(targetGroupId, groupId))
			return GuildChallengeStatus.Receive;

		return GuildChallengeStatus.Invite;
	}

	/// <summary>
	/// Проверяет, можно ли заданному игроку бросить вызов в заданную группу
	/// </summary>
	/// <param name="login">Игрок, который ищет соперника</param>
	/// <param name="group">Группа, с которой готов сражаться игрок</param>
	/// <param name="targetGroup">Группа, с которой он хочет сражаться</param>
	/// <returns>True, если возможно начать соответству, false - иначе</returns>
	internal bool CanMakeGuildChallenge(LobbyLogin login, GuildWarGroup group, GuildWarGroup targetGroup)
	{
		// Не найдена группа для игрока
		if (group == null) return false;
		// Не найдена группа. с которой можно сразиться
		if (targetGroup == null) return false;
		// Группы одинаковы
		if (targetGroup.GroupId == group.GroupId) return false;
		// Проверяется бросает ли вызов лидер
		if (group.LeaderLoginId != login.loginId) return false;
		// Обе группы из одной и той же гильдии
		if (targetGroup.GuildId == group.GuildId) return false;
		// A challenge is refused while one is pending in either direction, so through this path a
		// pair holds at most one invite.
		if (invites.HaveInvite(group.GroupId, targetGroup.GroupId) ||
		    invites.HaveInvite(targetGroup.GroupId, group.GroupId))
			return false;

		return true;
	}

	/// <summary>
	/// Проверяет возможность принятия вызова на бой со стороны заданного игрока
	/// </summary>
	/// <param name="login">Игрок, который принимает вызов</param>
	/// <param name="group">Группа игрока</param>
	/// <param name="targetGroup">Группа, с которой сражается игрок</param>
	/// <returns>True, если игрок может сражаться, false - иначе</returns>
	internal bool CanAcceptGuildChallenge(LobbyLogin login, GuildWarGroup group, GuildWarGroup targetGroup)
	{
		// Не найдена группа для игрока
		if (group == null) return false;
		// Не найдена группа. с которой можно сразиться
		if (targetGroup == null) return false;
		// Группы одинаковы
		if (targetGroup.GroupId == group.GroupId) return false;
		// Проверяется бросает ли вызов лидер
		if (group.LeaderLoginId != login.loginId) return false;
		// Обе группы из одной и той же гильдии
		if (targetGroup.GuildId == group.GuildId) return false;
		// The direction is reversed from CanMakeGuildChallenge: the other group must already have
		// challenged this one.
		if (!invites.HaveInvite(targetGroup.GroupId, group.GroupId)) return false;

		// Проверяю зарейтован ли противник
		var guild = GuildCollection.Instance.GetGuildById(group.GuildId);
		// Both guilds must exist and allow rating, because accepting calls DoRate on each.
		if (guild == null) return false;
		if (!guild.CanDoRate()) return false;

		var targetGuild = GuildCollection.Instance.GetGuildById(targetGroup.GuildId);
		if (targetGuild == null) return false;
		if (!targetGuild.CanDoRate()) return false;

		return true;
	}

	/// <summary>
	/// Формирует вызов из группы group в группу targetGroup
	/// </summary>
	/// <param name="group">Вызывающая группа</param>
	/// <param name="targetGroup">Вызываемая группа</param>
	internal void MakeGuildChallenge(GuildWarGroup group, GuildWarGroup targetGroup)
	{
		invites.AddInvite(group, targetGroup);
	}

	/// <summary>
	/// Принять вызов от заданной группы группу
	/// </summary>
	/// <param name="login">Игрок, который принимает вызов</param>
	/// <param name="group">Группа, с которой принят вызов</param>
	/// <param name="targetGroup">Группа, которая принимает вызов</param>
	internal void AcceptGuildChallenge(LobbyLogin login, GuildWarGroup group, GuildWarGroup targetGroup)
	{
		var guild = GuildCollection.Instance.GetGuildById(group.GuildId);
		// Both guilds are rated before the groups are removed.
		guild.DoRate();
		var targetGuild = GuildCollection.Instance.GetGuildById(targetGroup.GuildId);
		targetGuild.DoRate();
		// Все группы удаляются
		RemoveGroup(group);
		// Removing each group also drops every other pending invite it sent or received.
		RemoveGroup(targetGroup);
	}
}
