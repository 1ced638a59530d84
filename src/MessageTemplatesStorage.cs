/*
 * Stores localized message templates keyed by numeric id strings and builds display text from
 * them. Templates load in two steps: addTemplate fills a staging dictionary, and
 * completeAddTemplates swaps it in under a lock, so lookups see either the old set or the new one.
 * A template is either a plain string or a string array whose segments are joined with
 * caller-supplied parameters. buildComplexMessage and buildComplexMessageSB store those parameters
 * and a cursor in fields that appendTemplateTo and appendTemplateToSB consume, recursing for
 * parameters that point at other templates. The typed getters turn a small id into a template key
 * by OR-ing in a per-category top byte.
 */
using System;
using System.Collections.Generic;
using System.Text;

internal class MessageTemplatesStorage
{
    public enum StringType
    {
        InfluencesTitle = 1,
        ItemsTitle = 11,
        InfluencesDescription = 19,
        ItemsDescription = 29,
        ItemsRarityTitle = 38,
    };

    public const string PARAMETRES_DIVIDER = "{>>}";
    private const string REFERENCE_TO_DATA = "{?}";
    private const string TEMPLATE_PARAMETRES_DIVIDER = "{><}";

    // Таблица сдвигов для сообщений связанных с сущностями
    private const uint CLIENT_LOC_OFFSET_MASK = 0x6A000000;//1778384896
    /// <summary>
    /// Each mask sets only the top byte, so OR-ing an id below 0x01000000 keeps the id in the low
    /// three bytes. For example, item id 7 with ITEM_TITLE_OFFSET_MASK gives 0x0B000007, looked up
    /// as the key "184549383". An id with bits in the top byte changes that byte and can land in
    /// another category: 0x20000000 with the item title mask gives the 0x2B top byte of
    /// EVENT_TITLE_OFFSET_MASK.
    /// </summary>
    private const uint ITEM_TITLE_OFFSET_MASK = 0x0B000000;//184549376
    private const uint ITEM_DESCRIPTION_OFFSET_MASK = 0x1D000000;//486539264
    private const uint SHOP_FILTRE_OFFSET_MASK = 0x1E000000;//503316480
    private const uint TUTORIAL_OFFSET_MASK = 0x1F000000;//520093696
    private const uint ACHIEVEMENT_TITLE_OFFSET_MASK = 0x21000000;//553648128
    private const uint ACHIEVEMENT_DESCR_OFFSET_MASK = 0x22000000;//570425344
    private const uint LANGUAGE_OFFSET_MASK = 0x23000000;//587202560
    private const uint RANK_OFFSET_MASK = 0x24000000;//603979776
    private const uint RANK_BONUS_OFFSET_MASK = 0x25000000;//620756992
    private const uint WU_DESCR_OFFSET_MASK = 0x6F000000; //1862270976 
    private const uint PERSON_INFO_OFFSET_MASK = 0x26000000;//637534208
    private const uint EVENT_TEXT_OFFSET_MASK = 0x27000000;//654311424
    private const uint EVENT_IMAGE_OFFSET_MASK = 0x28000000;//671088640 
    private const uint DAILY_QUEST_OFFSET_MASK = 0x29000000;//687865856 
    private const uint ACHIEVEMENT_REWARD_OFFSET_MASK = 0x2A000000;//704643072
    private const uint EVENT_TITLE_OFFSET_MASK = 0x2B000000;//721420288

    /// <summary>
    /// _templates is the live set read by lookups. _tempTemplates is the staging set filled by
    /// addTemplate, and it becomes null once published.
    /// </summary>
    Dictionary<string, object> _templates = new Dictionary<string, object>();
    Dictionary<string, object> _tempTemplates = new Dictionary<string, object>();
    /// <summary>
    /// Guards the swap of _templates and every read of it.
    /// </summary>
    object _lockObj = new object();
    /// <summary>
    /// Parameter list and read cursor of the message being built. They persist between calls, so
    /// appendTemplate used on its own continues from the last build's cursor.
    /// </summary>
    List<string> _params = new List<string>();
    int _paramsIndex = 0;
		
    /// <summary>
    /// Becomes true after completeAddTemplates and is not reset by this class.
    /// </summary>
    public bool InitLocalization = false;

