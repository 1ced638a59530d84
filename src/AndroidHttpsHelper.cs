using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

/// <summary>
/// Checks the server certificates of the game's HTTPS requests while it runs: a certificate is
/// accepted only when it has no policy error, and every rejection is logged with its reason.
/// </summary>
class AndroidHttpsHelper : IGameManager
{
    public AndroidHttpsHelper(ILogger logger)
        : base(logger)
    {
    }

    public override void Start()
    {
        base.Start();
        ServicePointManager.ServerCertificateValidationCallback = ValidateCertificate;
    }

    public override void Dispose()
    {
        ServicePointManager.ServerCertificateValidationCallback = null;
        base.Dispose();
    }

    private bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
    {
        if (errors == SslPolicyErrors.None)
        {
            return true;
        }
        if (Logger != null)
        {
            Logger.Send("Https ~ Certificate rejected: " + errors + (certificate != null ? ", subject = " + certificate.Subject : string.Empty), ErrorLevel.error);
        }
        return false;
    }
}
