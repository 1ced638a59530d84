/*
 * Builds regular expressions that recognise which characters belong to each supported language's
 * alphabet, and maps a codepage number to the matching regex or to its inverted form. The static
 * constructor runs after the static field initializers and builds two lookups from the Codepages
 * enum values. Each alphabet string has a non-inverted regex, and all but the Russian and symbol
 * sets also have an inverted one, all built once by CreateRegex. GetRegexByLanguage chooses
 * between these prebuilt instances by language, so callers never build their own.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

using System;
internal class Locale 
{
    private Dictionary<int, string>[] dict;
    public static List<int> dict_fill;
    public static int[] dict_indexes;
    public static Dictionary<int, int> LanguageIds = null;

    /// <summary>
    /// Unlike the alphabet regexes below, these two are plain character classes with no ASCII
    /// letters, underscore or whitespace added.
    /// </summary>
    public static readonly Regex reRus = new Regex("[а-яА-Я]");
    public static readonly Regex reOther = new Regex("[a-zA-ZäößüÄÖÜ]");

    /// <summary>
    /// Accepts a whole string of digits with optional spaces around them: " 42 " matches, but "4 2"
    /// and "-1" do not.
    /// </summary>
    public static readonly Regex regInt = new Regex("^ *\\d+ *$");

    public Locale() { }

    /// <summary>
    /// Static field initializers, including every alphabet regex below, run in textual order before
    /// this body executes.
    /// </summary>
    static Locale()
    {
        dict_fill = new List<int>();
        LanguageIds = new Dictionary<int, int>();
        // Enum.GetValues can return a value more than once when enum members share a number, so
        // dict_fill may hold repeats, while LanguageIds keeps only the first entry because of the
        // ContainsKey guard.
        foreach (int codepage in Enum.GetValues(typeof(Codepages)))
        {
            dict_fill.Add(codepage);
            if (!LanguageIds.ContainsKey(codepage))
                LanguageIds.Add(codepage, 1241513984 + codepage % 16777216);
        }
        // dict_indexes is an array copy of dict_fill in enum order, made once the list is
        // complete.
        dict_indexes = dict_fill.ToArray();
    }

    #region Alphabets
    /// <summary>
    /// Inside a character class the spaces here are literal, so the set is the space character plus
    /// four punctuation ranges. Because CreateRegex adds ASCII letters, reSymbols also matches
    /// letters.
    /// </summary>
    public static readonly string sSymbols = @"!-/ :-@ [-` {-¿";
    /// <summary>
    /// Each string field must stay above the regex built from it, because initializers run in
    /// textual order. Moved below, CreateRegex would see null, and the concatenation would yield a
    /// class of only ASCII letters, underscore and whitespace.
    /// </summary>
    public static readonly Regex reSymbols = CreateRegex(sSymbols, false);

    public static readonly string sRussian = "а-яёА-ЯЁ0-9";
    public static readonly Regex reRussian = CreateRegex(sRussian, false);
    public static readonly Regex reNotRussian = CreateRegex(sRussian, true);

    public static readonly string sGerman = "aäbcdefghijklmnoöpqrsßtuüvwxyzAÄBCDEFGHIJKLMNOÖPQRSTUÜVWXYZ0-9";
    public static readonly Regex reGerman = CreateRegex(sGerman, false);
    public static readonly Regex reNotGerman = CreateRegex(sGerman, true);

    public static readonly string sChinese = "一-龥\uD840-\uD869\uDC00-\uDFFF";
    public static readonly Regex reChinese = CreateRegex(sChinese, false);
    public static readonly Regex reNotChinese = CreateRegex(sChinese, true);

    public static readonly string sEnglish = "a-zA-Z0-9";
    public static readonly Regex reEnglish = CreateRegex(sEnglish, false);
    public static readonly Regex reNotEnglish = CreateRegex(sEnglish, true);

    public static readonly string sJapanese = "一-\u9FBF゠-ヿ\u3040-ゟ";
    public static readonly Regex reJapanese = CreateRegex(sJapanese, false);
    public static readonly Regex reNotJapanese = CreateRegex(sJapanese, true);

    public static readonly string sSpanish = "aábcdeéfghiíjklmnñoópqrstuúüvwxyzAÁBCDEÉFGHIÍJKLMNÑOÓPQRSTUÚÜVWXYZ0-9";
    public static readonly Regex reSpanish = CreateRegex(sSpanish, false);
    public static readonly Regex reNotSpanish = CreateRegex(sSpanish, true);

    public static readonly string sPolish = "aąbcćdeęfghijklłmnńoóprsśtuwyzźżAĄBCĆDEĘFGHIJKLŁMNŃOÓPRSŚTUWYZŹŻ0-9";
    public static readonly Regex rePolish = CreateRegex(sPolish, false);
    public static readonly Regex reNotPolish = CreateRegex(sPolish, true);

    public static readonly string sFrench = "aàâbcçdeéèêëfghiîïjklmnoôpqrstuùûüvxyÿzwœæAÀÂBCÇDEÉÈÊËFGHIÎÏJKLMNOÔPQRSTUÙÛÜVXYŸZWŒÆ0-9";
    public static readonly Regex reFrench = CreateRegex(sFrench, false);
    public static readonly Regex reNotFrench = CreateRegex(sFrench, true);

    public static readonly string sPortuguese = "aáàâãbcçdeéêfghiíjklmnoóôõpqrstuúüvwxyzAÁÀÂÃBCÇDEÉÊFGHIÍJKLMNOÓÔÕPQRSTUÚÜVWXYZ0-9";
    public static readonly Regex rePortuguese = CreateRegex(sPortuguese, false);
    public static readonly Regex reNotPortuguese = CreateRegex(sPortuguese, true);

    public static readonly string sKorean = "";
    public static readonly Regex reKorean = CreateRegex(sKorean, false);
    public static readonly Regex reNotKorean = CreateRegex(sKorean, true);

    public static readonly string sLithuanian = "AaĄąBbCcČčDdEeĘęĖėFfGgHhIiĮįYyJjKkLlMmNnOoPpRrSsŠšTtUuŲųŪūVvZzŽž0-9";
    public static readonly Regex reLithuanian = CreateRegex(sLithuanian, false);
    public static readonly Regex reNotLithuanian = CreateRegex(sLithuanian, true);

    public static readonly string sGreek = "\u0370-\u03FF\u1F00-\u1FFF0-9";
    public static readonly Regex reGreek = CreateRegex(sGreek, false);
    public static readonly Regex reNotGreek = CreateRegex(sGreek, true);

    public static readonly string sTurkish = "AaBbCcÇçDdEeFfGgĞğHhIıİiJjKkLlMmNnOoÖöPpRrSsŞşTtUuÜüVvYyZzŽž0-9";
    public static readonly Regex reTurkish = CreateRegex(sTurkish, false);
    public static readonly Regex reNotTurkish = CreateRegex(sTurkish, true);

    public static readonly string sLettish = "AaĀāBbCcČčDdEeĒēFfGgĢģHhIiĪīJjKkĶķLlĻļMmNnŅņOoPpRrSsŠšTtUuŪūVvZzŽž0-9";
    public static readonly Regex reLettish = CreateRegex(sLettish, false);
    public static readonly Regex reNotLettish = CreateRegex(sLettish, true);

    public static readonly string sEstonian = "AaBbCcDdEeFfGgHhIiJjKkLlMmNnOoPpQqRrSsŠšZzŽžTtUuVvWwÕõÄäÖöÜüXxYy0-9";
    public static readonly Regex reEstonian = CreateRegex(sEstonian, false);
    public static readonly Regex reNotEstonian = CreateRegex(sEstonian, true);

    public static readonly string sCzech = "AaÁáBbCcČčDdĎďEeÉéĚěFfGgHhIiÍíJjKkLlMmNnŇňOoÓóPpQqRrŘřSsŠšTtŤťUuÚúŮůVvWwXxYyÝýZzŽž0-9";
    public static readonly Regex reCzech = CreateRegex(sCzech, false);
    public static readonly Regex reNotCzech = CreateRegex(sCzech, true);

    public static readonly string sBulgarian = "АаБбВвГгДдЕеЖжЗзИиЙйКкЛлМмНнОоПпРрСсТтУуФфХхЦцЧчШшЩщЪъЬьЮюЯя0-9";
    public static readonly Regex reBulgarian = CreateRegex(sBulgarian, false);
    public static readonly Regex reNotBulgarian = CreateRegex(sBulgarian, true);

    /// <summary>
    /// Wraps the given characters in one bracket class together with ASCII letters, underscore and
    /// whitespace. With bInvert the class is negated, so for "a-z0-9" the pattern is
    /// "[^a-zA-Za-z0-9_\s]". There are no anchors or quantifiers, so IsMatch on an inverted regex
    /// is true if any single character of the input is outside the alphabet.
    /// </summary>
    public static Regex CreateRegex(string s, bool bInvert)
    {
        s = (bInvert ? "[^a-zA-Z" : "[a-zA-Z") + s + "_\\s]";
        return new Regex(s);
    }

    /// <summary>
    /// Codepage values without a case here, including unknown numbers, fall through to the Russian
    /// regexes.
    /// </summary>
    public static Regex GetRegexByLanguage(int iLanguage, bool bInvert)
    {
        switch ((Codepages)iLanguage)
        {
            case Codepages.German: return bInvert ? reNotGerman : reGerman;
            case Codepages.Chinese: return bInvert ? reNotChinese : reChinese;
            case Codepages.English: return bInvert ? reNotEnglish : reEnglish;
            case Codepages.Japanese: return bInvert ? reNotJapanese : reJapanese;
            case Codepages.Spanish: return bInvert ? reNotSpanish : reSpanish;
            case Codepages.Polish: return bInvert ? reNotPolish : rePolish;
            case Codepages.French: return bInvert ? reNotFrench : reFrench;
            case Codepages.Portuguese: return bInvert ? reNotPortuguese : rePortuguese;
            case Codepages.Korean: return bInvert ? reNotKorean : reKorean;
            case Codepages.Lithuanian: return bInvert ? reNotLithuanian : reLithuanian;
            case Codepages.Greek: return bInvert ? reNotGreek : reGreek;
            case Codepages.Turkish: return bInvert ? reNotTurkish : reTurkish;
            case Codepages.Latvian: return bInvert ? reNotLettish : reLettish;
            case Codepages.Czech: return bInvert ? reNotCzech : reCzech;
            case Codepages.Bulgarian: return bInvert ? reNotBulgarian : reBulgarian;
            default: case Codepages.Russian: return bInvert ? reNotRussian : reRussian;
        }
    }
    #endregion
}
