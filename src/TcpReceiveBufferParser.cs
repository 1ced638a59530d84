/*
 * Parses HTTP-framed packets that have built up in the shared static _buffer. Each packet is a
 * header ending in a blank line, followed by a body of Content-Length bytes; the body is
 * zlib-inflated when Content-Type is application/zip. Each body is split into commands at bytes of
 * value 1. Each non-empty command becomes a TCP command tagged with the static connection and is
 * enqueued on the service's receive queue. _buffer and connection must be set before parseBuffer
 * is called. parseBuffer consumes every complete packet and moves the leftover partial packet to
 * the front, so more data can be appended after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Jalvivio.Common.Utils.Zlib;
using Jalvivio.Utils.Sockets;

class TcpReceiveBufferParser
{
    #region Properties

    public static byte[] _buffer = null;

    public static Connection connection = null;

    private static Dictionary<string, int> tp;

    private static byte[] HttpEndOfPacket = Encoding.UTF8.GetBytes("\r\n\r\n");

    #endregion

    #region Private methods

    /// <summary>
    /// fullLength is in/out: on entry it is the count of valid bytes in _buffer, and on return it
    /// is the count of unconsumed bytes now at the front. Example: 100 bytes holding complete
    /// packets ending at 70 gives lastIndex 70; bytes 70..99 move to 0..29 and fullLength becomes
    /// 30.
    /// </summary>
    public static void parseBuffer(ref int fullLength, ILogger logger, ISocketService service)
    {
        var lastIndex = 0;

        while (true)
        {
            // Each call searches from lastIndex, which TakeHttpPacket advances past the packet it
            // consumed. The loop ends at the first packet whose header or body is still
            // incomplete.
            var found = TakeHttpPacket(lastIndex, fullLength, ref lastIndex, logger, service);
            if (!found)
                break;
        }

        if (lastIndex > 0)
        {
            // Copying front to back works on this overlapping range because the destination index
            // is always below the source index.
            for (var i = 0; i < fullLength - lastIndex; i++)
            {
                _buffer[i] = _buffer[i + lastIndex];
            }
        }

        fullLength = (fullLength - lastIndex);
    }

    /// <summary>
    /// Returns true and moves lastIndex past the packet only when the header and the whole body are
    /// present. Otherwise it returns false and leaves lastIndex unchanged. Any exception thrown
    /// here propagates out of parseBuffer before fullLength is updated.
    /// </summary>
    private static bool TakeHttpPacket(int firstIndex, int fullLength, ref int lastIndex, ILogger logger, ISocketService service)
    {
        var httpHeaderIndex = IndexOf(_buffer, firstIndex, fullLength, HttpEndOfPacket);
        if (httpHeaderIndex <= 0)
        {
            // Конец http-хидера не найден. Ждем получения остальной части http-пакета
            return false;
        }
        // Moves past the terminator, so httpHeaderIndex is now the absolute index of the first
        // body byte. Example: a terminator found at 36 gives a body start of 40.
        httpHeaderIndex += HttpEndOfPacket.Length;

        var httpHeaderLines = getHttpHeader(_buffer, firstIndex, httpHeaderIndex);

        // A missing or non-numeric Content-Length yields -1 and throws below, aborting the whole
        // parse.
        int lengthOfBodyFromHttpHeader = getHttpLength(httpHeaderLines);
        if (lengthOfBodyFromHttpHeader < 0)
        {
            if (logger != null)
            {
                logger.Send("Ошибка при определении Content-Length");
            }
            throw new Exception("Invalid Content-Length: " + lengthOfBodyFromHttpHeader);
        }

        var lengthOfBodyFromReceiving = fullLength - httpHeaderIndex;

        if (lengthOfBodyFromHttpHeader > lengthOfBodyFromReceiving)
        {
            // http-пакет получен не полностью. Ждем новую порцию данных
            return false;
        }

        // Example: body start 40 with Content-Length 25 puts the next packet at index 65.
        lastIndex = httpHeaderIndex + lengthOfBodyFromHttpHeader;
        byte[] packetBody;

        // getHttpType throws for any content type other than application/zip or
        // application/binary.
        if (getHttpType(httpHeaderLines, logger) == (int)HttpType.PackedBinary)
        {
            packetBody = unpackBuffer(_buffer, httpHeaderIndex, lengthOfBodyFromHttpHeader);
        }
        else
        {
            packetBody = new byte[lengthOfBodyFromHttpHeader];
            Array.Copy(_buffer, httpHeaderIndex, packetBody, 0, lengthOfBodyFromHttpHeader);
        }

        // TakeCommand advances searchIndex past each 1-byte marker. Bytes after the last marker in
        // the body are not turned into a command.
        var searchIndex = 0;
        while (true)
        {
            var found = TakeCommand(packetBody, searchIndex, ref searchIndex, httpHeaderLines, logger, service);
            if (!found)
                break;
        }

		
		return true;
    }

    /// <summary>
    /// Scans from firstIndex to the next byte of value 1 and decodes the bytes before it as UTF-8.
    /// Example: the data 61 62 01 63 01 gives "ab" with lastIndex 3, then "c" with lastIndex 5,
    /// then false.
    /// </summary>
    private static bool TakeCommand(byte[] data, int firstIndex, ref int lastIndex, string[] httpHeaderLines, ILogger logger, ISocketService service)
    {
        for (var i = firstIndex; i < data.Length; i++)
        {
            if (!isCommandEnd(data, i))
                continue;

            var commandLine = Encoding.UTF8.GetString(data, firstIndex, (i - firstIndex));

            if (!string.IsNullOrEmpty(commandLine))
            {
                var command = ServerCommandPool.Instance.GetTcpCommandRaw(commandLine, logger);
                command.Socket = connection;

                if (service != null)
                    service.ReceiveQueue.Enqueue(command);
            }
            else
            {
                // An empty command comes from a marker at firstIndex, such as two markers in a
                // row. It is logged with the full byte dump and not enqueued, but parsing
                // continues past it.
                if (logger != null)
                {
                    logger.Send("Обнаружена пустая строка при разборе пакета");
                    logger.Send("Заголовок пакета: " + string.Join("\r\n", httpHeaderLines));
                    logger.Send("Содержимое пакета:");

                    for (var k = 0; k < data.Length; k++)
                    {
                        if (k == firstIndex)
                        {
                            logger.Send(data[k] + " Соответствует firstIndex");
                        }
                        else if (k == i)
                        {
                            logger.Send(data[k] + " Соответствует i");
                        }
                        else
                        {
                            logger.Send(data[k].ToString());
                        }
                    }
                }
            }

            lastIndex = i + 1;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Naive byte search. length is an exclusive end index, not a count, and the result is an
    /// absolute index or -1. A match may not extend past length, so a terminator cut off at the end
    /// of the data is not found.
    /// </summary>
    public static int IndexOf(byte[] source, int startIndex, int length, params byte[] sublist)
    {
        for (int index = startIndex; index < length; index++)
        {
            int subindex = 0;
            while (subindex < sublist.Length && index + subindex < length && source[index + subindex] == sublist[subindex])
            {
                subindex++;
            }
            
            if (subindex == sublist.Length)
            {
                return index;
            }
        }
        return -1;
    }

    private static int getHttpLength(string[] httpHeaders)
    {
        var strValue = getHttpParameter(httpHeaders, "Content-Length");

        int length;
        if (int.TryParse(strValue, out length))
            return length;
        
        return -1;
    }

    private static string[] getHttpHeader(byte[] buffer, int startIndex, int finishIndex)
    {
        // The decoded text includes the trailing CRLF pair; RemoveEmptyEntries drops the resulting
        // blank lines, leaving the first line and the header fields.
        var headerStr = Encoding.UTF8.GetString(buffer, startIndex, finishIndex - startIndex);
        return headerStr.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
    }

    private static string getHttpParameter(string[] httpHeaders, string httpParameter)
    { 
        for (int i = 0; i < httpHeaders.Length; i++)
        {
            var line = httpHeaders[i];
            // The first line that contains the name anywhere wins. The value is the text between
            // the first and second colon, trimmed, so "Content-Length: 25" yields "25".
            if (line.Contains(httpParameter))
            {
                return line.Split(new[] {':'})[1].Trim();
            }
        }
        return null;
    }

    private static int getHttpType(string[] httpHeaders, ILogger logger)
    {
        var paramName = "Content-Type";
        var paramValue = getHttpParameter(httpHeaders, paramName);

        // Matching is exact and case-sensitive. A missing header gives null, which falls to
        // default and throws.
        switch (paramValue)
        {
            case "application/zip":
                return (int)HttpType.PackedBinary;
            case "application/binary":
                return (int)HttpType.UnpackedBinary;
            default:
                if (logger != null)
                {
                    logger.Send("Ошибка при определении HttpType");
                }
                throw new Exception("Can't find protocol: " + paramValue );
        }
    }

    private static byte[] unpackBuffer(byte[] buffer, int start, int count)
    {
        var resultStream = GetAsStreamZlib(buffer, start, count);
        return resultStream.ToArray();
    }

    private static bool isCommandEnd(byte[] data, int i)
    {
        return (data[i] == 1);
    }

    private static MemoryStream GetAsStreamZlib(byte[] fileData, int first_index, int count)
    {
        var zlibStream = new ZInputStream(new MemoryStream(fileData, first_index, count));
        // The output stream starts at twice the compressed size and grows as needed.
        var returnStream = new MemoryStream(count * 2);

        int data = 0;
        int stream_end = -1;

        // Copies one byte at a time until Read returns -1 at the end of the inflated stream.
        while (stream_end != (data = zlibStream.Read()))
        {
            returnStream.WriteByte((byte)data);
        }

        returnStream.Seek(0, SeekOrigin.Begin);
        return returnStream;
    }

    #endregion used methods

}
