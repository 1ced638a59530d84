/*
 * Checks that NicknameVerificator's nickname and guild-abbreviation rules give the expected
 * NicknameErrors value for sample strings, using a verificator built with three null arguments.
 */
using Xunit;

public class NicknameVerificatorTests
{
    private readonly NicknameVerificator verificator = new NicknameVerificator(null, null, null);

    [Fact]
    public void NicknameRulesGiveTheirErrors()
    {
        Assert.Equal(NicknameErrors.Success, verificator.CheckNickname("Gunner 7", false));
        Assert.Equal(NicknameErrors.TooShort, verificator.CheckNickname("ab", false));
        // An 11-character name gives TooShort when the flag is false but passes when it is true,
        // as the next line shows, so this error also covers a length limit that the flag lifts.
        Assert.Equal(NicknameErrors.TooShort, verificator.CheckNickname("abcdefghijk", false));
        Assert.Equal(NicknameErrors.Success, verificator.CheckNickname("abcdefghijk", true));
        Assert.Equal(NicknameErrors.ForbiddenChars, verificator.CheckNickname("bad$name", false));
        Assert.Equal(NicknameErrors.TwoSpaces, verificator.CheckNickname("a  b", false));
    }

    [Fact]
    public void GuildAbbreviationRejectsUnderscoreAndLength()
    {
        Assert.Equal(NicknameErrors.Success, verificator.CheckGuildAbbreviation("ABC", false));
        Assert.Equal(NicknameErrors.GuildAbbrForbiddenChars, verificator.CheckGuildAbbreviation("A_B", false));
        // Four characters give GuildAbbrTooShort while three pass, so this error also covers the
        // upper length bound.
        Assert.Equal(NicknameErrors.GuildAbbrTooShort, verificator.CheckGuildAbbreviation("ABCD", false));
    }
}
