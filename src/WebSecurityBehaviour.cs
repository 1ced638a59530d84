using System;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Fetches the socket policy of a server before a web build may connect to it: sends
/// "&lt;policy-file-request/&gt;" to Ip and the given port and expects a cross-domain-policy answer. Raises
/// OnSocketPolicyError when the server can't be reached or answers something else.
/// </summary>
internal class WebSecurityBehaviour : MonoBehaviour
{
    private const int TimeoutMs = 3000;

    public event EventHandler OnSocketPolicyError;

    private Task<bool> prefetch;

    public string Ip { get; private set; }

    public void PrefetchSocketPolicy(string ip, int port)
    {
        Ip = ip;
        prefetch = Task.Run(() => Fetch(ip, port));
    }

    private static bool Fetch(string ip, int port)
    {
        try
        {
            using (var client = new TcpClient())
            {
                if (!client.ConnectAsync(ip, port).Wait(TimeoutMs))
                    return false;
                client.ReceiveTimeout = TimeoutMs;
                NetworkStream stream = client.GetStream();
                byte[] request = Encoding.ASCII.GetBytes("<policy-file-request/>\0");
                stream.Write(request, 0, request.Length);

                var answer = new StringBuilder();
                var buffer = new byte[1024];
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    answer.Append(Encoding.UTF8.GetString(buffer, 0, count));
                    if (answer.ToString().IndexOf('\0') >= 0 || answer.ToString().Contains("</cross-domain-policy>"))
                        break;
                }
                return answer.ToString().Contains("<cross-domain-policy");
            }
        }
        catch (Exception)
        {
            return false;
        }
    }

    private void Update()
    {
        if (prefetch == null || !prefetch.IsCompleted)
            return;

        bool ok = prefetch.Result;
        prefetch = null;
        if (!ok && OnSocketPolicyError != null)
        {
            OnSocketPolicyError(this, EventArgs.Empty);
        }
    }
}
