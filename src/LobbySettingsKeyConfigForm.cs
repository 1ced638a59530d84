/*
 * Lets the player rebind hotkeys. KeyConfig wraps one row of the prefab: a Value button whose text
 * shows the bound key, a Key image and a Select image that swap when the row is selected, and the
 * Shortcuts entry the row edits. The form builds a KeyConfig for each row it finds and fills the
 * labels from config.Settings on Show. Clicking a subscribed row attaches ReadKeyUpdate to the
 * root's update event, which then waits for a digit, letter or extra key to store with SetHotKey,
 * or for Escape to cancel. Hide ends any pending capture and saves only if something changed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

class KeyConfig
{
    private GuiControl root;
    private Button Button;
    private Text Value;
    private Image Key;
    private Image Select;
    private Shortcuts Type;
    private bool selected = false;

    public KeyConfig(GuiControl std, Shortcuts type)
    {
        // With a null row every lookup is skipped, so the accessors fall back to their null checks
        // and GetValue returns an empty string.
        if (std == null) return;

        root = std;
        Type = type;

        GuiControl control = root.Find("Value");
        if (control != null)
        {
            Button = control.GetComponent<Button>();
            if (Button != null)
            {
                // The button only raises OnChangeKeyConfig with this row; the form decides what a
                // click does, and a row with no subscriber does nothing when clicked.
                Button.onClick.AddListener(() =>
                {
                    if (OnChangeKeyConfig != null)
                        OnChangeKeyConfig(this);
                });
            }
            GuiControl textControl = control.Find("Text");
            if (textControl != null)
            {
                Value = textControl.GetComponent<Text>();
            }
        }

        control = root.Find("Key");
        if (control != null)
        {
            Key = control.GetComponent<Image>();
        }
        control = root.Find("Select");
        if (control != null)
        {
            Select = control.GetComponent<Image>();
            // Rows start unselected, with the Key image showing and Select hidden.
            if (Select != null)
                Select.enabled = false;
        }
    }

    public delegate void ChangeKeyConfig(KeyConfig cfg);
    public event ChangeKeyConfig OnChangeKeyConfig;

    public bool Selected
    {
        get { return selected; }
        // Selecting hides the Key image and shows Select, and clearing does the reverse. The flag
        // is stored even when either image is missing.
        set
        {
            if (Key != null)
                Key.enabled = !value;
            if (Select != null)
                Select.enabled = value;
            selected = value;
        }
    }

    public void SetValue(string text)
    {
        if (Value != null)
        {
            Value.text = text;
        }
    }

    public string GetValue()
    {
        if (Value != null)
        {
            return Value.text;
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns the Shortcuts entry this row edits, used as the key into config.Settings for both
    /// reading and writing.
    /// </summary>
    public Shortcuts GetType()
    {
        return Type;
    }

    /// <summary>
    /// Removes only the button's listeners; the form detaches its OnChangeKeyConfig subscriptions
    /// before calling this.
    /// </summary>
    public void Dispose()
    {
        if (Button != null)
        {
            Button.onClick.RemoveAllListeners();
        }
        Button = null;
        Value = null;

        root = null;
    }
}

class LobbySettingsKeyConfigForm : GuiForm
{
    /// <summary>
    /// Keys accepted besides digits and letters; filled in Init after InitControls.
    /// </summary>
    private KeyCode[] extraKeys;
    /// <summary>
    /// Keys that abandon a capture and restore the previous label.
    /// </summary>
    private KeyCode[] cancelKeys;


    private AppConfig config;
    /// <summary>
    /// The row waiting for a key press, or null when no capture is running; ReadKeyUpdate does
    /// nothing while it is null.
    /// </summary>
    private KeyConfig currentCfg = null;

    /// <summary>
    /// Set once a key is stored; Hide uses it to decide whether to save.
    /// </summary>
    private bool edited = false;

    private List<KeyConfig> keyConfigs = new List<KeyConfig>();

    /// <summary>
    /// The selected row's text from before the "|" placeholder replaced it; it is written back when
    /// the capture ends.
    /// </summary>
    private string oldKey = string.Empty;


    public LobbySettingsKeyConfigForm(FormManager formManager, AppConfig config, NetworkManager networkManager, EntityManager entityManager, PlayerPersistentData playerData)
        : base(formManager, networkManager, entityManager, playerData)
    {
        this.config = config;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Common; }
    }

    protected override GameObject GetDefaultGuiControl()
    {
        return null;
    }

    public override FormType Type
    {
        get { return FormType.SettingsKeyConfig; }
    }

    public override string PrefabName
    {
        get { return "LobbySettingsKeyConfigForm"; }
    }

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);
        if (Root == null || RootControl == null) return;
        InitControls();

        extraKeys = new KeyCode[] { KeyCode.Tab, KeyCode.Backspace, KeyCode.Comma, KeyCode.Colon, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.Space };
        cancelKeys = new KeyCode[] { KeyCode.Escape };
    }

    /// <summary>
    /// Rows for FirstWeapon, SecondWeapon, Pause and Chat are added without a click handler. They
    /// show their current key through UpdateKeyConfigs, but clicking them starts no capture.
    /// </summary>
    public virtual void InitControls()
    {
        GuiControl control = RootControl.Find("Movement");
        if (control != null)
        {
            GuiControl btn = control.Find("MoveForward");
            if (btn != null)
            {
                KeyConfig cfg = new KeyConfig(btn, Shortcuts.MoveForward);
                cfg.OnChangeKeyConfig += OnChangeHotkeyClick;
                keyConfigs.Add(cfg);
            }
            btn = control.Find("MoveBackward");
            if (btn != null)
            {
                KeyConfig cfg = new KeyConfig(btn, Shortcuts.MoveBackward);
                cfg.OnChangeKeyConfig += OnChangeHotkeyClick;
                keyConfigs.Add(cfg);
            }
            btn = control.Find("MoveRight");
            if (btn != null)
            {
                KeyConfig cfg = new KeyConfig(btn, Shortcuts.MoveRight);
                cfg.OnChangeKeyConfig += OnChangeHotkeyClick;
                keyConfigs.Add(cfg);
            }
            btn = control.Find("MoveLeft");
            if (btn != null)
            {
                KeyConfig cfg = new KeyConfig(btn, Shortcuts.MoveLeft);
                cfg.OnChangeKeyConfig += OnChangeHotkeyClick;
                keyConfigs.Add(cfg);
            }
            btn = control.Find("Jump");
            if (btn != null)
            {
                KeyConfig cfg = new KeyConfig(btn, Shortcuts.Jump);
                cfg.OnChangeKeyConfig += OnChangeHotkeyClick;
                keyConfigs.Add(cfg);
            }
        }

        control = RootControl.Find("Attack");
        if(control != null)
        {
            GuiControl btn = control.Find("FirstWeapon");
            if (btn != null)
            {
                KeyConfig cfg = new KeyConfig(btn, Shortcuts.FirstWeapon);
                keyConfigs.Add(cfg);
            }
            btn = control.Find("SecondWeapon");
            if (btn != null)
            {
                KeyConfig cfg = new KeyConfig(btn, Shortcuts.SecondWeapon);                
                keyConfigs.Add(cfg);
            }
        }
        
        control = RootControl.Find("AdditionalKeys");
        if (control != null)
        {
            GuiControl btn = control.Find("Reload");
            if (btn != null)
            {
                KeyConfig cfg = new KeyConfig(btn, Shortcuts.Reload);
                cfg.OnChangeKeyConfig += OnChangeHotkeyClick;
                keyConfigs.Add(cfg);
            }
            btn = control.Find("MediJet");
            if (btn != null)
            {
                KeyConfig cfg = new KeyConfig(btn, Shortcuts.MediJet);
                cfg.OnChangeKeyConfig += OnChangeHotkeyClick;
                keyConfigs.Add(cfg);
            }
            btn = control.Find("EnergyJet");
            if (btn != null)
            {
                KeyConfig cfg = new KeyConfig(btn, Shortcuts.EnergyJet);
                cfg.OnChangeKeyConfig += OnChangeHotkeyClick;
                keyConfigs.Add(cfg);
            }
        }

        control = RootControl.Find("FunctionKeys");
        if (control != null)
        {
            GuiControl btn = control.Find("Results");
            if (btn != null)
            {
                KeyConfig cfg = new KeyConfig(btn, Shortcuts.Results);
                cfg.OnChangeKeyConfig += OnChangeHotkeyClick;
                keyConfigs.Add(cfg);
            }
            btn = control.Find("Pause"); ;
            if (btn != null)
            {
                KeyConfig cfg = new KeyConfig(btn, Shortcuts.Pause);
                keyConfigs.Add(cfg);
            }
            btn = control.Find("Chat");
            if (btn != null)
            {
                KeyConfig cfg = new KeyConfig(btn, Shortcuts.Chat);
                keyConfigs.Add(cfg);
            }
        }
    }

    public override void Show()
    {
        // Labels are refreshed before the base shows the form, so they match the current settings.
        UpdateKeyConfigs();

        base.Show();
    }

    public override void Hide()
    {
        // Clearing currentCfg makes any ReadKeyUpdate still attached return at its first check, so
        // an unfinished capture cannot store a key after the form closes.
        ClearHotKeysSelection();

        // Nothing is saved unless a key changed. The network save runs first, then the entity
        // manager save, which is given the same network manager.
        if (networkManager != null && edited)
        {
            networkManager.SaveSettings();
        }

        if (entityManager != null && edited)
        {
            entityManager.SaveSettings(networkManager);
        }

        base.Hide();
    }

    private void OnChangeHotkeyClick(KeyConfig keyCfg)
    {
        // Restores and deselects any row that was already selected before this one takes over.
        ClearHotKeysSelection();

        if (keyCfg != null)
        {
            oldKey = keyCfg.GetValue();
            keyCfg.SetValue("|");
            keyCfg.Selected = true;
            currentCfg = keyCfg;
            // ReadKeyUpdate then runs on each update of the root control until StopReadKey
            // detaches it.
            RootControl.OnUpdate += ReadKeyUpdate;
            if (formManager != null)
            {
                // This is the flag ReadKeyUpdate checks before storing a key;
                // ClearHotKeysSelection resets it.
                formManager.IsKeyConfigEditing = true;
                formManager.PlaySound("btn_click");
            }
        }
    }

    private void ReadKeyUpdate(object sender, System.EventArgs e)
    {
        if (currentCfg == null || config == null || formManager == null) return;

        KeyCode keyCode = 0;

        // Checks run digits first, then letters, then extraKeys, and the first pressed key found
        // wins. If 5 and Tab go down in the same frame, 5 is stored.
        int startKey = (int)KeyCode.Alpha0;
        int endKey = (int)KeyCode.Alpha9;

        keyCode = CheckKeyInIntervalPressed(startKey, endKey);

        if (keyCode == 0)
        {
            startKey = (int)KeyCode.A;
            endKey = (int)KeyCode.Z;

            keyCode = CheckKeyInIntervalPressed(startKey, endKey);
        }

        if (keyCode == 0)
        {
            keyCode = CheckKeyInArrayPressed(extraKeys);
        }

        // A found key is ignored while IsKeyConfigEditing is false. Escape is checked only when no
        // bindable key was pressed that frame.
        if (keyCode != 0 && formManager.IsKeyConfigEditing)
        {
            config.Settings.SetHotKey(currentCfg.GetType(), keyCode);
            // StopReadKey writes oldKey back into the label, so UpdateKeyConfigs must come after
            // it for the new binding to show.
            StopReadKey();
            edited = true;
            UpdateKeyConfigs();
        }
        else if (keyCode == 0)
        {
            keyCode = CheckKeyInArrayPressed(cancelKeys);
            if (keyCode != 0)
            {
                currentCfg.SetValue(oldKey);
                StopReadKey();
            }
        }
    }

    private void StopReadKey()
    {
        // Detaching first stops the per-frame polling. The sound plays whether the key was stored
        // or the capture was cancelled.
        RootControl.OnUpdate -= ReadKeyUpdate;
        if(formManager != null)
        {
            formManager.PlaySound("checkbox_off");
        }
        ClearHotKeysSelection();
    }

    private void ClearHotKeysSelection()
    {
        if (formManager != null)
        {
            formManager.IsKeyConfigEditing = false;
        }
        if (currentCfg != null)
        {
            // The old label is restored before currentCfg is dropped, so a row is not left showing
            // the placeholder.
            currentCfg.SetValue(oldKey);
            currentCfg.Selected = false;
            oldKey = string.Empty;
            currentCfg = null;
        }        
    }

    private KeyCode CheckKeyInArrayPressed(KeyCode[] keyArray)
    {
        // Returns 0 (KeyCode.None) when none of the keys went down this frame; if several did, the
        // earliest in the array wins.
        KeyCode keyCode = 0;
        for (int i = 0; i < keyArray.Length; i++)
        {
            if (Input.GetKeyDown(keyArray[i]))
            {
                keyCode = keyArray[i];
                break;
            }
        }
        return keyCode;
    }

    private KeyCode CheckKeyInIntervalPressed(int startKeyIndex, int endKeyIndex)
    {
        KeyCode keyCode = 0;
        // Both bounds are inclusive and every int between them is cast to KeyCode. This relies on
        // the enum values being consecutive, as they are for Alpha0 to Alpha9 and for A to Z.
        for (int i = startKeyIndex; i <= endKeyIndex; i++)
        {
            if (Input.GetKeyDown((KeyCode)i))
            {
                keyCode = (KeyCode)i;
                break;
            }
        }
        return keyCode;
    }

    private void UpdateKeyConfigs()
    {
        if (config == null) return;

        for (int i = 0; i < keyConfigs.Count; i++)
        {            
            // Each label gets the name config.Settings reports for that row's shortcut.
            keyConfigs[i].SetValue(config.Settings.GetHotKeyName(keyConfigs[i].GetType()));
        }
    }

    public override void Dispose()
    {
        // Each row's handler is unsubscribed before that row's Dispose clears its button and text
        // references.
        for (int i = 0; i < keyConfigs.Count; i++)
        {
            keyConfigs[i].OnChangeKeyConfig -= OnChangeHotkeyClick;
            keyConfigs[i].Dispose();
        }
        base.Dispose();
    }
}
