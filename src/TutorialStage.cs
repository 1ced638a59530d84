/// <summary>
/// Tutorial stages reported to analytics as "eventStage" in the "Tutorial" group; Location (10)
/// comes after the TutorialStep numbers (1 to 9).
/// </summary>
public enum TutorialStage
{
    Location = 10,
}
