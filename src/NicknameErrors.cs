/// <summary>
/// Result of NicknameVerificator. It returns Success for a good name, and callers test for a
/// good name with None or Ok, so the three are one value.
/// </summary>
public enum NicknameErrors
{
    None = 0,
    Success = None,
    Ok = None,
    TooShort,
    TwoSpaces,
    ForbiddenChars,
    ForbiddenWords,
    GuildTooShort,
    GuildTwoSpaces,
    GuildForbiddenChars,
    GuildForbiddenWords,
    GuildAbbrTooShort,
    GuildAbbrTwoSpaces,
    GuildAbbrForbiddenChars,
    GuildAbbrForbiddenWords,
}