    public MessageTemplatesStorage()
    {
    }

    /// <summary>
    /// Empties the live dictionary only; a staging set in progress is kept.
    /// </summary>
    public void clearTemplates()
    {
        _templates.Clear();
    }

    /// <summary>
    /// Every key in the list maps to the same template object, and a key added twice keeps the
    /// later template. The staging dictionary is recreated here if a previous completeAddTemplates
    /// nulled it.
    /// </summary>
    public void addTemplate(List<string> keys, object template)
    {
        if (_tempTemplates == null)
        {
            _tempTemplates = new Dictionary<string, object>();
        }
        for (int i = 0; i < keys.Count; ++i)
        {
            string key = keys[i];
            _tempTemplates[key] = template;
        }
    }

    public void completeAddTemplates()
    {
        lock (_lockObj)
        {
            // Publishes the staging set wholesale. With nothing staged, the live set becomes empty
            // rather than keeping old entries.
            _templates = _tempTemplates ?? new Dictionary<string, object>();
            _tempTemplates = null;
            InitLocalization = true;
        }
    }

    /// <summary>
    /// Returns null for a missing key.
    /// </summary>
    private object templateGetValue(string tId_Sting)
    {
        object retObj = null;
        lock (_lockObj)
        {
            _templates.TryGetValue(tId_Sting, out retObj);
        }
        return retObj;
    }


    /// <summary>
    /// For a List&lt;string&gt; id, each part is appended in order. Any other object is treated as
    /// a single id string, so a non-string, non-list id yields an empty result.
    /// </summary>
    public string buildComplexMessage(object templateId, List<string> in_params, int paramsIndex)
    {
        _params = in_params;
        _paramsIndex = paramsIndex;
        string massage = string.Empty;
        if (templateId is List<string>)
        {
            int msgCounter = 0;
            List<string> complexList = (templateId as List<string>);
            for (int i = 0; i < complexList.Count; ++i)
            {
                string singleTMsgId = complexList[i];
                appendTemplate(singleTMsgId, ref massage);
                // Adds one space between parts, e.g. parts resolving to "Hi" and "there" give "Hi
                // there". No space is added after the last part, while the text is still empty, or
                // when it already ends in a space.
                if (massage.Length - 1 >= 0 && massage[massage.Length - 1] != ' ' && msgCounter + 1 < complexList.Count)
                {
                    massage += ' ';
                }
                msgCounter++;
            }
        }
        else
        {
            appendTemplate((templateId as string), ref massage);
        }

        return massage;
    }

    /// <summary>
    /// Same steps as buildComplexMessage, but on a StringBuilder borrowed from ObjectPoolSB. The
    /// string is copied out before the builder is handed back with Back.
    /// </summary>
    public string buildComplexMessageSB(object templateId, List<string> in_params, int paramsIndex)
    {
        _params = in_params;
        _paramsIndex = paramsIndex;
        StringBuilder massage = ObjectPoolSB.GetObject();
        massage.Capacity = 1024;
        if (templateId is List<string>)
        {
            int msgCounter = 0;
            List<string> complexList = (templateId as List<string>);
            for (int i = 0; i < complexList.Count; ++i)
            {
                string singleTMsgId = complexList[i];
                appendTemplateSB(singleTMsgId, ref massage);
                if (massage.Length - 1 >= 0 && massage[massage.Length - 1] != ' ' && msgCounter + 1 < complexList.Count)
                {
                    massage.Append(' ');
                }
                msgCounter++;
            }
        }
        else
        {
            appendTemplateSB((templateId as string), ref massage);
        }
        string resultString = massage.ToString();

        ObjectPoolSB.Back(massage);

        return resultString;
    }

    /// <summary>
    /// Unknown ids add nothing. A known id must also parse as an Int32, or Convert.ToInt32 throws
    /// FormatException or OverflowException.
    /// </summary>
    public void appendTemplate(string tId_Sting, ref string msg)
    {
        if (!string.IsNullOrEmpty(tId_Sting))
        {
            object template = templateGetValue(tId_Sting);
            if (template != null)
            {
                msg = appendTemplateTo(msg, template, Convert.ToInt32(tId_Sting));
            }
        }
    }

