/// <summary>
/// Where an effect or bird is placed: attached to its owner or bone (Local, "local" in the
/// configs) or left in world space (World, "world").
/// </summary>
public enum PlacementType
{
    Local = 0,
    World = 1,
}
