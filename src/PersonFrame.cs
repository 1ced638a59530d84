/*
 * Fills a lobby player card with the player's name, rank, XP, XP bar, rating, guild rating and
 * star images, and drives two offer buttons on a separate panel. The constructor looks up each
 * child element once by name and caches its Text, Image, Button or Animator component. A missing
 * element leaves its field null, and each later step checks for null before touching it. Refresh
 * reads playerData and formManager on every call and rewrites the cached elements from them; Show
 * and Hide only toggle the root object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Personal card control
/// </summary>
internal class PersonFrame
{
    /// <summary>
    /// These are set only when the constructor gets a non-null root. Refresh does nothing while
    /// playerData or localizationManager is still null.
    /// </summary>
    private EntityManager entityManager;
    private LocalizationManager localizationManager;
    private PlayerPersistentData playerData;
    private FormManager formManager;

    /// <summary>
    /// Every card element below is found by name under this root, and Show and Hide switch its game
    /// object on and off.
    /// </summary>
    private GuiControl RootControl;
    private UnityEngine.UI.Text Name;
    private UnityEngine.UI.Text Rank;
    private UnityEngine.UI.Text Exp;
    private UnityEngine.UI.Text RatingValue;
    private UnityEngine.UI.Text GuildRatingValue;
    /// <summary>
    /// The fill of this image shows the XP fraction toward the next level, which Refresh recomputes
    /// on each call.
    /// </summary>
    private UnityEngine.UI.Image Progress;
    /// <summary>
    /// Refresh enables some of these five star images according to the person's StarsCount.
    /// </summary>
    private UnityEngine.UI.Image Star1;
    private UnityEngine.UI.Image Star2;
    private UnityEngine.UI.Image Star3;
    private UnityEngine.UI.Image Star4;
    private UnityEngine.UI.Image Star5;
    /// <summary>
    /// The offer images, buttons and animators come from the vagonPanelGui passed to the
    /// constructor, not from the card root. A click opens its form only once Refresh has given the
    /// image a sprite.
    /// </summary>
    private UnityEngine.UI.Image Vagon;
    private UnityEngine.UI.Button VagonButton;
    private UnityEngine.Animator VagonAnimator;
    private UnityEngine.UI.Image VagonItem;
    private UnityEngine.UI.Button VagonItemButton;
    private UnityEngine.Animator VagonItemAnimator;

    /// <summary>
    /// Constructor 
    /// </summary>
    /// <param name="root">UI element</param>
    public PersonFrame(GuiControl root, EntityManager entityManager, LocalizationManager localizationManager, PlayerPersistentData playerData, FormManager formManager, GuiControl vagonPanelGui)
    {
        // With a null root nothing is assigned, not even the managers. Refresh, Show and Hide then
        // do nothing for the lifetime of this card.
        if (root != null)
        {
            RootControl = root;
            this.entityManager = entityManager;
            this.localizationManager = localizationManager;
            this.playerData = playerData;
            this.formManager = formManager;

            // Each lookup below is optional: a missing child leaves its field null, and Refresh
            // skips that element.
            GuiControl uiElement = RootControl.Find("NameText");
            if (uiElement != null)
            {
                Name = uiElement.GetComponent<Text>();
                TextControl txt = uiElement.GetComponent<TextControl>();
                if (txt != null)
                {
                    // Refresh writes the name and XP text directly from player data. Their
                    // TextControl, when present, is flagged Unlocalizable.
                    txt.Unlocalizable = true;
                }
            }
            
            // Rank gets both its text and its TextControl EvalId in Refresh, so only the Text
            // component is cached here.
            uiElement = RootControl.Find("RankText");
            if (uiElement != null)
            {
                Rank = uiElement.GetComponent<Text>();
            }
           
            uiElement = RootControl.Find("ExpText");
            if (uiElement != null)
            {
                Exp = uiElement.GetComponent<Text>();
                TextControl txt = uiElement.GetComponent<TextControl>();
                if (txt != null)
                {
                    txt.Unlocalizable = true;
                }
            }
            // Both rating panels contain a child named RatingValue. Each is therefore searched
            // inside its own panel rather than from the root, which keeps the two values apart.
            GuiControl uiElementRatingPanel = RootControl.Find("RatingPanel");
            if (uiElementRatingPanel != null)
            {
                GuiControl uiElementRatingText = uiElementRatingPanel.Find("RatingValue");
                if (uiElementRatingText != null)
                {
                    RatingValue = uiElementRatingText.GetComponent<Text>();
                }
            }
            GuiControl uiElementGuildRatingPanel = RootControl.Find("GuildRatingPanel");
            if (uiElementGuildRatingPanel != null)
            {
                GuiControl uiElementGuildRatingText = uiElementGuildRatingPanel.Find("RatingValue");
                if (uiElementGuildRatingText != null)
                {
                    GuildRatingValue = uiElementGuildRatingText.GetComponent<Text>();
                }
            }
            uiElement = RootControl.Find("Progress");

            if (uiElement != null)
            {
                Progress = uiElement.GetComponent<Image>();
            }
            uiElement = RootControl.Find("Star1");
            if (uiElement != null)
            {
                Star1 = uiElement.GetComponent<Image>();
            }
            uiElement = RootControl.Find("Star2");
            if (uiElement != null)
            {
                Star2 = uiElement.GetComponent<Image>();
            }
            uiElement = RootControl.Find("Star3");
            if (uiElement != null)
            {
                Star3 = uiElement.GetComponent<Image>();
            }
            uiElement = RootControl.Find("Star4");
            if (uiElement != null)
            {
                Star4 = uiElement.GetComponent<Image>();
            }
            uiElement = RootControl.Find("Star5");
            if (uiElement != null)
            {
                Star5 = uiElement.GetComponent<Image>();
            }

            // The offer panel is separate from the card and optional. Without it the offer fields
            // stay null and Refresh skips both offer blocks.
            if (vagonPanelGui != null)
            {
                GuiControl uiVagonImage = vagonPanelGui.Find("VagonImage");
                if (uiVagonImage != null)
                {
                    Vagon = uiVagonImage.GetComponent<Image>();
                    VagonAnimator = uiVagonImage.GetComponent<Animator>();
                    VagonButton = uiVagonImage.GetComponent<Button>();
                    if (VagonButton != null)
                    {
                        // The listener reads Vagon when the click happens. Clicks that come before
                        // Refresh has assigned a sprite open nothing.
                        VagonButton.onClick.AddListener(() =>
                        {
                            if (Vagon != null && Vagon.sprite != null)
                            {
                                if (formManager != null)
                                {
                                    formManager.OnFormOpen(FormType.SpecialOffer);
                                }
                            }
                        });
                    }
                }

                GuiControl uiVagonItemImage = vagonPanelGui.Find("VagonItemImage");
                if (uiVagonItemImage != null)
                {
                    VagonItem = uiVagonItemImage.GetComponent<Image>();
                    VagonItemAnimator = uiVagonItemImage.GetComponent<Animator>();
                    VagonItemButton = uiVagonItemImage.GetComponent<Button>();
                    if (VagonItemButton != null)
                    {
                        // This follows the same pattern as the first offer: it opens
                        // SpecialItemOffer only once VagonItem has a sprite.
                        VagonItemButton.onClick.AddListener(() =>
                        {
                            if (VagonItem != null && VagonItem.sprite != null)
                            {
                                if (formManager != null)
                                {
                                    formManager.OnFormOpen(FormType.SpecialItemOffer);
                                }
                            }
                        });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Update personal data
    /// </summary>
    public void Refresh()
    {
        // Both managers must be set and GetPerson must return a person. Otherwise no element is
        // touched and the previous values stay on screen.
        if (playerData != null && localizationManager != null)
        {
            // The person is fetched again on every Refresh instead of being cached, so the card
            // reflects the data at the time of the call.
            LobbyPersonInfo person = playerData.GetPerson();
            if (person != null)
            {
                if (Name != null)
                {
                    // The text is cleared first so that no prefix from an earlier call survives.
                    // With Abbreviation "AB" and Name "Player" the result is
                    // "<color=#CAF0FFFF>[AB]</color> Player"; with an empty abbreviation it is
                    // just "Player".
                    Name.text = "";
                    if(!String.IsNullOrEmpty(playerData.LoginInfo.Abbreviation))
                    {
                        Name.text = String.Format("<color=#CAF0FFFF>[{0}]</color> ", playerData.LoginInfo.Abbreviation);
                    }

                    Name.text += playerData.LoginInfo.Name;
                    
                }
               
                if (Rank != null)
                {
                     // The title and the EvalId come from MessageTemplatesStorage using the same
                     // rank cast to unsigned, so the text and its TextControl stay in step.
                     Rank.text = localizationManager.MessageTemplatesStorage.getRankTitle((UInt32)person.Rank); // параметр - ранг, что у игрока

                     TextControl txt = Rank.GetComponent<TextControl>();
                     if (txt != null)
                     {
                         txt.EvalId = localizationManager.MessageTemplatesStorage.getRankEvalId((uint)person.Rank);
                     }
                }
                if (Exp != null)
                {
                    // This shows the raw counts, for example "250/1000".
                    Exp.text = String.Format("{0}/{1}", person.CurrentXP, person.XPForNextLevel);
                }
                    
                if (Progress != null)
                {
                    // The fill is the XP fraction: 250 of 1000 gives 0.25. The image is disabled
                    // while CurrentXP is 0 or less, so an empty bar draws nothing.
                    Progress.fillAmount = (float)person.CurrentXP / (float)person.XPForNextLevel;
                    Progress.enabled = (person.CurrentXP > 0);
                }
                if (RatingValue != null)
                {
                    // The rating is looked up for the person type selected at login. The value
                    // from LoginInfo is cast to the CommonServerData PersonType enum for that
                    // lookup.
                    RatingValue.text = playerData.GetRating((Assets.Scripts.CommonServerData.Entries.PersonType)playerData.LoginInfo.SelectedPersonType).ToString();
                }
                if (GuildRatingValue != null)
                {
                    // A GuildId of -1 shows "-" in place of a rating.
                    GuildRatingValue.text = playerData.GuildId == -1 ? "-" : playerData.GuildRating.ToString(); 
                }

                // With 0 stars every image is disabled, with 1 only Star1 is lit, and with 3 Star1
                // to Star3 are lit. A count with no case leaves the images as they were.
                switch (person.StarsCount)
                {
                    case 0:
                        {
                            if (Star1 != null)
                            {
                                Star1.enabled = false;
                            }
                            if (Star2 != null)
                            {
                                Star2.enabled = false;
                            }
                            if (Star3 != null)
                            {
                                Star3.enabled = false;
                            }
                            if (Star4 != null)
                            {
                                Star4.enabled = false;
                            }
                            if (Star5 != null)
                            {
                                Star5.enabled = false;
                            }
                            break;
                        }
                    case 1:
                        {
                            if (Star1 != null)
                            {
                                Star1.enabled = true;
                            }
                            if (Star2 != null)
                            {
                                Star2.enabled = false;
                            }
                            if (Star3 != null)
                            {
                                Star3.enabled = false;
                            }
                            if (Star4 != null)
                            {
                                Star4.enabled = false;
                            }
                            if (Star5 != null)
                            {
                                Star5.enabled = false;
                            }
                            break;
                        }
                    case 2:
                        {
                            if (Star1 != null)
                            {
                                Star1.enabled = false;
                            }
                            if (Star2 != null)
                            {
                                Star2.enabled = false;
                            }
                            if (Star3 != null)
                            {
                                Star3.enabled = false;
                            }
                            if (Star4 != null)
                            {
                                Star4.enabled = true;
                            }
                            if (Star5 != null)
                            {
                                Star5.enabled = true;
                            }
                            break;
                        }
                    case 3:
                        {
                            if (Star1 != null)
                            {
                                Star1.enabled = true;
                            }
                            if (Star2 != null)
                            {
                                Star2.enabled = true;
                            }
                            if (Star3 != null)
                            {
                                Star3.enabled = true;
                            }
                            if (Star4 != null)
                            {
                                Star4.enabled = false;
                            }
                            if (Star5 != null)
                            {
                                Star5.enabled = false;
                            }
                            break;
                        }
                }

                // This block runs only when the image, the button and formManager are all present.
                // The icon is requested only while the sprite is still null, using the fixed value
                // passed to UpdateItemIcon, and later calls keep that sprite.
                if (Vagon != null && VagonButton != null && formManager != null)
                {
                    if (Vagon.sprite == null)
                    {
                        formManager.UpdateItemIcon(Vagon, 319);
                    }
                    
                    // An inactive offer stays in the layout but is drawn fully transparent, its
                    // button stops taking clicks, and the animator's End flag is set. An active
                    // offer reverses all three.
                    Vagon.color = formManager.IsSpecialOfferActive ? Color.white : Color.clear;
                    VagonButton.interactable = formManager.IsSpecialOfferActive;
                    if (VagonAnimator != null)
                    {
                        VagonAnimator.SetBool("End", !formManager.IsSpecialOfferActive);
                    }
                }

                // The item offer goes through the same steps, driven by IsSpecialItemOfferActive
                // and its own fixed icon value.
                if (VagonItem != null && VagonItemButton != null && formManager != null)
                {
                    if (VagonItem.sprite == null)
                    {
                        formManager.UpdateItemIcon(VagonItem, 318);
                    }

                    VagonItem.color = formManager.IsSpecialItemOfferActive ? Color.white : Color.clear;
                    VagonItemButton.interactable = formManager.IsSpecialItemOfferActive;
                    if (VagonItemAnimator != null)
                    {
                        VagonItemAnimator.SetBool("End", !formManager.IsSpecialItemOfferActive);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Show this form
    /// </summary>
    public void Show()
    {
        // Show has no effect when the constructor got a null root, and the same holds for Hide.
        if (RootControl != null)
        {
            RootControl.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Hide this form
    /// </summary>
    public void Hide()
    {
        if (RootControl != null)
        {
            RootControl.gameObject.SetActive(false);
        }
    }
}
