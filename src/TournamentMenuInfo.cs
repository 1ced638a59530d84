/*
 * Holds one tournament menu entry's purchase data (item, emerald and gold prices, minimum rank,
 * buy flags, state and error code) and derives the paying currency from the prices.
 */
using UnityEngine;


class TournamentMenuInfo
{
    public bool IsBuyReady;
    public bool IsBuyRequested;

    public bool IsGold;

    public int MinRank;

    public int ItemId = -1;
    public int EmeraldPrice = -1;
    public int GoldPrice = -1;

    public TournamentState State = TournamentState.NotExist;

    public int ErrorCode;

    public TournamentMenuInfo(int itemId, int emeraldPrice, int goldPrice, int minRank, bool isBuyReady, TournamentState state, int errorCode)
    {
        ItemId = itemId;
        EmeraldPrice = emeraldPrice;
        GoldPrice = goldPrice;
        IsBuyReady = isBuyReady;
        State = state;
        ErrorCode = errorCode;
        MinRank = minRank;

        // Any gold price other than -1 sets IsGold, so goldPrice 500 gives true and -1 leaves it
        // false, whatever the emerald price.
        if (GoldPrice != -1)
        {
            // gold
            IsGold = true;
        }
    }
}
