/// <summary>
/// Tutorial milestones checked outside the location tutorial.
/// </summary>
internal static class Tutorial
{
    /// <summary>
    /// From this step on the player fights for real, so deaths count for the respawn tutorial
    /// (RespawnForm).
    /// </summary>
    public const TutorialStep TUTORIAL_RESPAWN_BUTTON_USED = TutorialStep.Finish;
}
