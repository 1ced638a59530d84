/*
 * Sets a custom cursor texture. It keeps the cursor locked and hidden during level play, and free
 * and visible in the lobby or whenever a blocking form, chat or tutorial is open. Start loads the
 * cursor asynchronously. OnEnterLobby and OnEnterLevel set the mode that Update and OnFocus read.
 */
using UnityEngine;

class CursorManager : IGameManager
{
	private enum State
	{
		Lobby,
		Level
	}

	/// <summary>
	/// Starts as Lobby, the enum's first value, until OnEnterLevel is called.
	/// </summary>
	private CursorManager.State state;

	private FormManager formManager;

	private ResourceManager resourceManager;

	private PathBuilder pathBuilder;

	public CursorManager(ILogger logger, FormManager formManager, ResourceManager resourceManager, PathBuilder pathBuilder) : base(logger)
	{
		this.formManager = formManager;
		this.resourceManager = resourceManager;
		this.pathBuilder = pathBuilder;
	}

	public override void Start()
	{
		IResource prefab = this.resourceManager.GetPrefab(this.pathBuilder.GetCursorPath());
		prefab.OnReady += new System.EventHandler(this.OnCursorReady);
		prefab.OnError += new System.EventHandler(this.OnCursorError);
		prefab.Load();
	}

	private void OnCursorReady(object sender, System.EventArgs e)
	{
		IResource resource = sender as IResource;

		if (resource == null)
		{
			return;
		}

		// Both handlers are detached on success and on error, so a resource that fires again does
		// not run them twice.
		resource.OnReady -= new System.EventHandler(this.OnCursorReady);
		resource.OnError -= new System.EventHandler(this.OnCursorError);
		Texture2D texture = resource.Data as Texture2D;

		if (texture != null)
		{
			// A zero hotspot puts the click point at the texture's top-left corner; a payload that
			// is not a texture leaves the default cursor.
			Cursor.SetCursor(texture, Vector2.zero, CursorMode.Auto);
		}
	}

	private void OnCursorError(object sender, System.EventArgs e)
	{
		IResource resource = sender as IResource;

		if (resource != null)
		{
			resource.OnReady -= new System.EventHandler(this.OnCursorReady);
			resource.OnError -= new System.EventHandler(this.OnCursorError);
		}

		if (this.Logger != null)
		{
			this.Logger.Send("Can't load cursor", ErrorLevel.error);
		}
	}

	public override void Update()
	{
		if (formManager == null)
		{
			return;
		}

		switch (this.state)
		{
			case State.Lobby:
				this.LockCursor(false, false);
				break;

			case State.Level:
				// A level with any blocking form open counts as paused, and the cursor is released
				// so the player can click the UI.
				if (this.IsPaused())
				{
					this.LockCursor(false, false);
				}
				else
				{
					this.LockCursor(true, false);
				}
				break;

		}
	}

	private bool IsPaused()
	{
		return this.formManager.IsOpened(FormType.Pause) ||
				this.formManager.IsOpened(FormType.SettingsControlsLocation) ||
				this.formManager.IsOpened(FormType.SettingsSoundLocation) ||
				this.formManager.IsOpened(FormType.RankLocation) ||
				this.formManager.IsOpened(FormType.SettingsKeyConfigLocation) ||
				this.formManager.IsOpened(FormType.Respawn) ||
				this.formManager.IsOpened(FormType.MessageBox) ||
				this.formManager.IsOpened(FormType.NotEnough) ||
				this.formManager.IsOpened(FormType.RatingTutorial) ||
				this.formManager.IsOpened(FormType.RatingLocation) ||
				this.formManager.IsOpened(FormType.LocationDailyQuestForm) ||
				this.formManager.IsOpened(FormType.LocationCurrencyForm) ||
				this.formManager.IsOpened(FormType.PaymentConfirm) ||
				this.formManager.IsChatActive() ||
				this.formManager.IsTutorialActive();
	}

	private void LockCursor(bool locked, bool force)
	{
		// Writes a value only when it differs, unless force is set. Visibility is wrong when
		// showCursor equals locked, for example locked with the cursor shown, so it is set to the
		// opposite of locked.
		if (Screen.lockCursor != locked || force)
		{
			Screen.lockCursor = locked;
		}

		if (Screen.showCursor == locked || force)
		{
			Screen.showCursor = !locked;
		}
	}

	public void OnEnterLobby()
	{
		this.state = State.Lobby;
	}

	public void OnEnterLevel()
	{
		this.state = State.Level;
	}

	public override void OnFocus(bool focus)
	{
		if (focus && this.state == State.Level && !this.IsPaused())
		{
			// Force rewrites both values even when they already match, reapplying the lock once
			// focus returns.
			this.LockCursor(true, true);
		}
	}
}
