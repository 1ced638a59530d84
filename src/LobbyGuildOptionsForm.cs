using UnityEngine;

/// <summary>
/// Lobby form for the guild options panel; while the panel is open the button that opens it stays
/// hidden, and Hide restores it.
/// </summary>
class LobbyGuildOptionsForm : LobbyGuildForm
{
    public LobbyGuildOptionsForm(
        FormManager formManager, 
        EntityManager entityManager,
        NetworkManager networkManager, 
        AppConfig config, 
        PlayerPersistentData playerData, 
        ExternalInterface javascript)
        : base(formManager, entityManager, networkManager, config, playerData, javascript)
    {  }

    /// <summary>
    /// Gets the GUI scene this form applies to.
    /// </summary>
    public override GuiSceneType Scene
    {
        get
        {
            return GuiSceneType.Lobby;
        }
    }

    /// <summary>
    /// Gets the form's type
    /// </summary>
    public override FormType Type
    {
        get
        {
            return FormType.GuildOptionsForm;
        }
    }

    /// <summary>
    /// Show the guild options screen, and put the interface
    /// into a state where the player can interact with it.
    /// </summary>
    public override void Show()
    {
        // Show the options panel
        if (OptionsPanel != null)
        {
            OptionsPanel.gameObject.SetActive(true);
            UpdateOptionsPanelSize();
        }

        // Hide the activate button (until the options are closed)
        if (GuildOptionsButton != null)
            GuildOptionsButton.gameObject.SetActive(false);

        // The base form is shown only after the panel is turned on and the opening button is
        // hidden, and the option buttons are set after that.
        base.Show();

        // Without player data both flags keep their defaults, so guildId stays -1 and every guild
        // option below is hidden.
        bool guildMaster = false;
        int guildId = -1;
        if (null != playerData)
        {
            // Leadership is decided only by comparing the login id with the guild master id; a
            // player who is not in a guild is still ruled out later by the guildId check.
            guildMaster = (playerData.LoginId == playerData.GuildMasterId);
            guildId = playerData.GuildId;
        } // end if
        // Show/Hide certain options based on the guild membership state of the player

        // Shows the 'Delete Guild' button.
        if (null != DissolveGuild)
            DissolveGuild.gameObject.SetActive(
                guildMaster && (-1 != guildId));
        // Shows the 'Leave Guild' button.
        if (null != LeaveGuild)
            LeaveGuild.gameObject.SetActive(
                (!guildMaster) && (-1 != guildId));
        // Shows the 'Treasure Guild' button.
        if (null != TreasureGuild)
            TreasureGuild.gameObject.SetActive(
                (-1 != guildId));
    }

    /// <summary>
    /// Close the guild options screen, and put the interface
    /// into a state where the player cannot interact with it.
    /// </summary>
    public override void Hide()
    {
        if (OptionsPanel != null)
            OptionsPanel.gameObject.SetActive(false);

        // Show the button to activate the guild options (until the options are open)
        if (GuildOptionsButton != null)
            GuildOptionsButton.gameObject.SetActive(true);

        // The base form is hidden only after the panel is turned off and the opening button is
        // turned back on.
        base.Hide();
    }
}
