/// <summary>
/// Life cycle of a loadable resource, in the order a load passes through it.
/// </summary>
internal enum ResourceState
{
	WaitCreation,
	WaitLoading,
	Loading,
	Loaded,
	Ready,
	ErrorLoad,
	Disposed
}
