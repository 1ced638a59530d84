namespace Assets.Scripts.CommonServerData.Entries
{
    /// <summary>
    /// Currency paid for an item: gold, or emeralds (diamonds) held by the auth server.
    /// </summary>
    public enum CurrencyType
    {
        Gold = 0,
        Emerald = 1,
    }
}
