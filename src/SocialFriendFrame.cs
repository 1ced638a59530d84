/*
 * Fills one friend card in the lobby from a SocialFriendInfo and turns its button clicks into
 * events or form manager calls. InitFormControls looks up the child controls and wires the invite,
 * receive and delete buttons once; every later Data assignment uses those fields and skips any
 * that were not found. IsInviteMode should be set before Data, because the setter reads it to
 * choose the visible buttons and labels, the label texts and whether the social icon shows. The
 * click handlers read data when they fire, so assigning new Data retargets the buttons without
 * rewiring them. IsInviteSended switches an already filled card to the invited state.
 */
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Friend card whose buttons, labels and texts depend on IsInviteMode, IsDorrenix, IsUser and the gift
/// status in Data.
/// </summary>
class SocialFriendFrame:GuiFrame
{

    /// <summary>
    /// Кнопка пригласить в друзья
    /// </summary>
    private Button InviteButton;
    /// <summary>
    /// Получить подарок
    /// </summary>
    private Button RecieveButton;

    /// <summary>
    /// Shown only for Dorrenix entries whose gift status is None; its click raises
    /// OnDeleteDorrenixFriend with the entry's LoginId.
    /// </summary>
    private Button DeleteButton;

    private Text Name;


    /// <summary>
    /// Holds the name for Dorrenix entries, while Name holds it for every other entry; the one not
    /// in use is set to an empty string.
    /// </summary>
    private Text DorrenixName;

    /// <summary>
    /// Если данные не являются игроком, скрыть текст
    /// </summary>
    private Text Rank;
    private Image Star1;
    private Image Star2;
    private Image Star3;
    private Image Star4;
    private Image Star5;
    private Image Online;
    private Image Offline;
    private Image Avatar;
    private Image Social;
    private Text InviteText;
    private Text InvitedText;
    private Text InGameText;

    /// <summary>
    /// Sits on the same object as Avatar and receives AvatarUrl for entries that are not Dorrenix.
    /// </summary>
    private UrlImageLoader AvatarLoader;

    /// <summary>
    /// The whole rank block: hidden when LoginId is 0 and shown again by SetRank.
    /// </summary>
    private GuiControl RankControl;
    private GuiControl Invited;
    private GuiControl InGame;

    /// <summary>
    /// The "Sign" child of the receive button block, passed out with receive clicks so the listener
    /// can place an effect or marker there.
    /// </summary>
    private GuiControl receiveSignGui;


    private GuiControl RatingPanel;
    private Text RatingValue;

    private SocialFriendInfo data;

    /// <summary>
    /// Первый режим для запросов, второй режим
    /// </summary>
    public bool IsInviteMode = true;

    public SocialFriendFrame(FormManager formManager, LocalizationManager localizationManager,ILogger logger)
        : base(formManager)
    {
        this.localizationManager = localizationManager;
        this.logger = logger;
    }

    /// <summary>
    /// Stored from the constructor; none of the methods here write to it.
    /// </summary>
    private ILogger logger;


    public GuiControl SignGui
    {
        get
        {
            return receiveSignGui;
        }
        }

