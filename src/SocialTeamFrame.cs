/*
 * Shows one member of a lobby group with name, rank, avatar, stars, rating and ready state.
 * InitFormControls must run first to find the named child controls and wire the play button. Data
 * then fills the controls from a PersonInGroupInfo, while setting IsMyPerson to true overwrites
 * them from the local player's own data and shows the play button. Pressing play raises
 * OnPlayButtonClick and then switches the frame to its ready look through SetReady. Setting Data
 * hides the play button again, so the order in which Data and IsMyPerson are set decides which
 * look remains.
 */
using UnityEngine;
using UnityEngine.UI;

class SocialTeamFrame : GuiFrame {

    /// <summary>
    /// Exposed through PlayButton; Data and SetReady hide it, and only IsMyPerson shows it, when
    /// set to true while the player has a group person.
    /// </summary>
    protected Button playButton;
    protected Text Name;
    protected Text Rank;
    protected Text Ready;
    protected GuiControl ReadyControl;
    protected GuiControl NotReadyControl;
    /// <summary>
    /// Image on the root object itself, used as the background of the player's own not-ready entry;
    /// only IsMyPerson enables it.
    /// </summary>
    protected Image myNotReadyImage;
    protected Image Star1;
    protected Image Star2;
    protected Image Star3;
    protected Image Star4;
    protected Image Star5;
    protected Image Avatar;
    private Text RatingValue;

    /// <summary>
    /// Source of the local player's login info and group entry; only IsMyPerson reads it.
    /// </summary>
    private PlayerPersistentData playerData;
    private PersonInGroupInfo data;
    /// <summary>
    /// Setting this to false only stores the flag and changes no control.
    /// </summary>
    private bool isMyPerson;

