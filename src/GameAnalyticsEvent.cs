/// <summary>
/// Tutorial shop events reported to analytics as "eventStage" in the "Tutorial" group, after the
/// TutorialStep and TutorialStage numbers.
/// </summary>
public enum GameAnalyticsEvent
{
    FirstDeathShop = 11,
    SecondDeathShop = 12,
}
