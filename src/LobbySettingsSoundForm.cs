/*
 * Lobby form with sound and music sliders and a vibrate toggle, all bound to config.Settings. Show
 * calls Refresh to copy the stored values into the controls. Hide writes back any values that
 * changed and removes the listeners. The network manager saves the settings only when at least one
 * value differed. The bird load and destroy run only when Type reports SettingsSoundLocation,
 * which this class's own Type does not.
 */
using UnityEngine;
using UnityEngine.UI;

internal class LobbySettingsSoundForm : GuiForm
{
	private Slider Sound;

	private Slider Music;

	protected GuiControl birdContainer;

	private Toggle Vibrate;

	private AppConfig config;

	public override GuiSceneType Scene
	{
		get
		{
			return GuiSceneType.Lobby;
		}
	}

	public override FormType Type
	{
		get
		{
			return FormType.SettingsSound;
		}
	}

	public override string PrefabName
	{
		get
		{
			return "LobbySettingsSoundForm";
		}
	}

	public LobbySettingsSoundForm(FormManager formManager, AppConfig config, NetworkManager networkManager, PlayerPersistentData playerData, EntityManager entityManager)
		: base(formManager, networkManager, entityManager, playerData)
	{
		this.config = config;
	}

	public override void Init(GameObject sceneRoot)
	{
		base.Init(sceneRoot);
		// Controls are looked up only when the base Init produced both roots.
		if (!(Root == null) && !(RootControl == null))
		{
			InitControls();
		}
	}

	protected override GameObject GetDefaultGuiControl()
	{
		return Sound.gameObject;
	}

	public virtual void InitControls()
	{
		GuiControl guiControl = RootControl.Find("SoundButton");
		if (guiControl != null)
		{
			GuiControl guiControl2 = guiControl.Find("Slider");
			if (guiControl2 != null)
			{
				Sound = guiControl2.GetComponent<Slider>();
			}
		}
		GuiControl guiControl3 = RootControl.Find("MusicButton");
		if (guiControl3 != null)
		{
			GuiControl guiControl4 = guiControl3.Find("Slider");
			if (guiControl4 != null)
			{
				Music = guiControl4.GetComponent<Slider>();
			}
		}
		GuiControl guiControl5 = RootControl.Find("VibrateButton");
		if (guiControl5 != null)
		{
			GuiControl guiControl6 = guiControl5.Find("Toggle");
			if (guiControl6 != null)
			{
				Vibrate = guiControl6.GetComponent<Toggle>();
			}
			// With keyboard input the vibrate row is hidden, but Vibrate still holds its toggle
			// and is still read and written back.
			if (config.UseKeyboard)
			{
				guiControl5.gameObject.SetActive(value: false);
			}
		}
		GuiControl guiControl7 = RootControl.Find("PauseButtons");
		if (guiControl7 != null)
		{
			guiControl7.gameObject.SetActive(value: false);
		}
		GuiControl guiControl8 = RootControl.Find("Top");
		Text component = guiControl8.Find("Text").GetComponent<Text>();
		TextControl component2 = component.gameObject.GetComponent<TextControl>();
		if (component2 != null)
		{
			// Gives the title's TextControl the localization key for the sound and vibration
			// screen.
			component2.OriginalText = "!_lobby_settings_sound_vibe_!";
		}
	}

	protected void Refresh()
	{
		if (Sound != null && config != null)
		{
			Sound.value = config.Settings.SoundValue;
		}
		if (Music != null && config != null)
		{
			Music.value = config.Settings.MusicValue;
		}
		if (Vibrate != null)
		{
			Vibrate.isOn = config.Settings.Vibrate;
			// Each Show adds this listener again; Hide removes all listeners from the toggle, so
			// they don't pile up between showings.
			Vibrate.onValueChanged.AddListener(delegate
			{
				if (formManager != null)
				{
					formManager.PlaySound("checkbox");
				}
			});
		}
	}

	public override Transform GetBirdParentTransform(int id)
	{
		return birdContainer.gameObject.transform;
	}

	public override void Show()
	{
		Refresh();
		if (formManager != null && Type == FormType.SettingsSoundLocation)
		{
			formManager.BirdLoad("bird05", 12);
		}
		base.Show();
	}

	public override void Hide()
	{
		bool flag = false;
		if (Sound != null)
		{
			// Only a value that differs from the stored one marks the settings for saving.
			if (config.Settings.SoundValue != Sound.value)
			{
				config.Settings.SoundValue = Sound.value;
				flag = true;
			}
			Sound.onValueChanged.RemoveAllListeners();
		}
		// A music change also calls UpdateSound so the new level takes effect; a sound change
		// doesn't.
		if (Music != null && config.Settings.MusicValue != Music.value)
		{
			config.Settings.MusicValue = Music.value;
			if (formManager != null)
			{
				formManager.UpdateSound();
			}
			flag = true;
		}
		if (Vibrate != null)
		{
			if (config.Settings.Vibrate != Vibrate.isOn)
			{
				config.Settings.Vibrate = Vibrate.isOn;
				flag = true;
			}
			Vibrate.onValueChanged.RemoveAllListeners();
		}
		// One save covers every changed setting.
		if (networkManager != null && flag)
		{
			networkManager.SaveSettings();
		}
		if (formManager != null && Type == FormType.SettingsSoundLocation)
		{
			// Removes the bird loaded under id 12 in Show.
			formManager.DestroyBird(12);
		}
		base.Hide();
	}

	public override void Dispose()
	{
		Sound = null;
		Music = null;
		birdContainer = null;
		base.Dispose();
	}
}
