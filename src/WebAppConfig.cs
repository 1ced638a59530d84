/*
 * Fills application settings from a resource whose Data is a Hashtable. Every section and key is
 * optional: only keys that are present overwrite a value. Anything absent keeps its field
 * initializer or the value it had in the base config. Values read with Convert throw on malformed
 * text, and that exception ends Read, so later sections are not applied. The few values read with
 * TryParse keep their old value instead. The payment properties return the parsed fields;
 * PaymentUrl and PaymentTokenUrl add query text to the configured payment URL.
 */
using UnityEngine;
using System;
using System.Net;
using System.Globalization;
using System.Collections;

internal class WebAppConfig : AppConfig
{
    /// <summary>
    /// Used until a non-empty downloadresource.graph_server list replaces it in Read.
    /// </summary>
    private string graphServer = "http://www.test.studio.example/shooter_web_res";
    private string paymentPoint = string.Empty;
    private string paymentImage = string.Empty;
    private int paymentButton = 0;
    private bool paymentConfirm = false;
    private int freeButton = 0;
    
    public WebAppConfig()
    {
    }

    /// <summary>
    /// WebPathBuilder builds every resource URL from this value.
    /// </summary>
    public override string GraphServer
    {
        get { return this.graphServer; }
    }

    /// <summary>
    /// A null resource, or Data that is not a Hashtable, leaves the config unchanged.
    /// </summary>
    public override void Read(IResource resource)
    {
        if (resource == null)
            return;

        Hashtable data = resource.Data as Hashtable;
        if (data == null)
            return;

        Hashtable srvConnection = data["srv_connection"] as Hashtable;
        if (srvConnection != null)
        {
            // The list is cleared as soon as the section exists, so a missing or invalid host or
            // port leaves no auth endpoint at all.
            this.authServerEndPoints.Clear();

            int port = -1;
            string host = string.Empty;
            if (srvConnection["host"] != null)
                host = srvConnection["host"].ToString();
            if (srvConnection["port"] != null)
                port = Convert.ToInt32(srvConnection["port"].ToString());

            if (port > 0 && !String.IsNullOrEmpty(host))
            {
                // A host that is not a literal IP address is resolved by name. If that fails, no
                // endpoint is added.
                IPAddress ipAddress;
                // IPAddress.TryParse sets ipAddress to null on failure. If DNS also fails or
                // returns nothing, it stays null and no endpoint is added.
                if (!IPAddress.TryParse(host, out ipAddress))
                {
                    try
                    {
                        IPAddress[] addresses = Dns.GetHostAddresses(host);
                        if (addresses != null && addresses.Length > 0)
                            ipAddress = addresses[0];
                    }
                    catch (Exception) { }
                }
                if (ipAddress != null)
                {
                    this.authServerEndPoints.Add(new IPEndPoint(ipAddress, port));
                }

            }
        }

        Hashtable downloadResource = data["downloadresource"] as Hashtable;
        if (downloadResource != null)
        {
            var graph_server = downloadResource["graph_server"] as ArrayList;
            // The value must be an ArrayList; an empty list leaves both graphServers and
            // graphServer as they were.
            if (graph_server != null && graph_server.Count > 0)
            {
                this.graphServers.Clear();
                for (int i = 0; i < graph_server.Count; i++)
                {
                    this.graphServers.Add(graph_server[i].ToString());                    
                }
                // The first listed server becomes the one GraphServer returns.
                this.graphServer = this.graphServers[0];
            }            
        }
        
        if (data["excluded_languages"] != null)
        {
            // Comma-separated integer codes, so "3,7" adds 3 and 7. Codes are appended to the
            // existing set without clearing it. An empty item, as from a trailing comma, throws
            // FormatException.
            string[] excludedLngs = data["excluded_languages"].ToString().Split(',');
            for (int i = 0; i < excludedLngs.Length; i++)
            {
                this.excludedLanguages.Add(Convert.ToInt32(excludedLngs[i]));
            }
        }

        // Read before client_language, because that block starts from defaultLanguage and falls
        // back to it.
        if (data["defaultlanguage"] != null)
            this.defaultLanguage = Convert.ToInt32(data["defaultlanguage"].ToString());
        // Picks the first code in Settings.cods whose culture's two-letter ISO name appears in
        // client_language; for example, "en-US" contains "en". The result is applied only if it is
        // not in excludedLanguages. Otherwise defaultLanguage stays as it was.
        if (data["client_language"] != null)
        {
            int code = this.defaultLanguage;
            string clientLng = data["client_language"].ToString();
            for (int i = 0; i < this.Settings.cods.Length; i++)
            {
                CultureInfo cln = null;
                try
                {
                    // An unknown culture code throws an ArgumentException-derived exception, which
                    // is caught so the alternate table can be tried.
                    cln = new CultureInfo(this.Settings.cods[i], false);
                }
                catch (ArgumentException){}

                if (cln == null)
                {
                    // Rows of altCods whose second column equals the code supply an alternate
                    // culture identifier in their first column. The loop stops at the first one
                    // that matches client_language.
                    for (int k = 0; k < this.Settings.altCods.GetLength(0); k++)
                    {
                        if (this.Settings.altCods[k, 1] == this.Settings.cods[i])
                        {
                            try
                            {
                                cln = new CultureInfo(this.Settings.altCods[k, 0], false);
                            }
                            catch { }
                            if (cln != null && clientLng.Contains(cln.TwoLetterISOLanguageName))
                                break;
                        }
                    }
                }
                // Codes with no usable culture are skipped.
                if (cln == null)
                    continue;

                if (cln != null && clientLng.Contains(cln.TwoLetterISOLanguageName))
                {
                    code = this.Settings.cods[i];               
                    break;
                }
            } 
            
            if(!excludedLanguages.Contains(code))
                this.defaultLanguage = code;
        }

        Hashtable logger = data["logger"] as Hashtable;
        if (logger != null)
        {
            if (logger["sos_enabled"] != null)
                this.SosEnabled = Convert.ToBoolean(logger["sos_enabled"].ToString());
            if (logger["sos_host"] != null)
                this.SosIp = logger["sos_host"].ToString();
            if (logger["sos_port"] != null)
            {
                int port = 0;
                // An unparsable sos_port keeps the previous SosPort.
                if (int.TryParse(logger["sos_port"].ToString(), out port))
                    this.SosPort = port;
            }

            if (logger["sentry_enabled"] != null)
                this.SentryEnabled = Convert.ToBoolean(logger["sentry_enabled"].ToString());
            if (logger["dsn_url"] != null)
                this.DsnUrl = logger["dsn_url"].ToString();
            if (logger["current_browser"] != null)
            {
                CurrentBrowser = logger["current_browser"].ToString();                
            }
        }

        if (data["game_token"] != null)
            this.GameToken = data["game_token"].ToString();
        if (data["help_url"] != null)
            this.helpUrl = data["help_url"].ToString();
        if (data["register_url"] != null)
            this.registerUrl = data["register_url"].ToString();
        if (data["ping_warning"] != null)
            this.pingWarningThreshold = Convert.ToSingle(data["ping_warning"].ToString());
        if (data["fake_auth"] != null)
            this.fakeAuth = Convert.ToBoolean(data["fake_auth"].ToString());

        Hashtable external = data["external"] as Hashtable;
        if (external != null)
        {
            // Every payment and free key is read only when payment_button is present. An
            // unparsable button value keeps the old button, but the other keys are still read.
            if (external["payment_button"] != null)
            {
                int btn = 0;
                if (int.TryParse(external["payment_button"].ToString(), out btn))
                    this.paymentButton = btn;
                if (external["payment_url"] != null)
                    this.paymentUrl = external["payment_url"].ToString();
                if (external["payment_points"] != null)
                    this.paymentPoint = external["payment_points"].ToString();
                if (external["payment_image"] != null)
                    this.paymentImage = external["payment_image"].ToString();
                if (external["payment_confirm"] != null)
                    this.paymentConfirm = external["payment_confirm"].ToString() == "true";
                int freeBtn = 0;
                if (external["free_button"] != null && int.TryParse(external["free_button"].ToString(), out freeBtn))
                    this.freeButton = freeBtn;
                if (external["free_url"] != null)
                    this.freeUrl = external["free_url"].ToString();
            }
        }

        Hashtable gameAccount = data["game_account"] as Hashtable;
        if (gameAccount != null)
        {
            this.ProfileInfo = new SocialFriendInfo(gameAccount);
			// The payment currency is copied from the parsed profile, so it changes only when
			// game_account is present.
			this.PaymentCurrency = this.ProfileInfo.Currency;
        }

		Hashtable analytics = data["tracking"] as Hashtable;
		if (analytics != null) 
		{
			if (analytics["fts_enable"] != null)
				this.AnalyticsEnable = Convert.ToBoolean(analytics["fts_enable"].ToString());
			if (analytics["fts_url"] != null)
				this.AnalyticsUrl = analytics["fts_url"].ToString();
			if (analytics["fts_project"] != null)
				this.AnalyticsProjectKey = analytics["fts_project"].ToString();
			if (analytics["fts_session"] != null)
				this.AnalyticsSession = analytics["fts_session"].ToString();

		}
        Hashtable socials = data["social_networks"] as Hashtable;
        if(socials != null)
        {
            // The social network section is parsed by Settings; this method only passes it on.
            Settings.ParseSocials(socials);           
        }
        
        if (data["local_ip"] != null)
            this.LocalIP = data["local_ip"].ToString();

        Hashtable ratingServer = data["rating_server"] as Hashtable;
        if (ratingServer != null)
        {
            if (ratingServer["host"] != null)
                this.RatingIP = ratingServer["host"].ToString();
            if (ratingServer["port"] != null)
                this.RatingPort = Convert.ToInt32(ratingServer["port"].ToString());

        }
    }

    public override int PaymentButton
    {
        get { return paymentButton; }
    }

    public override int FreeButton
    {
        get { return this.freeButton; }
    }

    public override string PaymentUrl
    {
        get
        {
            // Returns a format template whose {0} and {1} the caller fills. The placeholders are
            // appended directly, so any separator must already end payment_url.
            return this.paymentUrl + "uid={0}&token={1}";
        }
    }

    public override string PaymentTokenUrl
    {
        get
        {
            // Built on each read, so it uses the GameToken current at that moment.
            return this.paymentUrl + "token=" + this.GameToken;
        }
    }

    public override string PaymentPoint
    {
        get { return paymentPoint; }
    }

    public override string PaymentImage
    {
        get { return paymentImage; }
    }

    public override bool PaymentConfirm
    {
        get { return paymentConfirm; }
    }
}
