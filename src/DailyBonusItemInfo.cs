/// <summary>
/// Holds an item id and a count, both set by the constructor.
/// </summary>
class DailyBonusItemInfo
{
    public int Id;
    public int Count;

    public DailyBonusItemInfo(int id, int count)
    {
        Id = id;
        Count = count;
    }
}
