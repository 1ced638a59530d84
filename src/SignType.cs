/// <summary>
/// Badge drawn on a button or shop item; sent as an int with shop items and button signs.
/// </summary>
public enum SignType
{
    None = 0,
    Exclamation,
    Question,
    Percent,
}
