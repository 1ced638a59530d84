/*
 * Duel variant of the team-mode game form. It hands every service to TeamModeGameForm unchanged
 * and only supplies its own form type and the localization key used for its title.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

class DuelGameForm : TeamModeGameForm
{
    #region Constructors

    public DuelGameForm(FormManager formManager, PlayerPersistentData playerData, NetworkManager networkManager, AppConfig config, EntityManager entityManager)
        : base(formManager, playerData, networkManager, config, entityManager)
    {
    }

    #endregion

    #region Public Methods

    #endregion

    #region Public Properties

    public override FormType Type
    {
        get { return FormType.DuelGame; }
    }

    protected override string TitleText
    {
        get
        {
            return "lobby_duel_title";
        }
    }
    #endregion
}
