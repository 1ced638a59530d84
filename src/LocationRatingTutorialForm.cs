/*
 * Location-scene form that shows the player's rating, the guild's rating and a row of reward
 * frames, with one button that loads the lobby. Init looks up the child controls by name,
 * subscribes to rating changes from the network form, and builds the frames from the form
 * manager's TopRatingGifts. Dispose removes that subscription. OnChangeRating writes each incoming
 * pair of numbers into the two text fields, and Show also calls StartWaitingForExit on the
 * transport.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

class LocationRatingTutorialForm : GuiForm
{
    /// <summary>
    /// Reward frames are kept across AddFrames calls so existing ones are reused instead of
    /// recreated; surplus frames are disabled, not removed.
    /// </summary>
    private List<LocationDailyFrame> frames = new List<LocationDailyFrame>();

    private Text RatingValue;
    private Text GuildRatingValue;
    private Button OkButton;
    private GuiControl Panel;

    private ClientTransportManager transport;
    private AppConfig config;

    public LocationRatingTutorialForm(FormManager formManager, EntityManager entityManager, NetworkManager networkManager, AppConfig config, PlayerPersistentData playerData, ClientTransportManager transport)
        : base(formManager, networkManager, entityManager, playerData)
    {
        this.config = config;
        this.transport = transport;
    }

    /// <summary>
    /// OkButton is assigned in InitControls, so this relies on the prefab having an OkButton child
    /// that carries a Button component.
    /// </summary>
    protected override GameObject GetDefaultGuiControl()
    {
        return OkButton.gameObject;
    }

    public override GuiSceneType Scene { get { return GuiSceneType.Location; } }

    public override FormType Type { get { return FormType.RatingTutorial; } }

    public override string PrefabName { get { return "LocationRatingTutorialForm"; } }

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);
        // Stops here when the base class could not set up the prefab, so controls, the rating
        // subscription and the frames are left untouched.
        if (Root == null || RootControl == null)
            return;

        InitControls();

        if (networkManager != null)
        {
            // Matched by the removal in Dispose; without it the event would keep a reference to
            // this form after it is closed.
            networkManager.Form.OnChangeRating += OnChangeRating;
        }
        if (formManager != null && formManager.TopRatingGifts != null)
        {
            AddFrames(formManager.TopRatingGifts);
        }
    }

    public void InitControls()
    {
        GuiControl ratingPanel = RootControl.Find("RatingPanel");
        GuiControl ratingValue = ratingPanel.Find("RatingValue");
        if (ratingValue != null)
        {
            RatingValue = ratingValue.gameObject.GetComponent<Text>();
        }
        GuiControl guildRatingPanel = RootControl.Find("GuildRatingPanel");
        GuiControl guildRatingValue = guildRatingPanel.Find("RatingValue");
        if (guildRatingValue != null)
        {
            GuildRatingValue = guildRatingValue.gameObject.GetComponent<Text>();
        }
        GuiControl okButton = RootControl.Find("OkButton");
        if (okButton != null)
        {
            OkButton = okButton.gameObject.GetComponent<Button>();
            if (OkButton != null)
            {
                OkButton.onClick.AddListener(delegate()
                {
                    if (formManager != null)
                    {
                        formManager.LoadLobby();
                    }
                });
            }
        }

        Panel = RootControl.Find("Panel");
    }

    /// <summary>
    /// Matches frames to bonusInfo.bonuses by index. Indices 0, 1 and 2 get the top1, top10 and
    /// top100 localization keys, and later indices keep an empty key. Example: four bonuses with
    /// two existing frames reuse frames 0 and 1, create frames 2 and 3 under Panel, and disable
    /// nothing. Two bonuses with four frames update frames 0 and 1 and disable frames 2 and 3.
    /// </summary>
    private void AddFrames(DailyBonuses bonusInfo)
    {
        // Declared outside the loop because its final value, the bonus count, marks where
        // disabling starts.
        int i = 0;
        for (i = 0; i < bonusInfo.bonuses.Count; i++)
        {
            string rateLocalization = string.Empty;
            switch (i)
            {
                case 0:
                    rateLocalization = "location_rating_tutorial_top1";
                    break;
                case 1:
                    rateLocalization = "location_rating_tutorial_top10";
                    break;
                case 2:
                    rateLocalization = "location_rating_tutorial_top100";
                    break;
            }

            if (i < frames.Count)
            {
                frames[i].SetData(rateLocalization, bonusInfo.bonuses[i]);
                frames[i].Enable();
            }
            else
            {
                LocationDailyFrame frame = new LocationDailyFrame(formManager, localizationManager);
                frame.SetItemFrame(Panel.Transform);
                frame.SetData(rateLocalization, bonusInfo.bonuses[i]);
                frame.Enable();
                frames.Add(frame);
            }
        }
        for (int j = i; j < frames.Count; j++)
        {
            frames[j].Disable();
        }
        
    }

    void OnChangeRating(int rating, int guild_rating, bool inRating)
    {
        if (RatingValue != null)
        {
            RatingValue.text = rating.ToString();
        }
        if (GuildRatingValue != null)
        {
            // A GuildId of -1 shows a dash instead of the guild rating.
            GuildRatingValue.text = playerData.GuildId == -1 ? "-" : guild_rating.ToString();
        }
    }

    public override void Dispose()
    {
        if (networkManager != null)
        {
            networkManager.Form.OnChangeRating -= OnChangeRating;
        }
        base.Dispose();
    }

    public override void Show()
    {
        base.Show();

        if (transport != null)
        {
            transport.StartWaitingForExit();
        }
    }
}
