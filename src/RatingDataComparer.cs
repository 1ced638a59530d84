using System.Collections.Generic;
using UnityEngine;

// compare two statistic entries, sort descending by kill count
internal class RatingDataComparer : IComparer<LocationStatisticInfo>
{
    public RatingDataComparer()
    {
    }

    public int Compare(LocationStatisticInfo x, LocationStatisticInfo y)
    {
        // Null entries sort after every non-null entry.
        if (x == null)
            return 1;

        if (y == null)
            return -1;

        // the player with the higher score is first in the list

        if (x.KillCount != y.KillCount)
            return y.KillCount - x.KillCount;

        // Ties on kill count compare equal, so their order depends on the sorting algorithm.
        return y.KillCount - x.KillCount;
    }
}
