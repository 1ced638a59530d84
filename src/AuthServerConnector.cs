using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Jalvivio.Utils.Sockets;
using UnityEngine;

/// <summary>
/// Asks the auth server for a login: one "DS01" command in the project's TCP framing (an HTTP POST
/// envelope around "SSCC\nparam..." lines ended by 0x01), answered by one "DS01" command whose
/// first parameter is an Errors code. On success the answer goes on with the login id, the lobby
/// ticket, the number of lobby addresses and each address as ip and port. With checkVersionOnly
/// the server only checks the version and answers with the code alone.
/// The exchange runs off the main thread; the events are raised from Update, on the main thread.
/// </summary>
internal class AuthServerConnector : MonoBehaviour
{
    /// <summary>
    /// Result codes of an auth request. The numbers cross the network: the auth server sends them
    /// as the first parameter of its answer.
    /// </summary>
    public enum Errors
    {
        Success = 0,
        ServiceNotAvailable = 1,
        BadRersponce = 2,
        OldVersion = 3,
        VersionNotAvailable = 4,
        MaxLobbyOnline = 5,
        NoGameServersAvailable = 6,
    }

    public delegate void AuthRequestSuccessHandler(AuthServerConnector sender, PlayerLoginData playerLoginData);
    public delegate void AuthRequestFailedHandler(AuthServerConnector sender, Errors error);

    public event AuthRequestSuccessHandler OnAuthRequesSuccess;
    public event AuthRequestFailedHandler OnAuthRequestFailed;

    public const string SystemCode = "DS";
    public const string AuthCommand = "01";

    private const int ConnectTimeoutMs = 10 * 1000;
    private const int AnswerTimeoutMs = 30 * 1000;
    private static readonly byte[] HttpEndOfHeader = Encoding.UTF8.GetBytes("\r\n\r\n");

    private ILogger logger;
    private bool checkVersionOnly;
    private Task<string> request;

    /// <summary>
    /// Starts the request; one connector serves one request.
    /// </summary>
    public void Connect(ILogger logger, string deviceUniqId, IPEndPoint endPoint, string version, string loginExternId,
                        int affilateId, int subAffilateId, string affilateParam, bool checkVersionOnly, string lngCode)
    {
        this.logger = logger;
        this.checkVersionOnly = checkVersionOnly;

        ISocketCommand command = ServerCommandPool.Instance.GetTcpCommand(SystemCode, AuthCommand, logger);
        command.AddParameter(deviceUniqId ?? string.Empty);
        command.AddParameter(version ?? string.Empty);
        command.AddParameter(loginExternId ?? string.Empty);
        command.AddParameter(affilateId);
        command.AddParameter(subAffilateId);
        command.AddParameter(affilateParam ?? string.Empty);
        command.AddParameter(checkVersionOnly);
        command.AddParameter(lngCode ?? string.Empty);
        byte[] data = Encoding.UTF8.GetBytes(command.ToNetStringMessage());
        command.Release();

        if (logger != null)
            logger.Send("Auth ~ Connect to " + endPoint + ", version = " + version + ", check version only = " + checkVersionOnly);

        request = Task.Run(() => Exchange(endPoint, data));
    }

    /// <summary>
    /// Sends the request and returns the body of the first answer packet, or null when the server
    /// can't be reached or closes before answering.
    /// </summary>
    private static string Exchange(IPEndPoint endPoint, byte[] data)
    {
        try
        {
            using (var client = new TcpClient(endPoint.AddressFamily))
            {
                if (!client.ConnectAsync(endPoint.Address, endPoint.Port).Wait(ConnectTimeoutMs))
                    return null;
                client.ReceiveTimeout = AnswerTimeoutMs;
                NetworkStream stream = client.GetStream();
                stream.Write(data, 0, data.Length);

                var received = new List<byte>();
                var buffer = new byte[4096];
                int bodyStart = -1;
                int bodyLength = -1;
                while (true)
                {
                    int count = stream.Read(buffer, 0, buffer.Length);
                    if (count <= 0)
                        return null;
                    for (int i = 0; i < count; i++)
                        received.Add(buffer[i]);

                    byte[] all = received.ToArray();
                    if (bodyStart < 0)
                    {
                        int headerEnd = TcpReceiveBufferParser.IndexOf(all, 0, all.Length, HttpEndOfHeader);
                        if (headerEnd <= 0)
                            continue;
                        bodyStart = headerEnd + HttpEndOfHeader.Length;
                        bodyLength = GetContentLength(Encoding.UTF8.GetString(all, 0, headerEnd));
                        if (bodyLength < 0)
                            return string.Empty;
                    }
                    if (all.Length - bodyStart >= bodyLength)
                        return Encoding.UTF8.GetString(all, bodyStart, bodyLength);
                }
            }
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static int GetContentLength(string header)
    {
        foreach (string line in header.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
        {
            int colon = line.IndexOf(':');
            int length;
            if (colon > 0 && line.Substring(0, colon).Trim() == "Content-Length" &&
                int.TryParse(line.Substring(colon + 1).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out length))
                return length;
        }
        return -1;
    }

    private void Update()
    {
        if (request == null || !request.IsCompleted)
            return;

        string body = request.Result;
        request = null;

        if (body == null)
        {
            Fail(Errors.ServiceNotAvailable);
            return;
        }

        ISocketCommand answer = null;
        foreach (string line in body.Split('\x0001'))
        {
            if (line.Length >= 4 && line.StartsWith(SystemCode + AuthCommand, StringComparison.Ordinal))
            {
                answer = ServerCommandPool.Instance.GetTcpCommandRaw(line, logger);
                break;
            }
        }
        if (answer == null)
        {
            Fail(Errors.BadRersponce);
            return;
        }

        Errors error = Errors.BadRersponce;
        PlayerLoginData loginData = null;
        try
        {
            answer.SaveParameters = false;
            answer.Reset();
            error = (Errors)answer.NextAsInteger();
            if (error == Errors.Success && !checkVersionOnly)
            {
                loginData = new PlayerLoginData();
                loginData.LoginId = answer.NextAsInteger();
                loginData.LobbyTicket = answer.NextAsString();
                int lobbyCount = answer.NextAsInteger();
                for (int i = 0; i < lobbyCount; i++)
                {
                    IPAddress ip = IPAddress.Parse(answer.NextAsString());
                    loginData.IpPointsLobby.Add(new IPEndPoint(ip, answer.NextAsInteger()));
                }
                if (loginData.IpPointsLobby.Count == 0)
                    error = Errors.NoGameServersAvailable;
            }
        }
        catch (Exception ex)
        {
            if (logger != null)
                logger.Send("Auth ~ Bad answer", ex.ToString(), ErrorLevel.error);
            error = Errors.BadRersponce;
        }
        finally
        {
            answer.Release();
        }

        if (error != Errors.Success)
        {
            Fail(error);
            return;
        }

        if (logger != null)
            logger.Send(checkVersionOnly ? "Auth ~ Version ok" : "Auth ~ Login id = " + loginData.LoginId + ", lobby = " + loginData.IpPointsLobby[0]);
        if (OnAuthRequesSuccess != null)
            OnAuthRequesSuccess(this, loginData);
    }

    private void Fail(Errors error)
    {
        if (logger != null)
            logger.Send("Auth ~ Request failed: " + error, ErrorLevel.warning);
        if (OnAuthRequestFailed != null)
            OnAuthRequestFailed(this, error);
    }
}
