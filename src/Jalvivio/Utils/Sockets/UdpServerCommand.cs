/*
 * Encodes commands for datagrams in the same text format as TcpServerCommand. ToNetStringMessage
 * builds the identical "SystemCommand\nparams" body ending in 0x01 but returns it without the HTTP
 * header. Parsing and parameter storage are inherited, and released commands go back to the UDP
 * side of ServerCommandPool.
 */
using Jalvivio.Utils.Sockets;
using System.Text;

namespace Jalvivio.Utils.Sockets
{
class UdpServerCommand : TcpServerCommand
{
  
    public UdpServerCommand(ILogger logger)
        : base(logger)
    { }

    public override string ToNetStringMessage()
    {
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
                this.ParametersString = tmpStr.Substring(5, tmpStr.Length - 5);
            }
            else
            {
                this.ParametersString = string.Empty;
            }

            // With no header there is no Content-Length to compute, so the body is returned as
            // soon as the terminator is appended.
            str.Append('\x0001');

            return str.ToString();
        }
        finally
        {
            ObjectPoolSB.Back(str);
        }
    }

    /// <summary>
    /// Resets parameters through the inherited ResetParams, then returns the command to the UDP
    /// pool instead of the TCP one.
    /// </summary>
    protected override void FreeObject()
    {
        this.ResetParams();
        ServerCommandPool.Instance.FreeUdpCommand(this);
    }
}
}
