/*
 * Team-mode game form that differs from its base only in its form type and in the localization key
 * it returns for the title.
 */
using System;
using UnityEngine;

class TournamentGameForm : TeamModeGameForm
{
    public TournamentGameForm(FormManager formManager, PlayerPersistentData playerData, NetworkManager networkManager, AppConfig config, EntityManager entityManager)
        : base(formManager, playerData, networkManager, config, entityManager)
    {
    }

    public override FormType Type
    {
        get { return FormType.TournamentGame; }
    }

    protected override string TitleText
    {
        get { return "lobby_tournament_title"; }
    }
}
