/// <summary>
/// Animation events that EventListener passes on to an entity's behaviours.
/// </summary>
public enum AnimationEventType
{
    OpenFire,
}
