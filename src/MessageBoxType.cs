/// <summary>
/// Layout and purpose of a message box (MessageBoxForm) or of the "not enough" form.
/// </summary>
public enum MessageBoxType
{
    NotSpecified = 0,
    OneButtonMessage,
    TwoButtonsMessage,
    ConfirmExit,
    Premium,
    NotEnoughGold,
    NotEnoughEmeralds,
    NotEnoughRank,
    TournamentMessage,
    TournamentMessageContinue,
}
