/// <summary>
/// Argument passed with an animation event to IBehaviour.ExecuteEvent; no event carries data yet.
/// </summary>
public class AnimationEventParam
{
}
