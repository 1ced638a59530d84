/*
 * Converts socket commands to and from their text form. Parse splits an incoming string into a
 * two-character System, a two-character Command and parameter bytes indexed by ByteArray.Decode.
 * ToNetStringMessage rebuilds the "SystemCommand\nparam\nparam" body, ends it with a 0x01
 * character and puts an HTTP POST header before it whose Content-Length is the body's UTF-8 byte
 * count. Parameter buffers are kept for reuse, and on release the command returns to
 * ServerCommandPool after oversized buffers are dropped.
 */
namespace Jalvivio.Utils.Sockets
{
    using System;
    using System.Text;

    class TcpServerCommand : SocketCommand
    {
		public static string CommandFormat = "{0}{1}";

        public TcpServerCommand(ILogger logger)
            : base(logger)
        { }

		public override string ToNetStringMessage()
        {
            // A 128-slot index array is kept and reused for up to 128 entries; a larger count gets
            // a one-off array of count+1, which ResetParams later drops.
            int qliLength = ByteArray.GetIndexCounter(this.ByteParams, 0, this.ByteParamsLogicalLength);
            if (qliLength <= 128)
            {
                if (this.Indexes == null)
                {
                    this.Indexes = new int[128];
                }
            }
            else
            {
                this.Indexes = new int[(qliLength + 1)];
            }

            ByteArray.Decode(this.ByteParams, 0, this.ByteParamsLogicalLength, this.Indexes, out this.IndexesLogicalLength);
            StringBuilder str = ObjectPoolSB.GetObject();
            try
            {
                str.AppendFormat(TcpServerCommand.CommandFormat, this.System, this.Command);

                // The loop treats IndexesLogicalLength - 1 as the parameter count: with System
                // "ab", Command "cd" and IndexesLogicalLength 3 the body becomes "abcd\n" +
                // AsString(0) + "\n" + AsString(1).
                if (((this.IndexesLogicalLength - 1) > 0))
                {
                    str.Append('\n');
                }

                for (int i = 0; (i < (this.IndexesLogicalLength - 1)); i++)
                {
                    str.AppendFormat("{0}{1}", ((i == 0) ? string.Empty : "\n"), this.AsString(i));
                }

                if (this.IndexesLogicalLength > 1)
                {
                    string tmpStr = str.ToString();
                    // Skipping five characters removes the four-character System+Command header
                    // and its newline, leaving only the parameters; this relies on both parts
                    // being two characters, as Parse sets them.
                    this.ParametersString = tmpStr.Substring(5, tmpStr.Length - 5);
                }
                else
                {
                    this.ParametersString = string.Empty;
                }
                // The 0x01 terminator is added after ParametersString is taken, so it is not part
                // of that string but is counted in Content-Length.
                str.Append('\x0001');

                // Content-Length must be a byte count, so the body is encoded to UTF-8 instead of
                // using str.Length; the two differ as soon as a parameter holds non-ASCII text.
                int len = global::System.Text.Encoding.UTF8.GetBytes(str.ToString()).Length;
                str.Insert(0, "POST /gd.html HTTP/1.1\r\nHost: FR\r\nContent-Length: " + len + "\r\nUser-Agent: Jalvivio/4\r\n\r\n"); 
                
                return str.ToString();
            }
            finally
            {
                // The pooled builder goes back in finally, so it is returned even if formatting
                // throws; the result string has already been copied out by then.
                ObjectPoolSB.Back(str);
            }
        }

        public override bool AsBoolean(int i)
        {
            // Negative values give false, the same as zero.
            return AsInteger(i) > 0;
        }

		public override void Parse(string commandString)
        {
            // Null and empty input both throw ArgumentNullException; beyond that, at least four
            // characters are needed for the System and Command substrings at the end.
            if (string.IsNullOrEmpty(commandString))
                throw new ArgumentNullException("commandString");

            if (this.ByteParams == null)
            {
                this.ByteParams = new byte[ByteParamsCapacity];
            }

            int logOffset;

            // If conversion into the current buffer fails for any reason, it retries once with a
            // new buffer of four bytes per input character; a second failure propagates to the
            // caller.
            try
            {
                ByteArray.StrToByteArray(commandString, this.ByteParams, 4, 0, out logOffset);
            }
            catch
            {
                this.ByteParams = new byte[commandString.Length * 4];
                ByteArray.StrToByteArray(commandString, this.ByteParams, 4, 0, out logOffset);
            }
            this.ByteParamsLogicalLength = logOffset;

            try
            {
                // Input shorter than five characters throws here and leaves ParametersString
                // empty.
                this.ParametersString = commandString.Substring(5, commandString.Length - 5);
            }
            catch
            { this.ParametersString = string.Empty; }


            int qliLen = ByteArray.GetIndexCounter(this.ByteParams, 0, this.ByteParamsLogicalLength);
            if (qliLen <= 128)
            {
                if (this.Indexes == null)
                {
                    this.Indexes = new int[128];
                }
            }
            else
            {
                this.Indexes = new int[qliLen + 1];
            }
            ByteArray.Decode(this.ByteParams, 0, this.ByteParamsLogicalLength, this.Indexes, out this.IndexesLogicalLength);

            this.Ticket = string.Empty;
            this.System = commandString.Substring(0, 2);
            this.Command = commandString.Substring(2, 2);

        }

        /// <summary>
        /// Clears the logical lengths and drops only buffers larger than the defaults
        /// (ByteParamsCapacity bytes, 128 indexes), so a pooled command does not hold a large
        /// allocation while normal-size buffers stay for reuse.
        /// </summary>
        protected void ResetParams()
        {
            this.ByteParamsLogicalLength = 0;
            this.IndexesLogicalLength = 0;
            this.ParametersString = string.Empty;
            if (this.ByteParams != null && this.ByteParams.Length > ByteParamsCapacity)
            {
                this.ByteParams = null;
            }
            if (this.Indexes != null && this.Indexes.Length > 128)
            {
                this.Indexes = null;
            }
        }

        /// <summary>
        /// Clears this command, dropping buffers above their normal capacity, and then returns it
        /// to the pool.
        /// </summary>
        protected override void FreeObject()
        {
            ResetParams();
            ServerCommandPool.Instance.FreeTcpCommand(this);
        }

		public override string ToString()
		{
			return string.Format("Command: {0},{1},{2},{3}", Ticket, this.System, Command, string.Join("|", Parameters.ToArray()));
		}
    }
}
