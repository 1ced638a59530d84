/*
 * A purchasable item that founds a guild. The buy argument carries the name and abbreviation
 * joined by an underscore. CanBuyItem checks that both are unused, and OnBuyItem asks
 * GuildCollection to create the guild for the login.
 */
using System;
using System.Xml;

using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;


internal class ItemCreateGuild : Item
{
	public static ItemCreateGuild instance;

	public ItemCreateGuild(XmlNode node)
		: base(node)
	{
		// Each construction replaces the static instance, so it refers to the item built last.
		instance = this;	
	}

	public override bool OnBuyItem(LobbyLogin login, ItemGetById item_get, string args)
	{
		if (args == null)
		{
			return false;
		}
		// Exactly two parts are required, so "Wolves_WLF" passes, while a name or abbreviation
		// that contains '_' is refused.
		string[] split = args.Split('_');
		if (split.Length != 2)
		{
			return false;
		}
		GuildCollection guilds = GuildCollection.Instance;
		if (guilds == null)
		{
			return false;
		}
		Guild guild = guilds.CreateGuild(login, split[0], split[1]);
		return true;
	}

	public override bool CanBuyItem(ServerDataCollections database, LobbyLogin login, string args, out Errors err)
	{
		// Every early return leaves err as LogicError; only the final path reports Success.
		err = Errors.LogicError;

		if (args == null)
		{
			return false;
		}
		string[] split = args.Split('_');
		if (split.Length != 2)
		{
			return false;
		}

		GuildCollection guilds = GuildCollection.Instance;
		if (guilds == null )
		{
			return false;
		}
		if (guilds.GetGuildByName(split[0]) != null)
		{
			return false;
		}

		if (guilds.GetGuildByAbbreviation(split[1]) != null)
		{
			return false;
		}

		err = Errors.Success;
		return true;
	}
}
