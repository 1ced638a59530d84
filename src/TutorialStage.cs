/// <summary>
/// Tutorial stages reported to analytics as "eventStage" in the "Tutorial" group; they follow
/// the TutorialStep numbers (1 to 9).
/// </summary>
public enum TutorialStage
{
    Location = 10,
}