    public void appendTemplateSB(string tId_Sting, ref StringBuilder msg)
    {
        if (!string.IsNullOrEmpty(tId_Sting))
        {
            object template = templateGetValue(tId_Sting);
            if (template != null)
            {
                appendTemplateToSB(ref msg, template, Convert.ToInt32(tId_Sting));
            }
        }
    }

    /// <summary>
    /// Serves plain-string templates. "-1" yields an empty string. An id with no entry, an empty
    /// entry or a string-array template yields the marker "!_id_!", e.g. "!_42_!".
    /// </summary>
    public string getMessage(string templateId)
    {
        object template = templateGetValue(templateId);
        string message = template as string;
        if (templateId == "-1")
        {
            return string.Empty;
        }
        else if (string.IsNullOrEmpty(message))
        {
            return "!_" + templateId + "_!";
        }
        return message;
    }

    /// <summary>
    /// A string[] template is split text, and one parameter is consumed between each pair of
    /// segments. {"Hello ", ", you have ", " coins"} with parameters ["Bob", "5"] from index 0
    /// gives "Hello Bob, you have 5 coins" and leaves the cursor at 2. Once the parameters run out,
    /// the remaining gaps get nothing.
    /// </summary>
    private string appendTemplateTo(string msg, object template, int templateId)
    {
        if (template is string[])
        {
            string[] stringArr = template as string[];
            for (int i = 0; i < stringArr.Length - 1; ++i)
            {
                msg += stringArr[i];
                if (_params != null && _paramsIndex <= _params.Count - 1)
                {
                    string paramString = _params[_paramsIndex++];
                    // A null parameter still uses up its slot but adds no text.
                    if (paramString == null)
                    {
                        continue;
                    }
                    // A parameter containing {?} names another template. The marker is stripped,
                    // tabs are removed from a string result, and the template is appended
                    // recursively; an array template there draws further parameters from the same
                    // cursor. If that key is missing, the gap stays empty.
                    if (paramString.IndexOf(REFERENCE_TO_DATA) >= 0)
                    {
                        paramString = paramString.Replace(REFERENCE_TO_DATA, string.Empty);
                        object tempObj = templateGetValue(paramString);
                        if (tempObj != null)
                        {
                            if (tempObj != null && tempObj is string)
                            {
                                tempObj = (tempObj as string).Replace("\t", string.Empty);
                            }
                            msg = appendTemplateTo(msg, tempObj, templateId);
                            continue;
                        }
                    }
                    else
                    {
                        // Literal parameters have < and > escaped as &lt; and &gt; before
                        // insertion, so "a<b" becomes "a&lt;b".
                        msg += getBracketsAtReflectionString(paramString);
                        continue;
                    }
                }
            }
            msg += stringArr[stringArr.Length - 1];
        }
        else if (template is string)
        {
            if (!string.IsNullOrEmpty(template as string))
            {
                msg += template as string;
            }
        }

        return msg;
    }

    /// <summary>
    /// Builder counterpart of appendTemplateTo with the same parameter rules. Changes to parameter
    /// handling need to be made in both.
    /// </summary>
    private void appendTemplateToSB(ref StringBuilder msg, object template, int templateId)
    {
        if (template is string[])
        {
            string[] stringArr = template as string[];
            for (int i = 0; i < stringArr.Length - 1; ++i)
            {
                msg.Append(stringArr[i]);
                if (_params != null && _paramsIndex <= _params.Count - 1)
                {
                    string paramString = _params[_paramsIndex++];
                    if (paramString == null)
                    {
                        continue;
                    }
                    if (paramString.IndexOf(REFERENCE_TO_DATA) >= 0)
                    {
                        paramString = paramString.Replace(REFERENCE_TO_DATA, string.Empty);
                        object tempObj = templateGetValue(paramString);
                        if (tempObj != null)
                        {
                            if (tempObj != null && tempObj is string)
                            {
                                tempObj = (tempObj as string).Replace("\t", string.Empty);
                            }
                            appendTemplateToSB(ref msg, tempObj, templateId);
                            continue;
                        }
                    }
                    else
                    {
                        msg.Append(getBracketsAtReflectionString(paramString));
                        continue;
                    }
                }
            }
            msg.Append(stringArr[stringArr.Length - 1]);
        }
        else if (template is string)
        {
            if (!string.IsNullOrEmpty(template as string))
            {
                msg.Append(template as string);
            }
        }
    }

