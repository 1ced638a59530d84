/// <summary>
/// Hands out increasing fx ids from one static counter, starting at 1.
/// </summary>
internal class ServerFxManager
{
    public static int GetNextId()
    {
        return fxId = fxId + 1;
    }

    static int fxId = 0;
}
