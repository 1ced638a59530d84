/*
 * Sorts shop items by ascending Position and places null items after every non-null item.
 */
using System.Collections.Generic;

internal class ShopItemPlaceComparer : IComparer<ShopItem>
{
	public int Compare(ShopItem x, ShopItem y)
	{
		if (x == null)
		{
			return 1;
		}
		if (y == null)
		{
			return -1;
		}
		return x.Position - y.Position;
	}
}
