/// <summary>
/// Value of the "State" integer on a player indicator frame's animator (PlayerIndicatorFrame):
/// Empty until a type is picked, Lock while the slot is in use, Unlock once released.
/// </summary>
public enum IndicatorState
{
    Empty = 0,
    Lock = 1,
    Unlock = 2,
}
