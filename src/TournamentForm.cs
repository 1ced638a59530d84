/*
 * Lobby message box that shows a tournament promotion image, loaded from a URL held in AppConfig.
 * LoadPromotionUrl points the loader at that URL. Show chooses the button set and subscribes
 * Update to the root control's per-frame event. Update shows a loading indicator until the sprite
 * arrives, then fills the promotion texts. Hide clears the texts, unsubscribes, removes any
 * indicator and destroys the loader before calling the base Hide.
 */
using System;
using UnityEngine;

class TournamentForm : MessageBoxForm
{
	ILogger logger;
    
	public TournamentForm(FormManager formManager, ILogger logger, NetworkManager networkManager, EntityManager entityManager, PlayerPersistentData playerData, AppConfig config)
		: base(formManager, networkManager, entityManager, playerData, config)
    {
		this.logger = logger;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override FormType Type
    {
		get { return FormType.TournamentForm; }
    }

    public void LoadPromotionUrl()
    {
        if (this.PromotionImageLoader != null && this.config != null)
        {
            this.PromotionImageLoader.Url = this.config.TournamentImage;
        }
    }

	/// <summary>
	/// True while this form has asked FormManager for the indicator, so that Update toggles it only
	/// once and Hide knows to remove it.
	/// </summary>
	private bool isIndicatorShown = false;

    /// <summary>
    /// Ignored while the form is closed; otherwise FormManager returns to the previous form.
    /// </summary>
    protected override void NextBtnClick()
    {
        if (!IsOpen)
        {
            return;
        }
        
		if (formManager != null)
		{
			formManager.OnFormBack(false);
		}
    }

    public override void Show()
    {
		// With a tournament URL set, continue and more buttons are shown; without one, only the
		// next button, labelled continue.
		if (!string.IsNullOrEmpty(this.config.TournamentUrl))
		{	
        	this.okButtonText.text = this.localizationManager.Translate("lobby_continue");
        	this.cancelButtonText.text = this.localizationManager.Translate("lobby_more");
			this.premiumButtonGui.gameObject.SetActive(false);
        	this.okButtonGui.gameObject.SetActive(true);
       	 	this.cancelButtonGui.gameObject.SetActive(true);
        	this.nextButtonGui.gameObject.SetActive(false);
		}
		else 
		{		
	        this.nextButtonText.text = this.localizationManager.Translate("lobby_continue");
			this.premiumButtonGui.gameObject.SetActive(false);
        	this.okButtonGui.gameObject.SetActive(false);
        	this.cancelButtonGui.gameObject.SetActive(false);
        	this.nextButtonGui.gameObject.SetActive(true);
		}

        this.Title.text = string.Empty;
        this.Message.text = string.Empty;

        // Added on every Show and removed in Hide, so the two calls must stay paired or Update
        // would run more than once per frame.
        this.RootControl.OnUpdate += Update;

        base.Show();

        if (this.PromotionImage != null)
		{
			this.PromotionImage.enabled = true;
		}

		// If the sprite is already loaded, Update never sees the missing-to-loaded change, so the
		// image and texts are set up here instead.
		if ((this.PromotionImage != null) &&
            (this.PromotionImage.sprite != null))
        {
            this.PromotionImage.color = Color.white;
            SetPromotionText();
        }
    }

	void SetPromotionText()
	{
		if (this.localizationManager == null || this.config == null)
		{
			return;
		}

		if (this.PromotionText != null)
		{
			this.PromotionText.text = this.localizationManager.Translate(this.config.TournamentText);
		}
		
		if (this.PromotionTitle != null)
		{
			this.PromotionTitle.text = this.localizationManager.Translate(this.config.TournamentTitle);
		}
		
		if (this.PromotionDate != null)
		{
			this.PromotionDate.text = this.localizationManager.Translate(this.config.TournamentDate);
		}
	}

	/// <summary>
	/// Runs each frame while subscribed. It shows the indicator once while the sprite is missing,
	/// and on the first frame the sprite is present it removes the indicator, makes the image
	/// opaque and fills the texts.
	/// </summary>
	void Update(object sender, EventArgs e)
	{
		if (this.formManager != null && this.PromotionImage != null)
		{
			if ((this.PromotionImage.sprite == null) && !isIndicatorShown)
			{
				formManager.ShowIndicator(true, IndicatorAlign.Center);
				isIndicatorShown = true;
			}
			else if ((this.PromotionImage.sprite != null) && isIndicatorShown)
			{
				formManager.ShowIndicator(false);
				isIndicatorShown = false;
				this.PromotionImage.color = Color.white;
				SetPromotionText();
			}
		}
	}

   
    public override void Hide()
    {
		if (this.PromotionImage != null)
        {
            // Made transparent here; Show or Update set it back to white once a sprite is present.
            this.PromotionImage.color = Color.clear;
			this.PromotionImage.enabled = false;
        }

        if (this.PromotionText != null)
        {
            this.PromotionText.text = string.Empty;
        }

        if (this.PromotionTitle != null)
        {
            this.PromotionTitle.text = string.Empty;
        }

        if (this.PromotionDate != null)
        {
            this.PromotionDate.text = string.Empty;
        }

		this.RootControl.OnUpdate -= Update;

		if (isIndicatorShown)
		{
			formManager.ShowIndicator(false);
		}
		isIndicatorShown = false;

	    if (this.PromotionImageLoader != null)
	    {
		    this.PromotionImageLoader.Destroy();
		}

		// Frees assets that are no longer referenced, after the loader has been destroyed.
		Resources.UnloadUnusedAssets();

		base.Hide();
    }
}
