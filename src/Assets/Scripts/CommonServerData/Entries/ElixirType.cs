namespace Assets.Scripts.CommonServerData.Entries
{
    /// <summary>
    /// Read from the elixir XML as a plain integer (ItemElixir: ElixirType, default 0).
    /// </summary>
    public enum ElixirType
    {
        HP = 0,
        Booster = 1,
    }
}
