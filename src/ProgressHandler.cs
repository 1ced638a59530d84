/// <summary>
/// Progress of a download or an unzip, in percent (0 to 100).
/// </summary>
internal delegate void ProgressHandler(int progress);
