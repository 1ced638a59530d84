/*
 * Carries the downloaded bytes from a request to its success handler.
 */
using System;

internal class DownloadEventArgs : EventArgs
{
	public byte[] data;
	
	public DownloadEventArgs (byte[] data)
	{
		this.data = data;
	}
}