    public SocialTeamFrame(FormManager formManager, LocalizationManager localizationManager, PlayerPersistentData playerData) : base(formManager) {
        this.localizationManager = localizationManager;
        this.playerData = playerData;
    }
    public override GuiSceneType Scene {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName {
        get { return "SocialTeamFrame"; }
    }

    public Button PlayButton {
        get { return playButton; }
    }

    public delegate void PlayButtonHandler();
    public event PlayButtonHandler OnPlayButtonClick;

    protected override void InitFormControls() {

        myNotReadyImage = RootControl.GetComponent<Image>();

        var nameControl = RootControl.Find("NameText");
        if (nameControl != null) {
            Name = nameControl.GetComponent<Text>();
        }
        var readyTextControl = RootControl.Find("ReadyText");
        if (readyTextControl != null) {
            Ready = readyTextControl.GetComponent<Text>();
        }
        var rankTextControl = RootControl.Find("RankText");
        if (rankTextControl != null) {
            Rank = rankTextControl.GetComponent<Text>();
        }

        var playButtonControl = RootControl.Find("PlayButton");
        if (playButtonControl != null) {
            playButton = playButtonControl.GetComponent<Button>();
            if (playButton != null) {
                // Listeners run before SetReady, so they see the frame while it still shows its
                // not-ready look.
                playButton.onClick.AddListener(() => {
                    if (OnPlayButtonClick != null) {
                        OnPlayButtonClick();
                    }
                    SetReady();
                });
            }
        }

        NotReadyControl = RootControl.Find("BackNotReady");
        ReadyControl = RootControl.Find("BackReady");

        // The same local variable is reused for each of the five star lookups.
        var star1 = RootControl.Find("Star1");
        if (star1 != null) {
            Star1 = star1.GetComponent<Image>();
        }
        star1 = RootControl.Find("Star2");
        if (star1 != null) {
            Star2 = star1.GetComponent<Image>();
        }
        star1 = RootControl.Find("Star3");
        if (star1 != null) {
            Star3 = star1.GetComponent<Image>();
        }
        star1 = RootControl.Find("Star4");
        if (star1 != null) {
            Star4 = star1.GetComponent<Image>();
        }
        star1 = RootControl.Find("Star5");
        if (star1 != null) {
            Star5 = star1.GetComponent<Image>();
        }

        var avatarControl = RootControl.Find("Avatar");
        if (avatarControl != null) {
            Avatar = avatarControl.GetComponent<Image>();
        }
        var ratingValueControl = RootControl.Find("RatingValue");
        if (ratingValueControl != null) {
            RatingValue = ratingValueControl.GetComponent<Text>();
        }
    }

    public PersonInGroupInfo Data {
        get { return data; }
        set {
            // Both managers are needed for the icon and text lookups; if either is missing nothing
            // changes and the value is not stored, so the getter keeps returning the previous
            // entry.
            if (formManager != null && localizationManager != null) {
                // Data always starts from the look of another member: the play button and root
                // image are hidden, and bReady picks the ready or the not-ready background.
                if (playButton != null) {
                    playButton.gameObject.SetActive(false);
                }
                if (myNotReadyImage != null) {
                    myNotReadyImage.enabled = false;
                }
                if (ReadyControl != null) {
                    ReadyControl.gameObject.SetActive(value.bReady);
                }
                if (NotReadyControl != null) {
                    NotReadyControl.gameObject.SetActive(!value.bReady);
                }
                if (Name != null) {
                    Name.text = value.name;
                }
                if (Avatar != null) {
                    // personType is cast to int because GetPersonIcon takes an int index.
                    Avatar.sprite = formManager.GetPersonIcon((int)value.personType);
                }
                if (Rank != null) {
                    // rank is cast to uint for the rank title lookup.
                    Rank.text = localizationManager.MessageTemplatesStorage.getRankTitle((uint)value.rank);
                }
                if (Ready != null) {
                    Ready.text = value.bReady ? localizationManager.Translate("lobby_friends_ready") : localizationManager.Translate("lobby_friends_not_ready");
                }

                // Only star counts 0 to 3 are handled; any other count leaves the stars as the
                // previous entry set them. Count 1 lights Star1, count 3 lights Star1 to Star3,
                // and count 2 lights Star4 and Star5 only, with the rest off.
                switch (value.starscount) {
                    case 0:
                        if (Star1 != null) {
                            Star1.enabled = false;
                        }
                        if (Star2 != null) {
                            Star2.enabled = false;
                        }
                        if (Star3 != null) {
                            Star3.enabled = false;
                        }
                        if (Star4 != null) {
                            Star4.enabled = false;
                        }
                        if (Star5 != null) {
                            Star5.enabled = false;
                        }
                        break;

                    case 1:
                        if (Star1 != null) {
                            Star1.enabled = true;
                        }
                        if (Star2 != null) {
                            Star2.enabled = false;
                        }
                        if (Star3 != null) {
                            Star3.enabled = false;
                        }
                        if (Star4 != null) {
                            Star4.enabled = false;
                        }
                        if (Star5 != null) {
                            Star5.enabled = false;
                        }
                        break;

                    case 2:
                        if (Star1 != null) {
                            Star1.enabled = false;
                        }
                        if (Star2 != null) {
                            Star2.enabled = false;
                        }
                        if (Star3 != null) {
                            Star3.enabled = false;
                        }
                        if (Star4 != null) {
                            Star4.enabled = true;
                        }
                        if (Star5 != null) {
                            Star5.enabled = true;
                        }
                        break;

                    case 3:
                        if (Star1 != null) {
                            Star1.enabled = true;
                        }
                        if (Star2 != null) {
                            Star2.enabled = true;
                        }
                        if (Star3 != null) {
                            Star3.enabled = true;
                        }
                        if (Star4 != null) {
                            Star4.enabled = false;
                        }
                        if (Star5 != null) {
                            Star5.enabled = false;
                        }
                        break;
                }

                // The rating is shown as a plain number, so 0 or negative values appear as they
                // are.
                UpdateRating(value.rating);

                // Stored only after every control is updated from the value.
                data = value;
            }
        }
    }

    /// <summary>
    /// Public so the rating can be refreshed without assigning Data again; a rating of 1200 shows
    /// as the translated label followed by 1200. It needs localizationManager to be set.
    /// </summary>
    public void UpdateRating(int rating) {
        if (RatingValue != null) {
            RatingValue.text = string.Format("{0} {1}", localizationManager.Translate("lobby_rating_value"), rating.ToString());
        }
    }

    /// <summary>
    /// Hides the play button and root image and shows the ready background, but leaves
    /// NotReadyControl and the Ready text alone; after IsMyPerson hid both backgrounds, this leaves
    /// only the ready background showing.
    /// </summary>
    private void SetReady() {
        if (playButton != null) {
            playButton.gameObject.SetActive(false);
        }
        if (myNotReadyImage != null) {
            myNotReadyImage.enabled = false;
        }
        if (ReadyControl != null) {
            ReadyControl.gameObject.SetActive(true);
        }
    }

    public bool IsMyPerson {
        get { return isMyPerson; }
        // When true, the frame is redrawn from playerData only if a group person exists; otherwise
        // the controls keep what Data last set.
        set {
            isMyPerson = value;
            if (playerData != null && localizationManager != null && formManager != null && isMyPerson) {
                // The group person supplies rank and stars, while name and avatar come from
                // LoginInfo.
                var personInGroup = playerData.GetPerson();
                if (personInGroup != null) {
                    if (playButton != null) {
                        playButton.gameObject.SetActive(true);
                    }
                    // The player's own entry shows the root image and hides both backgrounds until
                    // play is pressed.
                    if (myNotReadyImage != null) {
                        myNotReadyImage.enabled = true;
                    }
                    if (ReadyControl != null) {
                        ReadyControl.gameObject.SetActive(false);
                    }
                    if (NotReadyControl != null) {
                        NotReadyControl.gameObject.SetActive(false);
                    }
                    if (Name != null) {
                        // With abbreviation "ABC" and name "Ann" the text becomes "[ABC] " wrapped
                        // in a rich-text color tag followed by "Ann"; an empty or null
                        // abbreviation leaves just the name.
                        Name.text = (string.IsNullOrEmpty(playerData.LoginInfo.Abbreviation) ? string.Empty : string.Format("<color=#CAF0FFFF>[{0}]</color> ", playerData.LoginInfo.Abbreviation)) + playerData.LoginInfo.Name;
                    }
                    if (Avatar != null) {
                        // The avatar uses the person type selected at login, not the type from the
                        // group entry.
                        Avatar.sprite = formManager.GetPersonIcon(playerData.LoginInfo.SelectedPersonType);
                    }
                    if (Rank != null) {
                        Rank.text = localizationManager.MessageTemplatesStorage.getRankTitle((uint)personInGroup.Rank);
                    }
                    if (Ready != null) {
                        Ready.text = localizationManager.Translate("lobby_friends_ready");
                    }
                    
                    // Same star mapping as in Data, read from the group person's StarsCount;
                    // counts outside 0 to 3 leave the stars unchanged.
                    switch (personInGroup.StarsCount) {
                        case 0:
                            if (Star1 != null) {
                                Star1.enabled = false;
                            }
                            if (Star2 != null) {
                                Star2.enabled = false;
                            }
                            if (Star3 != null) {
                                Star3.enabled = false;
                            }
                            if (Star4 != null) {
                                Star4.enabled = false;
                            }
                            if (Star5 != null) {
                                Star5.enabled = false;
                            }
                            break;

                        case 1:
                            if (Star1 != null) {
                                Star1.enabled = true;
                            }
                            if (Star2 != null) {
                                Star2.enabled = false;
                            }
                            if (Star3 != null) {
                                Star3.enabled = false;
                            }
                            if (Star4 != null) {
                                Star4.enabled = false;
                            }
                            if (Star5 != null) {
                                Star5.enabled = false;
                            }
                            break;

                        case 2:
                            if (Star1 != null) {
                                Star1.enabled = false;
                            }
                            if (Star2 != null) {
                                Star2.enabled = false;
                            }
                            if (Star3 != null) {
                                Star3.enabled = false;
                            }
                            if (Star4 != null) {
                                Star4.enabled = true;
                            }
                            if (Star5 != null) {
                                Star5.enabled = true;
                            }
                            break;

                        case 3:
                            if (Star1 != null) {
                                Star1.enabled = true;
                            }
                            if (Star2 != null) {
                                Star2.enabled = true;
                            }
                            if (Star3 != null) {
                                Star3.enabled = true;
                            }
                            if (Star4 != null) {
                                Star4.enabled = false;
                            }
                            if (Star5 != null) {
                                Star5.enabled = false;
                            }
                            break;
                    }
                }
            }
        }
    }
}
