/*
 * Holds one player's preferences (key bindings, look sensitivity, volumes, aim assist, tutorial
 * progress, language and session counters) together with per-network social settings. GetSettings
 * flattens the preferences into a JSON object, and SetSettings reads one back field by field, then
 * raises Ready. The key bindings live in shortcutList, and the bindings methods all reach it
 * through FindShortcut. Each ParseSocials overload clears the filters dictionary and refills it
 * from XML, decoded JSON or a ClientSocialInfo, turning each network into a SocialFilterInfo
 * through the matching ParseSocialInfo overload. For XML and JSON, GetButtonParams flattens a
 * button's parameters into a JSON-like string.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Assets.Scripts.Server;

/// <summary>
/// The constructor does no work, so every value starts from its field initializer until SetSettings
/// or a ParseSocials overload replaces it.
/// </summary>
class Settings
{
    /// <summary>
    /// A mutable pair held by reference, so the entry FindShortcut returns is edited in place
    /// inside shortcutList.
    /// </summary>
    private class ShortcutInfo
    {
        public Shortcuts shortcut;
        public KeyCode code;
    }

	/// <summary>
	/// The two bounds span 200 raw units, and SensibilityValue maps that span onto 0..1 in both
	/// directions.
	/// </summary>
	private const float minSenseValue = 20.0f;
	private const float maxSenseValue = 220.0f;
	
	private bool verticalInversion = false;
	/// <summary>
	/// One bit per index, read and written only through GetLittleScroll and SetLittleScroll; bit n
	/// has the value 1 &lt;&lt; n.
	/// </summary>
	private int littleScrollMask;	
	
	/// <summary>
	/// These are the starting bindings. SetSettings appends an entry only for a shortcut it cannot
	/// find, so each shortcut has at most one entry. A shortcut with no entry gets KeyCode.None
	/// from GetHotKey.
	/// </summary>
	private List<ShortcutInfo> shortcutList = new List<ShortcutInfo>()
	{
		new ShortcutInfo { shortcut = Shortcuts.MoveForward, code = KeyCode.W },
		new ShortcutInfo { shortcut = Shortcuts.MoveBackward, code = KeyCode.S },
		new ShortcutInfo { shortcut = Shortcuts.MoveRight, code = KeyCode.D },
		new ShortcutInfo { shortcut = Shortcuts.MoveLeft, code = KeyCode.A },
		new ShortcutInfo { shortcut = Shortcuts.Jump, code = KeyCode.Space },
		new ShortcutInfo { shortcut = Shortcuts.FirstWeapon, code = KeyCode.Mouse0 },
		new ShortcutInfo { shortcut = Shortcuts.SecondWeapon, code = KeyCode.Mouse1 },
		new ShortcutInfo { shortcut = Shortcuts.Reload, code = KeyCode.R },
		new ShortcutInfo { shortcut = Shortcuts.MediJet, code = KeyCode.Q },
		new ShortcutInfo { shortcut = Shortcuts.EnergyJet, code = KeyCode.E },
		new ShortcutInfo { shortcut = Shortcuts.Results, code = KeyCode.Tab },
		new ShortcutInfo { shortcut = Shortcuts.Pause, code = KeyCode.Escape },
		new ShortcutInfo { shortcut = Shortcuts.Chat, code = KeyCode.Return }
	};
	
	private int tutorialGameSessionCounter;
	private int gameSessionCounter;
	
	public int[] cods = { 1025,1026,1028,1029,1030,1031,1032,1033,1034,1035,1036,1038,1040,1041,1042,1043,1044,1045,1046,1048,
		                  1049,1050,1053,1054,1055,1060,1062,1063,1065,1066,2052,2070,2074};
	
	public int [,] altCods = new int[,] { {3082, 1034 } };
	
	/// <summary>
	/// Keyed by the network id the parser used, so a second network stored under the same id
	/// replaces the first. Each ParseSocials call empties it before refilling it.
	/// </summary>
	private Dictionary<int, SocialFilterInfo> filters = new Dictionary<int, SocialFilterInfo>();
	
	private bool graphicInterface = true;
	private bool vibrate = true;
	private bool aimAssist = true;
	private bool aimAssistMobile = true;
	/// <summary>
	/// This is the raw value. The default of 86 is (86 - 20) / 200 = 0.33 on the normalized scale.
	/// </summary>
	private float senseValue = 86.0f;
	
	private float soundValue = 1.0f;
	private float musicValue = 0.25f;
	
	/// <summary>
	/// Kept as an int so it can be written to JSON as a number; TutorialStep casts it to and from
	/// the enum.
	/// </summary>
	private int tutorialStage = 1;
	
	private int currentLanguage = -1; // Язык -1 - не выбран
		
	private bool isFirstGameSession = true;
	private bool isFirstCreateGameSession = true;
	
	/// <summary>
	/// Set only by the Hashtable and ClientSocialInfo overloads of ParseSocials; the XML overload
	/// leaves it unchanged.
	/// </summary>
	private string requestUrl = string.Empty;
	
	/// <summary>
	/// SetSettings sets this to true at its end, even when the input did not decode to an object.
	/// </summary>
	public bool Ready = false;
	
	public Settings()
	{
	}	
	
	/// <summary>
	/// Masks a single bit: with littleScrollMask = 8, bit 3 gives 8 &amp; 8 = 8, so true, while bit
	/// 2 gives 8 &amp; 4 = 0, so false. C# uses only the low five bits of an int shift count, so
	/// bit 32 acts like bit 0.
	/// </summary>
	public bool GetLittleScroll(int bit)
	{
		return (littleScrollMask & (1 << bit)) != 0;
	}
	
	/// <summary>
	/// Setting ORs the bit in and clearing ANDs with its complement, so the other bits stay as they
	/// were. For example, setting bit 3 on 0 gives 8, and clearing it again gives 0.
	/// </summary>
	public void SetLittleScroll(int bit, bool value)
	{
		if (value)
			littleScrollMask |= 1 << bit;
		else
			littleScrollMask &= ~(1 << bit);
	}

    public bool VerticalInversion
	{
		get
		{
			return verticalInversion;
		}
		
		set
		{
			verticalInversion = value;
		}
	}
	
	public bool GraphicInterface
	{
		get
		{
			return graphicInterface;
		}
		
		set
		{
			graphicInterface = value;
		}
	}
	
	public bool Vibrate
	{
		get
		{
			return vibrate;
		}
		
		set
		{
			vibrate = value;
		}
	}
	
	/// <summary>
	/// Reads and writes aimAssistMobile. The aimAssist field changes only through SetSettings.
	/// </summary>
	public bool AimAssist
	{
		get
		{			
            return aimAssistMobile;			
		}
		
		set
		{
			aimAssistMobile = value;
		}
	}
	
	public float SensibilityX
	{
		get
		{
			return senseValue;
		}
	}
	
	/// <summary>
	/// Derived from the same raw value as SensibilityX: the default 86 gives about 1.91, and the
	/// maximum 220 gives about 4.89.
	/// </summary>
	public float SensibilityY
	{
		get
		{
			return senseValue / 45.0f;
		}
	}
	
	/// <summary>
	/// Gives the raw sensitivity as a fraction of the 20..220 span, for use by a slider.
	/// </summary>
	public float SensibilityValue
	{
		get
		{		
			// The getter does not clamp. SetSettings writes senseValue directly, so a stored raw
			// value of 240 reads back as (240 - 20) / 200 = 1.1.
			return ((senseValue - minSenseValue) / (maxSenseValue - minSenseValue));
		}
		
		set
		{
			// Clamps to 0..1, then maps linearly: 0.5 becomes 200 * 0.5 + 20 = 120, and 1.7 is
			// first clamped to 1, giving 220.
			if (value > 1.0f)
				value = 1.0f;
			if (value < 0.0f)
				value = 0.0f;
			senseValue = (maxSenseValue - minSenseValue) * value + minSenseValue;
		}
	}
	
	public float SoundValue
	{
		get
		{
			return soundValue;
		}
		
		// Clamps to 0..1 like MusicValue. SetSettings bypasses this setter and stores the loaded
		// value as it is.
		set
		{
			if (value > 1.0f)
				value = 1.0f;
			if (value < 0.0f)
				value = 0.0f;
			
			soundValue = value;
		}
	}
	
	public float MusicValue
	{
		get
		{
			return musicValue;
		}
		
		set
		{
			if (value > 1.0f)
				value = 1.0f;
			if (value < 0.0f)
				value = 0.0f;
			
			musicValue = value;
		}
	}

	/// <summary>
	/// The cast in either direction accepts any int, so a stored stage with no matching
	/// TutorialStep member still converts without error.
	/// </summary>
	public TutorialStep TutorialStep
	{
		get
		{
			return (TutorialStep)tutorialStage;
		}
		
		set
		{
			tutorialStage = (int)value;
		}
	}
	
	public int Language
	{
		get
		{
			return currentLanguage;
		}
		
		set
		{
			currentLanguage = value;
		}
	}
	
	public bool IsFirstGameSession
	{
		get
		{
			return isFirstGameSession;
		}
		
		set
		{
			isFirstGameSession = value;
		}
	}

    public bool IsFirstCreateGameSession
    {
        get
        {
            return isFirstCreateGameSession;
        }

        set
        {
            isFirstCreateGameSession = value;
        }
    }

    public int TutorialGameSessionCounter
    {
        get
        {
            return tutorialGameSessionCounter;
        }

        set
        {
            tutorialGameSessionCounter = value;
        }
    }

    public int GameSessionCounter
    {
        get
        {
            return gameSessionCounter;
        }

        set
        {
            gameSessionCounter = value;
        }
    }
	
	/// <summary>
	/// Read-only here. The value comes from the Hashtable or ClientSocialInfo overload of
	/// ParseSocials.
	/// </summary>
	public string RequestUrl
	{
		get
		{
			return requestUrl;
		}
	}
	
	/// <summary>
	/// A linear search that returns the first entry bound to sc, or null when no entry exists.
	/// </summary>
	private ShortcutInfo FindShortcut(Shortcuts sc)
	{
		for (int i = 0; i < shortcutList.Count; i++)
		{
			if (shortcutList[i].shortcut == sc)
				return shortcutList[i];
		}
		return null;
	}
	
	/// <summary>
	/// Returns KeyCode.None when the shortcut has no entry in shortcutList.
	/// </summary>
	public KeyCode GetHotKey(Shortcuts shortcut)
	{
		ShortcutInfo info = FindShortcut(shortcut);
		
		if (info != null)
			return info.code;
			
		return KeyCode.None;
	}
	
	/// <summary>
	/// Gives a display label: Escape and Return get short names, any other key gets its KeyCode
	/// enum name, and a shortcut with no entry gets an empty string.
	/// </summary>
	public string GetHotKeyName(Shortcuts shortcut)
	{
		ShortcutInfo info = FindShortcut(shortcut);
		if (info != null)
		{
			if (info.code == KeyCode.Escape)
				return "Esc";
			if (info.code == KeyCode.Return)
				return "Enter";
			
			return Enum.GetName(typeof(KeyCode), info.code);
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Rebinds a shortcut and keeps bindings unique by swapping. For example, with Jump on Space
	/// and Reload on R, SetHotKey(Reload, Space) moves Jump to R and Reload to Space. Nothing
	/// happens if type has no entry.
	/// </summary>
	public void SetHotKey(Shortcuts type, KeyCode value)
	{
		ShortcutInfo myInfo = FindShortcut(type);
		if (myInfo != null)
		{			
			// Walks the enum values in order and stops at the first shortcut already using the new
			// key. If that shortcut is type itself, it is given its own code, and nothing changes.
			foreach (Shortcuts shortcut in Enum.GetValues(typeof(Shortcuts)))
			{
				ShortcutInfo otherInfo = FindShortcut(shortcut);
				if (otherInfo != null && otherInfo.code == value)
				{
					otherInfo.code = myInfo.code;
					break;
				}
			}
			// The new key is assigned after the swap, because the swap needs myInfo.code to still
			// hold the old key.
			myInfo.code = value;
		}
	}
	
	/// <summary>
	/// Copies the dictionary values into a new array, so callers can hold the result while filters
	/// is rebuilt. The local list has the same name as the field, which is why the loop names
	/// this.filters.
	/// </summary>
	public SocialFilterInfo[] GetSocialFilterInfos()
	{		
		List<SocialFilterInfo> filters = new List<SocialFilterInfo>();
		
		foreach(SocialFilterInfo f in this.filters.Values)
		{
			filters.Add(f);
		}
		return filters.ToArray();
	}
	
	/// <summary>
	/// Matches on ExternMod rather than on the dictionary key, returns the first match in
	/// dictionary order, and returns null when none matches.
	/// </summary>
	public SocialFilterInfo GetSocialFilterInfo(string externMod)
	{
		foreach(SocialFilterInfo f in filters.Values)
		{
			if (f.ExternMod == externMod)
			{
				return f;
			}
		}
		
		return null;
	}
	
	// Методы сериализации - десериализации в JSON
	
	public string GetSettings()
	{
        // Each preference is written under its field name. Floats and ints go out as numbers and
        // flags as booleans, which are the types SetSettings checks for when reading them back.
        Hashtable hashtable = new Hashtable();
        hashtable["verticalInversion"] = verticalInversion;
        hashtable["graphicInterface"] = graphicInterface;
        hashtable["aimAssist"] = aimAssist;
        hashtable["aimAssistMobile"] = aimAssistMobile;
        hashtable["senseValue"] = senseValue;
        hashtable["soundValue"] = soundValue;
        hashtable["musicValue"] = musicValue;
        hashtable["tutorialStage"] = tutorialStage;
        hashtable["currentLanguage"] = currentLanguage;
        hashtable["littleScrollMask"] = littleScrollMask;
        hashtable["isFirstGameSession"] = isFirstGameSession;
        hashtable["isFirstCreateGameSession"] = isFirstCreateGameSession;
        hashtable["tutorialGameSessionCounter"] = tutorialGameSessionCounter;
        hashtable["gameSessionCounter"] = gameSessionCounter;
        hashtable["vibrate"] = vibrate;

        // One entry per bound shortcut, named by the enum member and valued by the integer
        // KeyCode. A shortcut with no entry is left out of the output.
        foreach (Shortcuts shortcut in Enum.GetValues(typeof(Shortcuts)))
        {
            ShortcutInfo info = FindShortcut(shortcut);
            if (info != null)
            {
                hashtable[shortcut.ToString()] = (int)info.code;
            }
        }
        // An empty string is returned when the encoder yields null or empty, so callers never
        // receive null from this method.
        string str = JSON.JsonEncode(hashtable);
        if (string.IsNullOrEmpty(str))
            return string.Empty;
        
        return str;
	}
	
	public void SetSettings(string settings)
	{
		// Any input that does not decode to a JSON object leaves every field unchanged, but Ready
		// is still set below.
		object parse = JSON.JsonDecode(settings);
        
	    Hashtable hashtable = parse as Hashtable;
		
		// Each key is applied only when it is present and has the expected type: bool for flags
		// and double for numbers. A missing or wrong-typed key keeps the current value.
		if (hashtable != null)
		{
            if (hashtable.ContainsKey("verticalInversion"))
            {
                object v = hashtable["verticalInversion"];
                if (v is bool)
                {
                    verticalInversion = (bool)v;
                }
            }
            if (hashtable.ContainsKey("graphicInterface"))
            {
                object v = hashtable["graphicInterface"];
                if (v is bool)
                {
                    graphicInterface = (bool)v;
                }
            }
            if (hashtable.ContainsKey("aimAssist"))
            {
                object v = hashtable["aimAssist"];
                if (v is bool)
                {
                    aimAssist = (bool)v;
                }
            }
            if (hashtable.ContainsKey("aimAssistMobile"))
            {
                object v = hashtable["aimAssistMobile"];
                if (v is bool)
                {
                    aimAssistMobile = (bool)v;
                }
            }
            if (hashtable.ContainsKey("senseValue"))
            {
                object v = hashtable["senseValue"];
                if (v is double)
                {
                    // The loaded volume and sensitivity values are not clamped here, unlike values
                    // passed through the property setters.
                    senseValue = (float)(double)v;
                }
            }
            if (hashtable.ContainsKey("soundValue"))
            {
                object v = hashtable["soundValue"];
                if (v is double)
                {
                    soundValue = (float)(double)v;
                }
            }
            if (hashtable.ContainsKey("musicValue"))
            {
                object v = hashtable["musicValue"];
                if (v is double)
                {
                    musicValue = (float)(double)v;
                }
            }
            if (hashtable.ContainsKey("tutorialStage"))
            {
                object v = hashtable["tutorialStage"];
                if (v is double)
                {
                    // The cast from double to int truncates toward zero, so a stored 2.9 becomes
                    // stage 2.
                    tutorialStage = (int)(double)v;
                }
            }
            if (hashtable.ContainsKey("littleScrollMask"))
            {
                object v = hashtable["littleScrollMask"];
                if (v is double)
                {
                    littleScrollMask = (int)(double)v;
                    // Короче ресетаем кнопки тут всегда
                    littleScrollMask = 0;
                }
            }
            if (hashtable.ContainsKey("currentLanguage"))
            {
                object v = hashtable["currentLanguage"];
                if (v is double)
                {
                    currentLanguage = (int)(double)v;
                }
            }
            if (hashtable.ContainsKey("isFirstGameSession"))
            {
                object v = hashtable["isFirstGameSession"];
                if (v is bool)
                {
                    isFirstGameSession = (bool)v;
                }
            }            
            if (hashtable.ContainsKey("isFirstCreateGameSession"))
            {
                object v = hashtable["isFirstCreateGameSession"];
                if (v is bool)
                {
                    isFirstCreateGameSession = (bool)v;
                }
            }
            if (hashtable.ContainsKey("tutorialGameSessionCounter"))
            {
                object v = hashtable["tutorialGameSessionCounter"];
                if (v is double)
                {
                    tutorialGameSessionCounter = (int)(double)v;
                }
            }
            if (hashtable.ContainsKey("gameSessionCounter"))
            {
                object v = hashtable["gameSessionCounter"];
                if (v is double)
                {
                    gameSessionCounter = (int)(double)v;
                }
            }
            if (hashtable.ContainsKey("vibrate"))
            {
                object v = hashtable["vibrate"];
                if (v is bool)
                {
                    vibrate = (bool)v;
                }
            }
            // Looks up each enum member by name. A numeric value is cast back to a KeyCode, so any
            // integer is accepted even if it matches no KeyCode member.
            foreach (Shortcuts shortcut in Enum.GetValues(typeof(Shortcuts)))
			{
                if (hashtable.ContainsKey(shortcut.ToString()))
                {
                    object v = hashtable[shortcut.ToString()];
                    if (v is double)
                    {
                        ShortcutInfo info = FindShortcut(shortcut);
                        if (info != null)
                        {
                            info.code = (KeyCode)((int)((double)v));
                        }
                        else
                        {
                            // A shortcut missing from the default list is appended, so a saved
                            // binding is not lost.
                            shortcutList.Add(new ShortcutInfo { shortcut = shortcut, code = (KeyCode)((int)((double)v)) });
                        }
                    }
                }
			}
		}
		
		// Runs whether or not anything was applied.
		Ready = true;
	}
	
	/// <summary>
	/// Rebuilds filters from XML child elements named after each network. Every found network is
	/// given a fixed id, a display title and an ExternMod. A missing element leaves that id absent.
	/// socials must not be null, since it is indexed directly.
	/// </summary>
	public void ParseSocials(XmlNode socials)
	{
		filters.Clear();
		
		XmlNode social = null;
		
		// The XmlNode string indexer returns the first child element with that name, or null when
		// there is none.
		social = socials["facebook"];
		if (social != null)
		{
            SocialFilterInfo info = null;
            info = ParseSocialInfo(social, 1);
			if (info != null)
			{
				info.Title = "Facebook";
				info.ExternMod = "facebook";
				filters[1] = info;
			}			
		}
		
		social = socials["twitter"];
		if (social != null)
		{
            SocialFilterInfo info = null;
            info = ParseSocialInfo(social, 2);
			if (info != null)
			{
				info.Title = "Twitter";
				info.ExternMod = "twitter";
				filters[2] = info;
			}
		}
		
		social = socials["vkontakte"];
		if (social != null)
		{
            SocialFilterInfo info = null;
            info = ParseSocialInfo(social, 3);
			if (info != null)
			{
				info.Title = "Vkontakte";
				info.ExternMod = "vkontakte";
				filters[3] = info;
			}						
		}
		
		social = socials["odnoklassniki"];
		if (social != null)
		{
            SocialFilterInfo info = null;
            info = ParseSocialInfo(social, 4);
			if (info != null)
			{
				info.Title = "Odnoklassniki";
				info.ExternMod = "odnoklassniki";
				filters[4] = info;
			}						
		}
		
		social = socials["whatsup"];
		if (social != null)
		{
            SocialFilterInfo info = null;
            info = ParseSocialInfo(social, 5);		
			if (info != null)
			{
				info.Title = "WhatsUp";
				info.ExternMod = "whatsup";
				filters[5] = info;
			}						
		}
		
		social = socials["getthegun"];
		if (social != null)
		{
            SocialFilterInfo info = null;
            info = ParseSocialInfo(social, 6);
			if (info != null)
			{
				info.Title = "GetTheGun";
				info.ExternMod = "getthegun";
				filters[6] = info;
			}			
		}
		
		social = socials["mailru"];
		if (social != null)
		{
            SocialFilterInfo info = null;
            info = ParseSocialInfo(social, 7);
			if (info != null)
			{
				info.Title = "Mail.ru";
				info.ExternMod = "mailru";
				filters[7] = info;
			}						
		}
		
		social = socials["miniplay"];
		if (social != null)
		{
            SocialFilterInfo info = null;
            info = ParseSocialInfo(social, 8);
			if (info != null)
			{
				info.Title = "MiniPlay";
				info.ExternMod = "miniplay";
				filters[8] = info;
			}			
		}
		
		social = socials["rbkgames"];
		if (social != null)
		{
            SocialFilterInfo info = null;
            info = ParseSocialInfo(social, 9);
			if (info != null)
			{
				info.Title = "RBK Games";
				info.ExternMod = "rbkgames";
				filters[9] = info;
			}			
		}
		
		social = socials["kongregate"];
		if (social != null)
		{
            SocialFilterInfo info = null;
            info = ParseSocialInfo(social, 10);
			if (info != null)
			{
				info.Title = "Kongregate";
				info.ExternMod = "kongregate";
				filters[10] = info;
			}
		}
		
		social = socials["yahoo"];
		if (social != null)
		{
            SocialFilterInfo info = null;
            info = ParseSocialInfo(social, 11);
			if (info != null)
			{
				info.Title = "Yahoo";
				info.ExternMod = "yahoo";
				filters[11] = info;
			}
		}
		
		social = socials["nkpl"];
		if (social != null)
		{
            SocialFilterInfo info = null;
            info = ParseSocialInfo(social, 12);
			if (info != null)
			{		
				info.Title = "NK.pl";
				info.ExternMod = "nkpl";
				filters[12] = info;
			}
		}
		
		social = socials["draugiem"];
		if (social != null)
		{
            SocialFilterInfo info = null;
            info = ParseSocialInfo(social, 13);
			if (info != null)
			{
				info.Title = "Draugiem";
				info.ExternMod = "draugiem";
				filters[13] = info;
			}
		}
		
		social = socials["playvis"];
		if (social != null)
		{
            SocialFilterInfo info = null;
            info = ParseSocialInfo(social, 14);
			if (info != null)
			{
				info.Title = "PlayVision";
				info.ExternMod = "playvis";
				filters[14] = info;
			}
		}
		
		social = socials["playvision"];
		if (social != null)
		{
            SocialFilterInfo info = null;
            info = ParseSocialInfo(social, 14);
			if (info != null)
			{
				info.Title = "PlayVision";
				info.ExternMod = "playvision";
				filters[15] = info;
			}
		}
	}
	
	/// <summary>
	/// The same rebuild for decoded JSON. The top level may also carry request_url as a string. A
	/// network entry whose value is not itself a JSON object is skipped, because the as-cast gives
	/// null.
	/// </summary>
	public void ParseSocials(Hashtable socials)
	{
		filters.Clear();
		
        // A non-string request_url is ignored and leaves the previous requestUrl in place.
        if (socials.ContainsKey("request_url"))
        {
            object v = socials["request_url"];
            if (v is string)
            {
                requestUrl = v.ToString();
            }
        }
		
		Hashtable social = null;
		
        if (socials.ContainsKey("facebook"))
        {
            social = socials["facebook"] as Hashtable;
            if (social != null)
            {
                SocialFilterInfo info = null;
                info = ParseSocialInfo(social, 1);
                if (info != null)
                {
                    info.Title = "Facebook";
                    info.ExternMod = "facebook";
                    filters[1] = info;
                }
            }
		}
		
        if (socials.ContainsKey("twitter"))
        {
            social = socials["twitter"] as Hashtable;
            if (social != null)
            {
                SocialFilterInfo info = null;
                info = ParseSocialInfo(social, 2);
                if (info != null)
                {
                    info.Title = "Twitter";
                    info.ExternMod = "twitter";
                    filters[2] = info;
                }
            }
		}
		
        if (socials.ContainsKey("vkontakte"))
        {
            social = socials["vkontakte"] as Hashtable;
            if (social != null)
            {
                SocialFilterInfo info = null;
                info = ParseSocialInfo(social, 3);
                if (info != null)
                {
                    info.Title = "Vkontakte";
                    info.ExternMod = "vkontakte";
                    filters[3] = info;
                }
            }
		}
		
        if (socials.ContainsKey("odnoklassniki"))
        {
            social = socials["odnoklassniki"] as Hashtable;
            if (social != null)
            {
                SocialFilterInfo info = null;
                info = ParseSocialInfo(social, 4);
                if (info != null)
                {
                    info.Title = "Odnoklasniki";
                    info.ExternMod = "odnoklassniki";
                    filters[4] = info;
                }
            }
		}
		
        if (socials.ContainsKey("whatsup"))
        {
            social = socials["whatsup"] as Hashtable;
            if (social != null)
            {
                SocialFilterInfo info = null;
                info = ParseSocialInfo(social, 5);
                if (info != null)
                {
                    info.Title = "WhatsUp";
                    info.ExternMod = "whatsup";
                    filters[5] = info;
                }
            }
		}
		
        if (socials.ContainsKey("getthegun"))
        {
            social = socials["getthegun"] as Hashtable;
            if (social != null)
            {
                SocialFilterInfo info = null;
                info = ParseSocialInfo(social, 6);
                if (info != null)
                {
                    info.Title = "GetTheGun";
                    info.ExternMod = "getthegun";
                    filters[6] = info;
                }
            }
		}
		
        if (socials.ContainsKey("mailru"))
        {
            social = socials["mailru"] as Hashtable;
            if (social != null)
            {
                SocialFilterInfo info = null;
                info = ParseSocialInfo(social, 7);
                if (info != null)
                {
                    info.Title = "Mail.ru";
                    info.ExternMod = "mailru";
                    filters[7] = info;
                }
            }
		}
		
        if (socials.ContainsKey("miniplay"))
        {
            social = socials["miniplay"] as Hashtable;
            if (social != null)
            {
                SocialFilterInfo info = null;
                info = ParseSocialInfo(social, 8);
                if (info != null)
                {
                    info.Title = "MiniPlay";
                    info.ExternMod = "miniplay";
                    filters[8] = info;
                }
            }
		}
		
        if (socials.ContainsKey("rbkgames"))
        {
            social = socials["rbkgames"] as Hashtable;
            if (social != null)
            {
                SocialFilterInfo info = null;
                info = ParseSocialInfo(social, 9);
                if (info != null)
                {
                    info.Title = "RBK Games";
                    info.ExternMod = "rbkgames";
                    filters[9] = info;
                }
            }
		}
		
        if (socials.ContainsKey("kongregate"))
        {
            social = socials["kongregate"] as Hashtable;
            if (social != null)
            {
                SocialFilterInfo info = null;
                info = ParseSocialInfo(social, 10);
                if (info != null)
                {
                    info.Title = "Kongregate";
                    info.ExternMod = "kongregate";
                    filters[10] = info;
                }
            }
		}
		
        if (socials.ContainsKey("yahoo"))
        {
            social = socials["yahoo"] as Hashtable;
            if (social != null)
            {
                SocialFilterInfo info = null;
                info = ParseSocialInfo(social, 11);
                if (info != null)
                {
                    info.Title = "Yahoo";
                    info.ExternMod = "yahoo";
                    filters[11] = info;
                }
            }
		}
		
        if (socials.ContainsKey("nkpl"))
        {
            social = socials["nkpl"] as Hashtable;
            if (social != null)
            {
                SocialFilterInfo info = null;
                info = ParseSocialInfo(social, 12);
                if (info != null)
                {
                    info.Title = "NK.pl";
                    info.ExternMod = "nkpl";
                    filters[12] = info;
                }
            }
		}
		
        if (socials.ContainsKey("draugiem"))
        {
            social = socials["draugiem"] as Hashtable;
            if (social != null)
            {
                SocialFilterInfo info = null;
                info = ParseSocialInfo(social, 13);
                if (info != null)
                {
                    info.Title = "Draugiem";
                    info.ExternMod = "draugiem";
                    filters[13] = info;
                }
            }
		}
		
        if (socials.ContainsKey("playvis"))
        {
            social = socials["playvis"] as Hashtable;
            if (social != null)
            {
                SocialFilterInfo info = null;
                info = ParseSocialInfo(social, 14);
                if (info != null)
                {
                    info.Title = "PlayVision";
                    info.ExternMod = "playvis";
                    filters[14] = info;
                }
            }
		}
		
        if (socials.ContainsKey("playvision"))
        {
            social = socials["playvision"] as Hashtable;
            if (social != null)
            {
                SocialFilterInfo info = null;
                info = ParseSocialInfo(social, 14);
                if (info != null)
                {
                    info.Title = "PlayVision";
                    info.ExternMod = "playvision";
                    filters[15] = info;
                }
            }
		}
	}	
	
	/// <summary>
	/// Unlike the fixed-name overloads, this one takes the id, title and ExternMod from each
	/// SocialNetwork. A later network with the same Id overwrites an earlier one. socials and its
	/// socialNetworks list are used without null checks.
	/// </summary>
	public void ParseSocials(ClientSocialInfo socials)
	{		
		filters.Clear();
		
		requestUrl = socials.requestUrl;

        for (int i = 0; i < socials.socialNetworks.Count; i++)
		{
            SocialNetwork social = socials.socialNetworks[i];
			SocialFilterInfo info = ParseSocialInfo(social);
			
            if (info != null)
            {
                info.Title = social.Title;
                info.ExternMod = social.ExternMode;
                filters[social.Id] = info;
            }					
		}
	}
	
	/// <summary>
	/// Reads one network element. invite_type turns on multi-invite only when it parses to an int
	/// above 0, so "2" gives true, while "0", "-1" or "abc" give false. Elements that are absent
	/// keep empty defaults. The XML form always uses WebRequestType.Url.
	/// </summary>
	private SocialFilterInfo ParseSocialInfo(XmlNode social, int id)
	{
		if (social != null)
		{
			string inviteUrl = string.Empty;
			string filter = string.Empty;
			bool isMultiInvite = false;
			
			if (social["invite_type"] != null)
			{
				int inviteType = -1;
				if (int.TryParse(social["invite_type"].InnerText, out inviteType))
				{
					if (inviteType > 0)
					{
						isMultiInvite = true;
					}
				}
			}		
			
			if (social["invite_url"] != null)
			{
				inviteUrl = social["invite_url"].InnerText;
			}
			
			if (social["friends_filter"] != null)
			{
				filter = social["friends_filter"].InnerText;
			}
			
			// The buttons get fixed slots: 0 is friends, 1 is gifts, 2 is like, 3 is group and 4
			// is free. A button element that is absent leaves its slot out of the dictionary.
			Dictionary<int, FreeButtonInfo> buttons = new Dictionary<int, FreeButtonInfo>();
			
			if (social["button_friends"] != null)
			{		
				bool enabled = false;
				if (social["button_friends"].InnerText != null)
				{
					// The text is lowercased before comparing, so "True" and "TRUE" enable the
					// button, and any other text disables it.
					enabled = (social["button_friends"].InnerText.ToLower() == "true");
				}
				
				FreeButtonInfo info = new FreeButtonInfo(FreeButtonType.Friends, enabled, string.Empty);
				buttons[0] = info;				
			}
			
			if (social["button_presents"] != null)
			{		
				bool enabled = false;
				if (social["button_presents"].InnerText != null)
				{
					enabled = social["button_presents"].InnerText.ToLower() == "true";
				}
				
				FreeButtonInfo info = new FreeButtonInfo(FreeButtonType.Gifts, enabled, string.Empty);
				buttons[1] = info;				
			}
			
			if (social["button_like"] != null)
			{
				FreeButtonInfo info = new FreeButtonInfo();
				info.ButtonType = FreeButtonType.Like;
				
				if (social["button_like"].InnerText != null)
				{
					info.Enable = social["button_like"].InnerText.ToLower() == "true";
				}
				
				// The parameters come from a sibling element named after the button. If that
				// element is absent, GetButtonParams returns an empty string.
				XmlNode urlParams = social["button_like_params"];
				info.UrlParams = GetButtonParams(urlParams);
				
				buttons[2] = info;
			}
			
			if (social["button_group"] != null)
			{
				FreeButtonInfo info = new FreeButtonInfo();
				info.ButtonType = FreeButtonType.GameGroup;
				
				if (social["button_group"].InnerText != null)
				{
					info.Enable = social["button_group"].InnerText.ToLower() == "true";
				}
				
				XmlNode urlParams = social["button_group_params"];
				info.UrlParams = GetButtonParams(urlParams);
				
				buttons[3] = info;
			}

			if (social["button_free"] != null)
			{
				FreeButtonInfo info = new FreeButtonInfo();
				info.ButtonType = FreeButtonType.FreeEmeralds;
				
				if (social["button_free"].InnerText != null)
				{
					info.Enable = social["button_free"].InnerText.ToLower() == "true";
				}
				
				XmlNode urlParams = social["button_free_params"];
				info.UrlParams = GetButtonParams(urlParams);
				
				buttons[4] = info;
			}			
			
			return new SocialFilterInfo(id, inviteUrl, filter, isMultiInvite, WebRequestType.Url, buttons);
		}
		
		return null;
	}
		
	/// <summary>
	/// Same as the XML reader, but for decoded JSON. Values of any type other than string are
	/// ignored, except request_type, which may also be a number; it defaults to Js.
	/// </summary>
	private SocialFilterInfo ParseSocialInfo(Hashtable social, int id)
	{
        if (social != null)
		{
			string inviteUrl = string.Empty;
			string filter = string.Empty;
			bool isMultiInvite = false;
            // The default applies when request_type is absent or does not parse.
            WebRequestType wrt = WebRequestType.Js;

            if (social.ContainsKey("invite_type"))
            {
                object v = social["invite_type"];
                if (v is string)
                {
                    int inviteType = -1;
                    if (int.TryParse(v.ToString(), out inviteType))
                    {
                        if (inviteType > 0)
                        {
                            isMultiInvite = true;
                        }
                    }
                }
            }
            if (social.ContainsKey("invite_url"))
            {
                object v = social["invite_url"];
                if (v is string)
                {
                    inviteUrl = v.ToString();
                }
            }
            if (social.ContainsKey("friends_filter"))
            {
                object v = social["friends_filter"];
                if (v is string)
                {
                    filter = v.ToString();
                }
            }
            if (social.ContainsKey("request_type"))
            {
                object v = social["request_type"];
                // The decoder gives a number as double; it and a numeric string are read as int.
                int requestType;
                // A number like 2.5 has the text "2.5", which does not parse as an int, so wrt
                // stays Js.
                if (v != null && int.TryParse(v.ToString(), out requestType))
                {
                    wrt = (WebRequestType)requestType;
                }
            }
			
			Dictionary<int, FreeButtonInfo> buttons = new Dictionary<int, FreeButtonInfo>();
            if (social.ContainsKey("button_friends"))
			{
                object v = social["button_friends"];
                if (v is string)
                {
                    bool enabled = v.ToString().ToLower() == "true";
					
					FreeButtonInfo info = new FreeButtonInfo(FreeButtonType.Friends, enabled, string.Empty);
					buttons[0] = info;
                }
			}
			
			
            if (social.ContainsKey("button_presents"))
			{
                object v = social["button_presents"];
                if (v is string)
                {
                    bool enabled = v.ToString().ToLower() == "true";

                    FreeButtonInfo info = new FreeButtonInfo(FreeButtonType.Gifts, enabled, string.Empty);
					buttons[1] = info;
				}
			}
			
			
            if (social.ContainsKey("button_like"))
			{
                object v = social["button_like"];
                if (v is string)
                {
					FreeButtonInfo info = new FreeButtonInfo();
					info.ButtonType = FreeButtonType.Like;
					
					info.Enable = v.ToString().ToLower() == "true";
					
                    // When the params key is absent, UrlParams is left as the new FreeButtonInfo
                    // had it. When the key holds something other than a JSON object, the as-cast
                    // gives null and GetButtonParams returns an empty string.
                    if (social.ContainsKey("button_like_params"))
                    {
                        Hashtable urlParams = social["button_like_params"] as Hashtable;

                        info.UrlParams = GetButtonParams(urlParams);
                    }

					buttons[2] = info;
				}
			}
			
			
            if (social.ContainsKey("button_group"))
			{
                object v = social["button_group"];
                if (v is string)
                {
					FreeButtonInfo info = new FreeButtonInfo();
					
					info.ButtonType = FreeButtonType.GameGroup;
					info.Enable = v.ToString().ToLower() == "true";

                    if (social.ContainsKey("button_group_params"))
                    {
                        Hashtable urlParams = social["button_group_params"] as Hashtable;

                        info.UrlParams = GetButtonParams(urlParams);
                    }

					buttons[3] = info;
                }
			}

			
            if (social.ContainsKey("button_free"))
			{
                object v = social["button_free"];
                if (v is string)
                {
					FreeButtonInfo info = new FreeButtonInfo();
					
					info.ButtonType = FreeButtonType.FreeEmeralds;
					info.Enable = v.ToString().ToLower() == "true";

                    if (social.ContainsKey("button_free_params"))
                    {
                        Hashtable urlParams = social["button_free_params"] as Hashtable;

                        info.UrlParams = GetButtonParams(urlParams);
                    }

					buttons[4] = info;
                }
			}
			
			return new SocialFilterInfo(id, inviteUrl, filter, isMultiInvite, wrt, buttons);
		}
		
		return null;
	}
	
	/// <summary>
	/// Reads a network from typed data. All parameters arrive as strings, buttons are looked up by
	/// FreeButtonType, and button params are taken as stored, without going through
	/// GetButtonParams. This overload also fills slot 5 for Advertisement, which the XML and JSON
	/// readers never set.
	/// </summary>
	private SocialFilterInfo ParseSocialInfo(SocialNetwork social)
    {
		string inviteUrl = string.Empty;
        string filter = string.Empty;
        bool isMultiInvite = false;
		
		WebRequestType wrt = WebRequestType.Js;
		
        if (social.networkParameters.ContainsKey("invite_type"))
        {
            string v = social.networkParameters["invite_type"];
            {
                int inviteType = -1;
                // Uses the same rule as the other readers: multi-invite is on only for an int
                // above 0.
                if (int.TryParse(v.ToString(), out inviteType))
                {
                    if (inviteType > 0)
                    {
                        isMultiInvite = true;
                    }
                }
            }
        }
        if (social.networkParameters.ContainsKey("invite_url"))
        {
            inviteUrl = social.networkParameters["invite_url"];
			
			Sos.Debug("Invite Url = " + inviteUrl);
        }
        if (social.networkParameters.ContainsKey("friends_filter"))
        {
            filter = social.networkParameters["friends_filter"];
			
			Sos.Debug("Filter = " + filter);
        }
        if (social.networkParameters.ContainsKey("request_type"))
        {
            string v = social.networkParameters["request_type"];
            // Convert.ToInt32 throws a FormatException for text that is not an integer, so here a
            // bad request_type raises an error instead of keeping the Js default.
            wrt = (WebRequestType)Convert.ToInt32(v.ToString());
        }
		
		Dictionary<int, FreeButtonInfo> buttons = new Dictionary<int, FreeButtonInfo>();
		if (social.buttons.ContainsKey(FreeButtonType.Friends))
		{
			SocialNetwork.SocialButton buttonFriends = social.buttons[FreeButtonType.Friends];
			
			// Enabled is compared through its text form in lowercase, so a bool true, whose text
			// is "True", enables the button.
			bool enabled = buttonFriends.Enabled.ToString().ToLower() == "true";
			
			FreeButtonInfo info = new FreeButtonInfo(FreeButtonType.Friends, enabled, string.Empty);
			buttons[0] = info;
		}
		
		if (social.buttons.ContainsKey(FreeButtonType.Gifts))
		{
			SocialNetwork.SocialButton buttonPresents = social.buttons[FreeButtonType.Gifts];
			
			bool enabled = buttonPresents.Enabled.ToString().ToLower() == "true";
			
			FreeButtonInfo info = new FreeButtonInfo(FreeButtonType.Gifts, enabled, string.Empty);
			buttons[1] = info;
		}
		
		if (social.buttons.ContainsKey(FreeButtonType.Like))
		{
			SocialNetwork.SocialButton buttonLike = social.buttons[FreeButtonType.Like];
			
			FreeButtonInfo info = new FreeButtonInfo();
			info.ButtonType = FreeButtonType.Like;
					
			info.Enable = buttonLike.Enabled.ToString().ToLower() == "true";
					
			// The parameter string is copied as it is, with no braces or quoting added.
			if (buttonLike.buttonParameters.ContainsKey("button_like_params"))
			{
				info.UrlParams = buttonLike.buttonParameters["button_like_params"];
			}
			
			buttons[2] = info;
		}
		
		if (social.buttons.ContainsKey(FreeButtonType.GameGroup))
		{
			SocialNetwork.SocialButton buttonGroup = social.buttons[FreeButtonType.GameGroup];
			
			FreeButtonInfo info = new FreeButtonInfo();
					
			info.ButtonType = FreeButtonType.GameGroup;
			info.Enable = buttonGroup.Enabled.ToString().ToLower() == "true";

			if (buttonGroup.buttonParameters.ContainsKey("button_group_params"))
			{
				info.UrlParams = buttonGroup.buttonParameters["button_group_params"];
			}

			buttons[3] = info;
		}
		
		if (social.buttons.ContainsKey(FreeButtonType.FreeEmeralds))
		{
			SocialNetwork.SocialButton buttonFreeEmeralds = social.buttons[FreeButtonType.FreeEmeralds];
		
			FreeButtonInfo info = new FreeButtonInfo();
					
			info.ButtonType = FreeButtonType.FreeEmeralds;
			info.Enable = buttonFreeEmeralds.Enabled.ToString().ToLower() == "true";
	
			if (buttonFreeEmeralds.buttonParameters.ContainsKey("button_free_params"))
			{
				info.UrlParams = buttonFreeEmeralds.buttonParameters["button_free_params"];
			}
	
			buttons[4] = info;
		}
		
		// Advertisement takes slot 5, after the five slots the other readers use.
		if (social.buttons.ContainsKey(FreeButtonType.Advertisement))
		{
			SocialNetwork.SocialButton buttonAdvertisement = social.buttons[FreeButtonType.Advertisement];
			
			bool enabled = buttonAdvertisement.Enabled.ToString().ToLower() == "true";
			FreeButtonInfo info = new FreeButtonInfo(FreeButtonType.Advertisement, enabled, string.Empty);
			buttons[5] = info;
		}

		SocialFilterInfo network = new SocialFilterInfo(
			social.Id,
			inviteUrl,
			filter,
			isMultiInvite,
			wrt,
			buttons);
		
		return network;
	}

	/// <summary>
	/// Builds an object literal from the child elements. For children a=1 and b=2, the loop yields
	/// a":1,"b":2," and the Remove drops the trailing comma and quote. With the opening brace and
	/// quote, and the closing brace, the result is {"a":1,"b":2}.
	/// </summary>
	private string GetButtonParams(XmlNode buttonParams)
	{
		if (buttonParams != null)
		{
			string urlParams = string.Empty;
			foreach (XmlNode p in buttonParams.ChildNodes)
			{
				// Each inner text is inserted without quotes, so a text value ends up as a bare
				// token unless the text itself includes quotes.
				urlParams += p.Name + "\":" + p.InnerText + ",\"";
			}
			
			if (!string.IsNullOrEmpty(urlParams))
			{
				// The wrapping is skipped when there are no children, so an empty node yields an
				// empty string rather than braces.
				urlParams = "{\"" + urlParams.Remove(urlParams.Length - 2) + "}";
			}
			
			return urlParams;
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// Uses the same string building as the XML version, with keys and values taken from the
	/// Hashtable entries. Hashtable enumeration order is not defined, so the order of keys in the
	/// output can vary. A null value is concatenated as empty text.
	/// </summary>
	private string GetButtonParams(Hashtable buttonParams)
	{
        if (buttonParams != null)
        {
            string urlParams = string.Empty;
            foreach (DictionaryEntry p in buttonParams)
            {
                urlParams += p.Key + "\":" + p.Value + ",\"";
            }

            if (!string.IsNullOrEmpty(urlParams))
            {
                urlParams = "{\"" + urlParams.Remove(urlParams.Length - 2) + "}";
            }

            return urlParams;
        }

        return string.Empty;
	}
}