    /// <summary>
    /// Если отправили подарок
    /// </summary>
    public void IsInviteSended()
    {
        // Leaves only the Invited label visible, which is the same layout the Data setter produces
        // for GiftStatus.Sended.
        if (RecieveButton != null)
        {
            RecieveButton.gameObject.SetActive(false);
        }
        if (InviteButton != null)
        {
            InviteButton.gameObject.SetActive(false);
        }
        if (Invited != null)
        {
            Invited.gameObject.SetActive(true);
        }
        if (InGame != null)
        {
            InGame.gameObject.SetActive(false);
        }
        if (DeleteButton != null)
        {
            DeleteButton.gameObject.SetActive(false);
        }
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }
    public override string PrefabName
    {
        get { return "SocialFriendFrame"; }
    }
    /// <summary>
    /// Searches are made by child name, and each result is null-checked, so a prefab without a
    /// given child just leaves that field null.
    /// </summary>
    protected override void InitFormControls()
    {
        GuiControl nameControl = RootControl.Find("NameText");
        if (nameControl != null)
        {
            Name = nameControl.GetComponent<Text>();
        }
        GuiControl dorrenixNameControl = RootControl.Find("DorrenixNameText");
        if (dorrenixNameControl != null)
        {
            DorrenixName = dorrenixNameControl.GetComponent<Text>();
        }

        GuiControl ranlTextControl = RootControl.Find("RankText");
        if (ranlTextControl != null)
        {
            Rank = ranlTextControl.GetComponent<Text>();
        }
        GuiControl star1Control = RootControl.Find("Star1");
        if (star1Control != null)
        {
            Star1 = star1Control.GetComponent<Image>();
        }
        star1Control = RootControl.Find("Star2");
        if (star1Control != null)
        {
            Star2 = star1Control.GetComponent<Image>();
        }
        star1Control = RootControl.Find("Star3");
        if (star1Control != null)
        {
            Star3 = star1Control.GetComponent<Image>();
        }
        star1Control = RootControl.Find("Star4");
        if (star1Control != null)
        {
            Star4 = star1Control.GetComponent<Image>();
        }
        star1Control = RootControl.Find("Star5");
        if (star1Control != null)
        {
            Star5 = star1Control.GetComponent<Image>();
        }


        GuiControl onlineControl = RootControl.Find("Online");
        if (onlineControl != null)
        {
            Online = onlineControl.GetComponent<Image>();
        }

        GuiControl offlineControl = RootControl.Find("Offline");
        if (offlineControl != null)
        {
            Offline = offlineControl.GetComponent<Image>();
        }

        GuiControl avatarControl = RootControl.Find("Avatar");
        if (avatarControl != null)
        {
            Avatar = avatarControl.GetComponent<Image>();
            // The avatar object carries both components: the Image gets a person icon for Dorrenix
            // entries, the loader a URL for the others.
            AvatarLoader = avatarControl.GetComponent<UrlImageLoader>();
            
        }

        GuiControl socialControl = RootControl.Find("Social");
        if (socialControl != null)
        {
            Social = socialControl.GetComponent<Image>();
        }

        RankControl = RootControl.Find("Rank");

        GuiControl inviteButtonControl = RootControl.Find("InviteButton");
        if (inviteButtonControl != null)
        {
            InviteButton = inviteButtonControl.GetComponent<Button>();

            if (InviteButton != null)
            {
                // One button serves both modes; InviteButtonClick decides at click time whether it
                // sends an invite or a gift.
                InviteButton.onClick.AddListener(
                    delegate ()
                    {
                        InviteButtonClick();
                    });
            }
            GuiControl textControl = inviteButtonControl.Find("Text");
            if (textControl != null)
            {
                InviteText = textControl.GetComponent<Text>();
            }

        }

        GuiControl recieveButtonControl = RootControl.Find("RecieveButton");
        if (recieveButtonControl != null)
        {
            // Looked up even if the Body button below is missing, so SignGui can still return it.
            receiveSignGui = recieveButtonControl.Find("Sign");

            GuiControl bodyControl = recieveButtonControl.Find("Body");
            if (bodyControl != null)
            {
                // The clickable part is the "Body" child, not the "RecieveButton" object; that
                // outer object is never switched on or off here, only the Body button.
                RecieveButton = bodyControl.GetComponent<Button>();

                if (RecieveButton != null)
                {
                    RecieveButton.onClick.AddListener(
                        delegate ()
                        {
                            if (OnRecieveGiftId != null)
                            {
                                // data is read at click time, so the LoginId comes from the entry
                                // set most recently, not the one set when the listener was added.
                                OnRecieveGiftId(data.LoginId, receiveSignGui);
                            }
                        });
                }
            }
        }
        GuiControl deleteButtonControl = RootControl.Find("DeleteButton");
        if (deleteButtonControl != null)
        {
            DeleteButton = deleteButtonControl.GetComponent<Button>();

            if (DeleteButton != null)
            {
                DeleteButton.onClick.AddListener(
                    delegate ()
                    {

                    if (OnDeleteDorrenixFriend != null)
                        {
                            OnDeleteDorrenixFriend(data.LoginId);
                        }
                    });
            }
        }

        Invited = RootControl.Find("Invited");

        if (Invited != null)
        {
            GuiControl textControl =Invited.Find("Text");
            if (textControl != null)
            {
                InvitedText = textControl.GetComponent<Text>();
            }
        }

        InGame = RootControl.Find("InGame");
        if (InGame != null)
        {
            GuiControl textControl = InGame.Find("Text");
            if (textControl != null)
            {
                InGameText = textControl.GetComponent<Text>();
            }
        }

        // RatingPanel and its RatingValue text are optional; without them the rating is skipped
        // and nothing else changes.
        RatingPanel = RootControl.Find("RatingPanel");
        if (RatingPanel != null)
        {
            GuiControl textControl = RatingPanel.Find("RatingValue");
            if (textControl != null)
            {
                RatingValue = textControl.GetComponent<Text>();
            }
        }
    }

