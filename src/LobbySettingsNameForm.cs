/*
 * Reuses the character creation form as a rename screen. It supplies its own form type and its own
 * title, input and button localization keys, and it fills the input with the stored login name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

class LobbySettingsNameForm : CreatePersonForm
{
    /// <summary>
    /// Passes null for two of the base form's arguments.
    /// </summary>
    public LobbySettingsNameForm(FormManager lobbyManager, EntityManager entityManager, NetworkManager networkManager, AppConfig config, UserInputManager inputManager, Profiler profiler, PlayerPersistentData playerData, NicknameVerificator nicknameVerificator)
        : base(lobbyManager, entityManager, networkManager, config, inputManager, profiler, null, playerData, nicknameVerificator, null)
    {
    }

    public override FormType Type
    {
        get { return FormType.SettingsName; }
    }

    protected override string TitleText
    {
        get { return "lobby_settings_change_name_title"; }
    }

    protected override string InputText
    {
        get { return "lobby_create_person_new_name"; }
    }

    protected override string ButtonText
    {
        get { return "lobby_create_person_save"; }
    }

    /// <summary>
    /// Обновляем текст в поле ввода из данных о предыдущем создании персонажа
    /// </summary>
    protected override void UpdateInputField()
    {
        // Trims the stored name to the verifier's maximum length and writes the result back to
        // playerData before showing it. With a maximum of 16, a 20 character name keeps its first
        // 16 characters.
        if (NameField != null && playerData != null && playerData.LoginInfo != null)
        {
            if(playerData.LoginInfo.Name.Length > nicknameVerificator.GetMaxLength())
            {
                playerData.LoginInfo.Name = playerData.LoginInfo.Name.Remove(nicknameVerificator.GetMaxLength());
            }
            NameField.text = playerData.LoginInfo.Name;
        }
    }
}
