/*
 * Shows one guild member row from a LoginGuild, reusing the controls of SocialTeamFrame and
 * changing only the prefab. Assigning Data writes the name, person icon, localized rank title and
 * star images, then stores the value. None of this happens when formManager is null.
 */
using UnityEngine;
using UnityEngine.UI;


internal class SocialInGuildFrame : SocialTeamFrame
{
    private LoginGuild data;

    public SocialInGuildFrame(FormManager formManager, LocalizationManager localizationManager, PlayerPersistentData playerData)
        : base(formManager, localizationManager, playerData)
    {
    }

    public override string PrefabName
    {
        get
        {
            return "SocialInGuildFrame";
        }
    }

    /// <summary>
    /// The value is stored only at the end of the formManager branch. So if formManager is null,
    /// Data keeps returning the old value and no control changes.
    /// </summary>
    public LoginGuild Data
    {
        get
        {
            return data;
        }
        set
        {
            if (formManager != null)
            {
                if (Name != null)
                {
                    Name.text = value.Name;
                }

                if (Avatar != null)
                {
                    Avatar.sprite = formManager.GetPersonIcon((int)value.PersonType);
                }

                if (Rank != null)
                {
                    // RankId is cast to uint before the title is looked up in the message template
                    // storage.
                    Rank.text = localizationManager.MessageTemplatesStorage.getRankTitle((uint)value.RankId);
                }

                // A StarCount outside 0 to 3 matches no case, so the star images stay as they
                // were. Each handled case sets all five stars.
                switch (value.StarCount) 
                {
                    case 0:
                        if (Star1 != null)
                            Star1.enabled = false;
                        if (Star2 != null)
                            Star2.enabled = false;
                        if (Star3 != null)
                            Star3.enabled = false;
                        if (Star4 != null)
                            Star4.enabled = false;
                        if (Star5 != null)
                            Star5.enabled = false;
                        break;
                    case 1:
                        if (Star1 != null)
                            Star1.enabled = true;
                        if (Star2 != null)
                            Star2.enabled = false;
                        if (Star3 != null)
                            Star3.enabled = false;
                        if (Star4 != null)
                            Star4.enabled = false;
                        if (Star5 != null)
                            Star5.enabled = false;
                        break;
                    case 2:
                        if (Star1 != null)
                            Star1.enabled = false;
                        if (Star2 != null)
                            Star2.enabled = false;
                        if (Star3 != null)
                            Star3.enabled = false;
                        if (Star4 != null)
                            Star4.enabled = true;
                        if (Star5 != null)
                            Star5.enabled = true;
                        break;
                    case 3:
                        if (Star1 != null)
                            Star1.enabled = true;
                        if (Star2 != null)
                            Star2.enabled = true;
                        if (Star3 != null)
                            Star3.enabled = true;
                        if (Star4 != null)
                            Star4.enabled = false;
                        if (Star5 != null)
                            Star5.enabled = false;
                        break;
                }

                data = value;
            }

        }
    }

}
