/// <summary>
/// A quest condition that may be required true, required false, or not checked (Null).
/// </summary>
public enum BoolOrNull
{
    Null = 0,
    False,
    True,
}
