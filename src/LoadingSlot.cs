/// <summary>
/// Pairs a slot id with a URL; by default slotId is 0 and url is null.
/// </summary>
internal struct LoadingSlot
{
	public	int		slotId;
	public	string	url;
}
