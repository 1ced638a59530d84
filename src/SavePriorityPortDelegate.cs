/// <summary>
/// Remembers the port that connected, so the next connect tries it first.
/// </summary>
internal delegate void SavePriorityPortDelegate(int port);
