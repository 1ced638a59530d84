/*
 * Shows a lobby form offering gold for watching a video. SetData stores the gold amount, and Show
 * formats it into the title, so an amount set before the controls exist still appears once the
 * form is shown. Pressing OK, or just showing the form to a non-premium player, asks
 * IFyberIntegration.Instance to display the video offer.
 */
using UnityEngine;
using UnityEngine.UI;

internal class LobbyWatchVideoForm : GuiForm
{
    private Text titleText;
    private Button okButton;
    private int goldAmount = 0;

    public LobbyWatchVideoForm(FormManager formManager, PlayerPersistentData playerData, NetworkManager networkManager, AppConfig config, EntityManager entityManager)
    : base(formManager, networkManager, entityManager, playerData)
    {
    }

    protected override GameObject GetDefaultGuiControl()
    {
        return okButton.gameObject;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override FormType Type
    {
        get { return FormType.WatchVideo; }
    }

    public override string PrefabName
    {
        get { return "WatchVideoForm"; }
    }

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);

        if (Root == null || RootControl == null)
        {
            return;
        }

        InitControls();
    }

    public void InitControls()
    {
        GuiControl okButtonControl = RootControl.Find("OkButton");

        if (okButtonControl != null)
        {
            okButton = okButtonControl.GetComponent<Button>();
            if (okButton != null)
            {
                okButton.onClick.AddListener(OkBtnClick);
            }
        }

        GuiControl textControl = RootControl.Find("TitleText");

        if (textControl != null)
        {
            titleText = textControl.GetComponent<Text>();
        }
    }

	/// <summary>
	/// Ignored while the form is closed.
	/// </summary>
	protected virtual void OkBtnClick()
    {
        if (!IsOpen)
        {
            return;
        } 
        
        IFyberIntegration.Instance.DisplayVideoOffer();      
	}

    public void SetData(int amount)
    {
        goldAmount = amount;
        if(titleText != null)
        {
            // The translated text is a format string whose {0} gets the gold amount; Show applies
            // the same formatting again.
            titleText.text =  string.Format(localizationManager.Translate("lobby_watch_video_and_get_gold"), goldAmount);
        }
    }

    public override void Show()
    {
        if(titleText != null)
        {
            titleText.text =  string.Format(localizationManager.Translate("lobby_watch_video_and_get_gold"), goldAmount);
        }

        base.Show();       
            
        // Runs after base.Show, so for non-premium players the offer opens as soon as the form
        // appears, without pressing OK.
        if (!formManager.IsPremium)
        {
            IFyberIntegration.Instance.DisplayVideoOffer();
        }    
    }
}
