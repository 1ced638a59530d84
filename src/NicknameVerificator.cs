/*
 * Validates player nicknames, guild names, guild abbreviations and chat messages, returning a
 * NicknameErrors code. The constructor starts loading a forbidden-words XML through the resource
 * manager. Until that load completes, the word list is empty and only the character, length and
 * spacing rules apply. A forbidden-character hit returns at once; later rules overwrite earlier
 * failures, so the last failed rule decides the result.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using UnityEngine;

class NicknameVerificator
{
    private const Int32 iNickNameMinLength = 3;
    private const Int32 iNickNameMaxLength = 10;
    private const Int32 iGuildNameMaxLength = 10;
    private const Int32 iGuildAbbrMaxLength = 3;

    private ILogger logger = null;

    private AppConfig cfg = null;

    private LocalizationManager localizationManager = null;
    private NicknameErrors errorCode = NicknameErrors.Success;

    /// <summary>
    /// Maps the id attribute to the word text; entries without an id all use key -1, so later ones
    /// replace earlier ones.
    /// </summary>
    private Dictionary<int, string> forbiddenWords = new Dictionary<int, string>();

    private readonly Regex m_WhiteSpaces = new Regex(@"\s{2,}");
    private readonly Regex m_Digits = new Regex(@"\d{3,}");
    /// <summary>
    /// Allows Latin and Cyrillic letters, digits, space, underscore and apostrophe;
    /// checkForbiddenChars reports a match on any other character.
    /// </summary>
    private readonly Regex m_Chars = new Regex(@"[^a-zA-Zа-яёА-ЯЁ0-9 _']");

    public NicknameVerificator(LocalizationManager localizationManager, IResourceManager resourceManager, IPathBuilder pathBuilder)
    {
        this.localizationManager = localizationManager;
        if (pathBuilder != null && resourceManager != null)
        {
            string path = pathBuilder.GetForbiddenWordsXml();
            IResource res = resourceManager.GetStreamXml(path);
            res.OnReady += OnForbiddenWordsReady;
            res.OnError += OnForbiddenWordsError;
            res.Load();
        }
    }

    /// <summary>
    /// Both handlers detach themselves from the resource whichever one fires.
    /// </summary>
    private void OnForbiddenWordsReady(object sender, EventArgs e)
    {
        IResource res = sender as IResource;
        if (res != null)
        {
            res.OnReady -= OnForbiddenWordsReady;
            res.OnError -= OnForbiddenWordsError;
        }
        Parse(res);
    }

    private void OnForbiddenWordsError(object sender, EventArgs e)
    {
        IResource res = sender as IResource;
        if (res != null)
        {
            res.OnReady -= OnForbiddenWordsReady;
            res.OnError -= OnForbiddenWordsError;
        }
    }

    private void Parse(IResource resource)
    {
        // The list is cleared first, so a resource that is not usable XML leaves it empty.
        forbiddenWords.Clear();

        XmlStreamResource xmlResource = resource as XmlStreamResource;
        if (xmlResource == null)
            return;

        XmlDocument xml = xmlResource.Xml;

        if (xml == null)
            return;

        XmlNode root = xml["root"];
        if (root == null)
            return;

        XmlNode words = root["words"];
        if (words != null)
        {
            foreach (XmlNode word in words)
            {
                if (word.Name != "word")
                    continue;
                int id = -1;
                if (word.Attributes["id"] != null)
                    id = Convert.ToInt32(word.Attributes["id"].Value);

                string text = null;
                if (word.Attributes["text"] != null)
                    text = word.Attributes["text"].Value;

                if (!string.IsNullOrEmpty(text))
                    forbiddenWords[id] = text;
            }
        }
    }

    public NicknameErrors CheckNickname(string nick, bool allowCheat)
    {
        // allowCheat passes -1, which checkLength treats as no length limit at all, the minimum
        // included.
        return CheckNickname(nick, allowCheat ? -1 : iNickNameMaxLength);
    }

    private NicknameErrors CheckNickname(string nick, Int32 maxlenght)
    {
        NicknameErrors errorCode = NicknameErrors.Success;
        if (checkForbiddenChars(nick))
        {
            errorCode = NicknameErrors.ForbiddenChars;
            return errorCode; 
        }

        // A name that is too long also reports TooShort, because checkLength covers both bounds.
        if (!checkLength(nick, maxlenght))
        {
            errorCode = NicknameErrors.TooShort;
        }

        if (!checkSpace(nick))
        {
            errorCode = NicknameErrors.TwoSpaces;
        }

        // Forbidden words are checked last, so they win over length and spacing errors.
        if (checkForbiddenWords(nick))
        {
            errorCode = NicknameErrors.ForbiddenWords;
        }

        return errorCode;
    }

    public NicknameErrors CheckMessage(string message)
    {
        NicknameErrors errorCode = NicknameErrors.Success;
        if (checkForbiddenWords(message))
        {
            errorCode = NicknameErrors.ForbiddenWords;
        }
        return errorCode;
    }

    public NicknameErrors CheckGuildName(string nick, bool allowCheat)
    {
        NicknameErrors errorCode = NicknameErrors.Success;

        if (checkForbiddenChars(nick))
        {
            errorCode = NicknameErrors.GuildForbiddenChars;
            return errorCode;
        }

        if (!checkLength(nick, iGuildNameMaxLength))
        {
            errorCode = NicknameErrors.GuildTooShort;
        }
                
        if (!checkSpace(nick))
        {
            errorCode = NicknameErrors.GuildTwoSpaces;
        }

        if (checkForbiddenWords(nick))
        {
            errorCode = NicknameErrors.GuildForbiddenWords;
        }

        return errorCode;
    }

    public NicknameErrors CheckGuildAbbreviation(string nick, bool allowCheat)
    {
        NicknameErrors errorCode = NicknameErrors.Success;

        // Abbreviations reject only underscores here; the general character regex is not applied
        // to them.
        if (nick.IndexOf("_") != -1)
        {
            errorCode = NicknameErrors.GuildAbbrForbiddenChars;
            return errorCode;
        }

        if (!checkLength(nick, iGuildAbbrMaxLength))
        {
            errorCode = NicknameErrors.GuildAbbrTooShort;
        }

        if (!checkSpace(nick))
        {
            errorCode = NicknameErrors.GuildAbbrTwoSpaces;
        }

        if (checkForbiddenWords(nick))
        {
            errorCode = NicknameErrors.GuildAbbrForbiddenWords;
        }

        return errorCode;
    }

    private bool checkLength(string nick, Int32 maxlenght)
    {
        // Example: with maximum 10, "abc" (3) and a 10-character name pass, while "ab" and an
        // 11-character name fail; maximum -1 passes any length.
        return ((nick.Length >= iNickNameMinLength) && (nick.Length <= maxlenght)) || (maxlenght == -1);
    }

    private bool checkLetters(string nick)
    {
        for (int i = 0; i < nick.Length; i++)
        {
            if (checkForRepetition(nick, 2, ref i))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Returns true when more than max copies of the same character follow each other from index,
    /// and moves index to the last position checked so that checkLetters skips the run. Example:
    /// "aaab" with max 2 at 0 stops at i = 3, sets index to 2 and returns 2 &lt; 3, true.
    /// </summary>
    private bool checkForRepetition(string s, int max, ref int index)
    {
        int start = index;
        char ch = s[index];
        int i;
        for (i = index + 1; i < s.Length && i <= index + max; i++)
            if (ch != s[i])
                break;
        index = i - 1;
        return (max < (i - start));
    }

    private bool checkSpace(string nick)
    {
        // Fails on two or more whitespace characters in a row.
        return !(m_WhiteSpaces.IsMatch(nick));
    }

    private bool checkNumeral(string nick)
    {
        return !(m_Digits.IsMatch(nick));
    }

    private bool checkLanguage(string nick)
    {
        Regex regex = Locale.GetRegexByLanguage(localizationManager.currentLanguageCode, true);
        // A match with the locale regex makes checkLanguage return false.
        bool unmatchedRegex = regex.IsMatch(nick);
        return !unmatchedRegex;
    }

    private bool checkForbiddenChars(string nick)
    {
        return m_Chars.IsMatch(nick);
    }

    private bool checkForbiddenWords(string nick)
    {
        bool bErrorCode = false;
        // ToLower uses the current culture's casing rules.
        string lowerString = nick.ToLower();

        // Exact matches are tried first, then each word as a substring of the original or the
        // lower-cased text. Words are compared as stored, so "bad" rejects "xBADx" through the
        // lower-cased copy.
        if (forbiddenWords.ContainsValue(nick) || forbiddenWords.ContainsValue(lowerString)) {
            bErrorCode = true;
        } else {
            foreach (var word in forbiddenWords.Keys) {
                if (nick.IndexOf(forbiddenWords[word]) != -1 || lowerString.IndexOf(forbiddenWords[word]) != -1) {
                    bErrorCode = true;
                    break;
                }
            }
        }
        return bErrorCode;
    }

    /// <summary>
    /// Returns the nickname limit only, not the guild name or abbreviation limits.
    /// </summary>
    public Int32 GetMaxLength()
    {
        return iNickNameMaxLength;
    }
}
