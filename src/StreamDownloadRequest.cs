using System;
using System.IO;
using System.Net;

/// <summary>
/// Work with stream function. 
/// This class allow to write chunks of data fast to memory and from there - to file on disk.
/// When parts of file growth, it's allow to quickly launch the game without downloading all content.
/// Writing to the disk occurs periodically after a current chunk has been received.
/// </summary>
internal class StreamDownloadRequest : DownloadRequest
{
    private string filename;
    private BinaryWriter writer;

    public StreamDownloadRequest()
    {
    }

    public void Init(string url, ILogger logger, string filename)
    {
        Init(url, logger);
        this.filename = filename;
    }

    protected override void WebRequestReady(IAsyncResult result)
    {
        WebResponse response = request.EndGetResponse(result);
        Stream stream = response.GetResponseStream();
        // ContentLength is long; the cast truncates sizes above int range, and -1 means unknown
        // length, which is read until the stream ends.
        totalSize = (int) response.ContentLength;
        
        if (logger != null)
            logger.Send("WebRequestReady. Length = " + totalSize);


        // Create truncates any older file, so no trailing bytes remain past the new data.
        FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write);
        writer = new BinaryWriter(fs);

        long bytesLeft = 0, bytesToRead = 0;

        // stream by chunks
        while (response.ContentLength < 0 || bytesLeft < response.ContentLength)
        {
            bytesToRead = Math.Min(response.ContentLength - bytesLeft, chunk.Length);
            // Reads a full chunk regardless of bytesToRead; a read of 0 ends a download of unknown
            // length, and fails one that has not reached its announced length.
            int read = stream.Read(chunk, 0, chunk.Length);

            if (read > 0)
            {
                writer.Write(chunk, 0, read);
                bytesLeft += read;
                currSize = (int)bytesLeft;
            }
            else if (response.ContentLength < 0)
            {
                break;
            }
            else
            {
                throw new IOException("Connection closed before download completed");
            }
        }

        stream.Close();
        writer.Close();

        state = State.Completed;
    }

    protected override void Release()
    {
        if (writer != null)
            writer.Close();

        base.Release();
    }
}
