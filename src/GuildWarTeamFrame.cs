/*
 * Displays one guild war team member in the lobby: name, avatar, rank title, up to five star
 * images, rating text and a leader marker. InitFormControls caches the child components. Assigning
 * Data pushes a GuildWarTeamMember into them through the form and localization managers given to
 * the constructor. UpdateRating and SetLeader can also be called on their own to refresh the
 * rating line or toggle the leader marker without reassigning Data.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

internal class GuildWarTeamFrame : GuiFrame
{
    private Text Name;
    private Text Rank;
    /// <summary>
    /// Kept as a whole child control rather than a component, because SetLeader activates or
    /// deactivates its game object.
    /// </summary>
    private GuiControl TeamLeaderControl;

    private Image Star1;
    private Image Star2;
    private Image Star3;
    private Image Star4;
    private Image Star5;

    private Image Avatar;

    private Text RatingValue;

    private PlayerPersistentData playerData;

    private GuildWarTeamMember data;

    public GuildWarTeamFrame(FormManager formManager, LocalizationManager localizationManager, PlayerPersistentData playerData) : base(formManager)
    {
        this.localizationManager = localizationManager;
        this.playerData = playerData;
    }

    public override GuiSceneType Scene
    {
        get
        {
            return GuiSceneType.Lobby;
        }
    }

    public override string PrefabName
    {
        get
        {
            return "GuildWarTeamFrame";
        }
    }

    protected override void InitFormControls()
    {
        GuiControl nameComponent = this.RootControl.Find("NameText");
        if (nameComponent != null)
        {
            this.Name = nameComponent.GetComponent<Text>();
        }

        GuiControl rankComponent = this.RootControl.Find("RankText");
        if (rankComponent != null)
        {
            this.Rank = rankComponent.GetComponent<Text>();
        }

        this.TeamLeaderControl = this.RootControl.Find("Leader");

        // One local is reused for all five star lookups, and any missing star leaves its field
        // null.
        GuiControl star1 = this.RootControl.Find("Star1");
        if (star1 != null)
        {
            this.Star1 = star1.GetComponent<Image>();
        }

        star1 = this.RootControl.Find("Star2");
        if (star1 != null)
        {
            this.Star2 = star1.GetComponent<Image>();
        }

        star1 = this.RootControl.Find("Star3");
        if (star1 != null)
        {
            this.Star3 = star1.GetComponent<Image>();
        }

        star1 = this.RootControl.Find("Star4");
        if (star1 != null)
        {
            this.Star4 = star1.GetComponent<Image>();
        }

        star1 = this.RootControl.Find("Star5");
        if (star1 != null)
        {
            this.Star5 = star1.GetComponent<Image>();
        }

        GuiControl avatar = this.RootControl.Find("Avatar");
        if (avatar != null)
        {
            this.Avatar = avatar.GetComponent<Image>();
        }

        GuiControl ratingValueComponent = this.RootControl.Find("RatingValue");
        if (ratingValueComponent != null)
        {
            this.RatingValue = ratingValueComponent.GetComponent<Text>();
        }
    }

    public GuildWarTeamMember Data
    {
        get
        {
            return this.data;
        }

        set
        {
            // Nothing is written and data keeps its previous value unless both managers are set.
            // When they are, each view is filled only if its component was found.
            if ((this.formManager != null) && (this.localizationManager != null))
            {
                if (this.Name != null)
                {
                    this.Name.text = value.Name;
                }

                if (this.Avatar != null)
                {
                    // The member's Type enum is cast to int to pick the avatar sprite from the
                    // form manager.
                    this.Avatar.sprite = this.formManager.GetPersonIcon((int)value.Type);
                }

                if (this.Rank != null)
                {
                    // Rank is cast to uint to look up its localized title.
                    this.Rank.text = this.localizationManager.MessageTemplatesStorage.getRankTitle((uint)value.Rank);
                }

                // Each handled case sets all five stars explicitly, which clears stars left over
                // from a previous member. A count outside 0 to 3 leaves the star images as they
                // were. For example, a count of 3 enables Star1 to Star3 and disables Star4 and
                // Star5.
                switch (value.StarsCount)
                {
                    case 0:
                        if (this.Star1 != null)
                        {
                            Star1.enabled = false;
                        }

                        if (this.Star2 != null)
                        {
                            Star2.enabled = false;
                        }

                        if (this.Star3 != null)
                        {
                            Star3.enabled = false;
                        }
                        
                        if (this.Star4 != null)
                        {
                            Star4.enabled = false;
                        }

                        if (this.Star5 != null)
                        {
                            Star5.enabled = false;
                        }

                        break;
                    case 1:
                        if (this.Star1 != null)
                        {
                            Star1.enabled = true;
                        }

                        if (this.Star2 != null)
                        {
                            Star2.enabled = false;
                        }

                        if (this.Star3 != null)
                        {
                            Star3.enabled = false;
                        }

                        if (this.Star4 != null)
                        {
                            Star4.enabled = false;
                        }

                        if (this.Star5 != null)
                        {
                            Star5.enabled = false;
                        }

                        break;
                    case 2:
                        if (this.Star1 != null)
                        {
                            Star1.enabled = false;
                        }

                        if (this.Star2 != null)
                        {
                            Star2.enabled = false;
                        }

                        if (this.Star3 != null)
                        {
                            Star3.enabled = false;
                        }

                        if (this.Star4 != null)
                        {
                            Star4.enabled = true;
                        }

                        if (this.Star5 != null)
                        {
                            Star5.enabled = true;
                        }

                        break;
                    case 3:
                        if (this.Star1 != null)
                        {
                            Star1.enabled = true;
                        }

                        if (this.Star2 != null)
                        {
                            Star2.enabled = true;
                        }

                        if (this.Star3 != null)
                        {
                            Star3.enabled = true;
                        }

                        if (this.Star4 != null)
                        {
                            Star4.enabled = false;
                        }

                        if (this.Star5 != null)
                        {
                            Star5.enabled = false;
                        }

                        break;
                }

                // The rating goes through the same method that outside callers use.
                UpdateRating(value.Rating);

                // Stored only after every view has been updated.
                this.data = value;
            }
        }
    }

    /// <summary>
    /// The text is the translated "lobby_rating_value" label, a space and then the number, so a
    /// rating of 1200 gives the label followed by " 1200". Nothing happens if the prefab has no
    /// RatingValue text.
    /// </summary>
    public void UpdateRating(int rating)
    {
        if (this.RatingValue != null)
        {
            this.RatingValue.text = string.Format("{0} {1}", this.localizationManager.Translate("lobby_rating_value"), rating.ToString());
        }
    }

    /// <summary>
    /// Does nothing when the prefab has no Leader child.
    /// </summary>
    public void SetLeader(bool isLeader)
    {
        if (this.TeamLeaderControl != null)
        {
            this.TeamLeaderControl.gameObject.SetActive(isLeader);
        }
    }
}