    /// <summary>
    /// Нажатие кнопки пригласить
    /// </summary>
    private void InviteButtonClick()
    {
        // In invite mode the raw friend JSON and the social network value go straight to the form
        // manager and no event is raised; in gift mode only subscribers to OnSendGiftId learn
        // about the click.
        if (IsInviteMode == true)
        {
            if (formManager != null && data != null)
            {
                formManager.SendFriendInvite(data.FriendJson, data.Social);
            }
        }
        else
        {
            if (OnSendGiftId != null)
            {
                // Passes LoginId as the number and the entry's Id and Social as the two strings,
                // which fills the externId and externMod parameters of the handler.
                OnSendGiftId(data.LoginId, data.Id, data.Social);
            }
        }
    }

    /// <summary>
    /// Запрос на отправку подарка
    /// </summary>
    /// <param name="id"></param>
    /// <param name="externId"></param>
    /// <param name="externMod"></param>
    public delegate void SendGiftIdHandler(int id, string externId, string externMod);
    /// <summary>
    /// Получение подарка
    /// </summary>
    /// <param name="id"></param>
    public delegate void RecieveGiftIdHandler(int id, GuiControl sign);

    /// <summary>
    /// Удалить из друзей гуглплаи
    /// </summary>
    /// <param name="id"></param>
    public delegate void DeleteDorrenixFriendHandler(int id);

    /// <summary>
    /// Raised only from the shared button while IsInviteMode is false.
    /// </summary>
    public event SendGiftIdHandler OnSendGiftId;
    /// <summary>
    /// Raised with LoginId and the receive sign control when the Body button of the receive block
    /// is clicked.
    /// </summary>
    public event RecieveGiftIdHandler OnRecieveGiftId;

    /// <summary>
    /// Событие на удаление из друзей гуглплаи
    /// </summary>
    public event DeleteDorrenixFriendHandler OnDeleteDorrenixFriend;

