/// <summary>
/// Steps of the location tutorial, in the order they are taught: LocationForm moves to the next
/// one by adding 1, and Settings saves the number (tutorialStage, which starts at 1). Potion comes
/// after Finish (the finish message times out into it), and supply hints start after Finish.
/// </summary>
public enum TutorialStep
{
    MoveForward = 1,
    MoveBack,
    Jump,
    Aim,
    WeaponPrimary,
    WeaponSecondary,
    Recharge,
    Finish,
    Potion,
}