    /// <summary>
    /// Null or empty input yields an empty string.
    /// </summary>
    private string getBracketsAtReflectionString(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return string.Empty;
        }
        return input.Replace("<", "&lt;").Replace(">", "&gt;");
    }

    public string getClientMsg(uint clientLocId)
    {
        // Every typed getter follows this pattern: OR the category mask into the id and look up
        // the decimal string through getMessage. A missing entry therefore returns the !_key_!
        // marker holding the combined number.
        uint templateId = clientLocId | CLIENT_LOC_OFFSET_MASK;
        return getMessage(templateId.ToString());
    }

    public string getItemTitle(uint itemId)
    {
        uint templateId = itemId | ITEM_TITLE_OFFSET_MASK;
        return getMessage(templateId.ToString());
    }

    public string getItemDescription(uint itemId)
    {
        uint templateId = itemId | ITEM_DESCRIPTION_OFFSET_MASK;
        return getMessage(templateId.ToString());
    }

    public string getShopFilterTitle(uint filterId)
    {
        uint templateId = filterId | SHOP_FILTRE_OFFSET_MASK;
        return getMessage(templateId.ToString());
    }

    public string getTutorialMessage(uint stepId)
    {
        uint templateId = stepId | TUTORIAL_OFFSET_MASK;
        return getMessage(templateId.ToString());
    }

    public string getAchievementTitle(uint achId)
    {
        uint templateId = achId | ACHIEVEMENT_TITLE_OFFSET_MASK;
        return getMessage(templateId.ToString());
    }

    public string getAchievementDescr(uint achId)
    {
        uint templateId = achId | ACHIEVEMENT_DESCR_OFFSET_MASK;
        return getMessage(templateId.ToString());
    }

    public string getLanguageTitle(uint langId)
    {
        uint templateId = langId | LANGUAGE_OFFSET_MASK;
        return getMessage(templateId.ToString());
    }

    public string getRankTitle(uint rankId)
    {
        uint templateId = rankId | RANK_OFFSET_MASK;
        return getMessage(templateId.ToString());
    }

    public string getRankBonus(uint rankId)
    {
        uint templateId = rankId | RANK_BONUS_OFFSET_MASK;
        return getMessage(templateId.ToString());
    }

    public string getWUDescr(uint itemId)
    {
        uint templateId = itemId | WU_DESCR_OFFSET_MASK;
        return getMessage(templateId.ToString());
    }

    public string getPersonInfo(uint infoId)
    {
        uint templateId = infoId | PERSON_INFO_OFFSET_MASK;
        return getMessage(templateId.ToString());
    }

    public string getEventText(uint eventId)
    {
        uint templateId = eventId | EVENT_TEXT_OFFSET_MASK;
        return getMessage(templateId.ToString());
    }

    public string getEventImage(uint eventId)
    {
        uint templateId = eventId | EVENT_IMAGE_OFFSET_MASK;
        return getMessage(templateId.ToString());
    }

    public string getDailyQuest(uint questId)
    {
        uint templateId = questId | DAILY_QUEST_OFFSET_MASK;
        return getMessage(templateId.ToString());
    }

    public string getAchievementRewardTitle(uint achRewardId)
    {
        uint templateId = achRewardId | ACHIEVEMENT_REWARD_OFFSET_MASK;
        return getMessage(templateId.ToString());
    }

    public string getEventTitle(uint eventId)
    {
        uint templateId = eventId | EVENT_TITLE_OFFSET_MASK;
        return getMessage(templateId.ToString());
    }

    /// <summary>
    /// Returns the same combined number that getRankTitle looks up, as an int. For ids below
    /// 0x01000000 it is positive, since the top byte stays 0x24.
    /// </summary>
    public int getRankEvalId(uint rankId)
    {
        uint templateId = rankId | RANK_OFFSET_MASK;
        return (int)templateId;
    }
}