    public SocialFriendInfo Data
    {
        get
        {
            return data;
        }
        set
        {
            // A null value is stored but leaves every control as it was.
            data = value;
                    
            if (data != null)
            {
                if (Name != null)
                {
                    if (data.IsDorrenix != true)
                    {
                        // The name is split on single spaces: "Anna Smith" gives two pieces and
                        // becomes "Anna\nSmith" on two lines, while "Anna" or "Anna Maria Smith"
                        // gives one or three pieces and is shown unchanged.
                        string[] pieces = data.Name.Split(' ');
                        if (pieces.Length == 2)
                        {
                            Name.text = string.Format("{0}\n{1}", pieces[0], pieces[1]);
                        }
                        else
                        {
                            Name.text = data.Name;
                        }
                    }
                    else
                    {
                        Name.text = string.Empty;
                    }
                }

                if (DorrenixName != null)
                {
                    if (data.IsDorrenix == true)
                    {
                        DorrenixName.text = data.Name;
                    }
                    else
                    {
                        DorrenixName.text = string.Empty;
                    }
                }

                if (RatingPanel != null)
                {
                    // The rating panel shows only for Dorrenix entries, yet its text is filled for
                    // every entry.
                    RatingPanel.gameObject.SetActive(data.IsDorrenix);
                    if (RatingValue != null)
                    {
                        RatingValue.text = RatingValue.text = string.Format("{0} {1}", localizationManager.Translate("lobby_rating_value"), data.LoginRating.ToString());
                    }
                }

                if (Offline != null && Online != null)
                {

                    // Neither online nor offline icon shows for entries that are neither users nor
                    // Dorrenix.
                    Offline.enabled = data.LoginOnline == false && (data.IsUser || data.IsDorrenix);
                    Online.enabled = data.LoginOnline == true && (data.IsUser || data.IsDorrenix);
                }

                // Dorrenix entries take their picture from the person type through the form
                // manager, the others from AvatarUrl; a null AvatarUrl leaves the last loaded
                // picture in place.
                if (data.IsDorrenix == true)
                {
                    if (Avatar != null && formManager != null)
                    {
                        Avatar.sprite = formManager.GetPersonIcon((int)data.PersonType);
                    }
                }
                else
                {
                    if (AvatarLoader != null && data.AvatarUrl!=null)
                    {
                        AvatarLoader.Url = data.AvatarUrl;
                    }
                }

                // Invite mode for non-Dorrenix entries ignores gift status: users already in the game
                // get the "in game" label, others the invite button.
                if (IsInviteMode == true && data.IsDorrenix == false)
                {

                    // Users already in the game get the "in game" label and no buttons; anyone
                    // else gets only the invite button.
                    if (data.IsUser == true)

                    {
                        if (InviteButton != null)
                        {
                            InviteButton.gameObject.SetActive(false);
                        }
                        if (RecieveButton != null)
                        {
                            RecieveButton.gameObject.SetActive(false);
                        }


                        if (Invited != null)
                        {
                            Invited.gameObject.SetActive(false);
                        }

                        if (InGame != null)
                        {
                            InGame.gameObject.SetActive(true);
                        }
                        if (DeleteButton != null)
                        {
                            DeleteButton.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        if (InviteButton != null)
                        {
                            InviteButton.gameObject.SetActive(true);
                        }
                        if (RecieveButton != null)
                        {
                            RecieveButton.gameObject.SetActive(false);
                        }

                        if (Invited != null)
                        {
                            Invited.gameObject.SetActive(false);
                        }


                        if (InGame != null)
                        {
                            InGame.gameObject.SetActive(false);
                        }
                        if (DeleteButton != null)
                        {
                            DeleteButton.gameObject.SetActive(false);
                        }
                    }


                }
                else
                {

                    // Gift mode, and Dorrenix entries in either mode, follow Status; only Status None
                    // can show the delete button, and only for Dorrenix entries.
                    switch (data.Status)
                    {
                        // No gift action: every button and label is hidden and the delete button
                        // shows only when the entry is Dorrenix.
                        case GiftStatus.None:
                            if (InviteButton != null)
                            {
                                InviteButton.gameObject.SetActive(false);
                            }
                            if (RecieveButton != null)
                            {
                                RecieveButton.gameObject.SetActive(false);
                            }

                            if (Invited != null)
                            {
                                Invited.gameObject.SetActive(false);
                            }

                            if (InGame != null)
                            {
                                InGame.gameObject.SetActive(false);
                            }
                            if (DeleteButton != null)
                            {
                                DeleteButton.gameObject.SetActive(data.IsDorrenix);
                            }
                            break;
                        // A gift can be sent, so the shared invite button shows, acting as a send
                        // button in gift mode.
                        case GiftStatus.Send:

                            if (InviteButton != null)
                            {
                                InviteButton.gameObject.SetActive(true);
                            }
                            if (RecieveButton != null)
                            {
                                RecieveButton.gameObject.SetActive(false);
                            }

                            if (Invited != null)
                            {
                                Invited.gameObject.SetActive(false);
                            }

                            if (InGame != null)
                            {
                                InGame.gameObject.SetActive(false);
                            }
                            if (DeleteButton != null)
                            {
                                DeleteButton.gameObject.SetActive(false);
                            }
                            break;
                        // Gift already sent, so only the Invited label shows.
                        case GiftStatus.Sended:

                            if (InviteButton != null)
                            {
                                InviteButton.gameObject.SetActive(false);
                            }
                            if (RecieveButton != null)
                            {
                                RecieveButton.gameObject.SetActive(false);
                            }

                            if (Invited != null)
                            {
                                Invited.gameObject.SetActive(true);
                            }
                            if (InGame != null)
                            {
                                InGame.gameObject.SetActive(false);
                            }
                            if (DeleteButton != null)
                            {
                                DeleteButton.gameObject.SetActive(false);
                            }
                            break;
                        // A gift is waiting, so only the receive button shows.
                        case GiftStatus.Recieve:

                            if (InviteButton != null)
                            {
                                InviteButton.gameObject.SetActive(false);
                            }
                            if (RecieveButton != null)
                            {
                                RecieveButton.gameObject.SetActive(true);
                            }

                            if (Invited != null)
                            {
                                Invited.gameObject.SetActive(false);
                            }

                            if (InGame != null)
                            {
                                InGame.gameObject.SetActive(false);
                            }
                            if (DeleteButton != null)
                            {
                                DeleteButton.gameObject.SetActive(false);
                            }
                            break;
                        // Gift already received: the InGame label shows, which in gift mode
                        // carries the "received" text.
                        case GiftStatus.Recieved:

                            if (InviteButton != null)
                            {
                                InviteButton.gameObject.SetActive(false);
                            }
                            if (RecieveButton != null)
                            {
                                RecieveButton.gameObject.SetActive(false);
                            }

                            if (Invited != null)
                            {
                                Invited.gameObject.SetActive(false);
                            }

                            if (InGame != null)
                            {
                                InGame.gameObject.SetActive(true);
                            }
                            if (DeleteButton != null)
                            {
                                DeleteButton.gameObject.SetActive(false);
                            }
                            break;
                    }
                }

                // The same three labels are reused for both modes; only their texts change,
                // through the localization keys chosen here.
                if (IsInviteMode == true)
                {
                    if (localizationManager != null)
                    {
                        InviteText.text = localizationManager.Translate("lobby_friend_invite_friend");
                        InGameText.text = localizationManager.Translate("lobby_friend_ingame_friend");
                        InvitedText.text = localizationManager.Translate("lobby_friend_invited_friend");
                    }
                    if (Social != null)
                    {
                        // The network icon appears only in gift mode, where it is set from
                        // data.Social.
                        Social.enabled = false;
                    }
                }
                else
                {
                    if (localizationManager != null)
                    {
                        InviteText.text = localizationManager.Translate("lobby_friend_btn_send");
                        InGameText.text = localizationManager.Translate("lobby_friend_btn_recieved");
                        InvitedText.text = localizationManager.Translate("lobby_friend_btn_sended");
                    }
                    if (Social != null)
                    {
                        Social.enabled = true;
                        if (formManager != null)
                        {
                            formManager.UpdateSocialIcon(Social, data.Social);
                        }
                    }
                }

                // A LoginId of 0 hides the rank block; any other id fills it only when LoginLevel
                // is not -1 and the form manager returns rank info, and otherwise leaves the block
                // as it was.
                if (data.LoginId == 0)
                {
                    if (RankControl != null)
                    {
                        RankControl.gameObject.SetActive(false);
                    }
                }
                else
                {
                    if (formManager != null && data.LoginLevel != -1)
                    {
                        RankInfo ri = formManager.GetRankInfo(data.LoginLevel);
                        if (ri != null)
                        {
                            SetRank(ri);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Задать ранг игрока
    /// </summary>
    /// <param name="ri"></param>
    private void SetRank(RankInfo ri)
    {
        // Both values come from the RankInfo that the form manager returns for the login level.
        int r = ri.Rank;
        int stars = ri.Stars;

        // Turns the rank block back on, since an earlier entry with LoginId 0 may have hidden it.
        if (RankControl != null)
        {
            RankControl.gameObject.SetActive(true);
        }

        // A rank of -1 leaves the previous title text; any other value is cast to uint to look up
        // the rank title.
        if (Rank != null && r != -1)
        {
            Rank.text = localizationManager.MessageTemplatesStorage.getRankTitle((uint)r);
        }

        // Star counts other than 0, 1, 2 and 3 match no case and leave every star as it was.
        switch (stars)
        {
            // Zero stars: all five star images are hidden.
            case 0:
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
            // One star: only Star1 shows.
            case 1:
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
            case 2:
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
            // Three stars: Star1 to Star3 show and Star4 and Star5 are hidden.
            case 3:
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
}
