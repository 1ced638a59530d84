/// <summary>
/// Team-mode game form that differs from its base only by reporting the guild wars form type and
/// the lobby_guild_wars title key.
/// </summary>
internal class GuildWarsGameForm : TeamModeGameForm
{
	public GuildWarsGameForm(FormManager formManager, PlayerPersistentData playerData, NetworkManager networkManager, AppConfig config, EntityManager entityManager)
		: base(formManager, playerData, networkManager, config, entityManager)
	{
	}

	public override FormType Type
	{
		get
		{
			return FormType.GuildWarsGame;
		}
	}

	protected override string TitleText
	{
		get
		{
			return "lobby_guild_wars";
		}
	}
}
