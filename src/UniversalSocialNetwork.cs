/*
 * Combines the JavaScript web backend and the URL-based standalone backend behind one
 * ISocialNetwork. It chooses a backend per network from the RequestType of that network's social
 * filter in the settings. Url filters go to the standalone backend and Js filters to the web
 * backend. Disabled or unknown networks are ignored.
 */
using Assets.Scripts.Server;
internal class UniversalSocialNetwork : ISocialNetwork
{
    private WebSocialNetwork web;
    private StandaloneSocialNetwork standalone;
    private AppConfig cfg;

    public UniversalSocialNetwork(WebSocialNetwork web, StandaloneSocialNetwork standalone, AppConfig cfg)
    {
        this.web = web;
        this.standalone = standalone;
        this.cfg = cfg;
    }

    /// <summary>
    /// Either backend may be null here, but the routing methods call the chosen one without a
    /// check. A backend must therefore exist for every RequestType that the enabled filters use.
    /// </summary>
    public override void Start()
    {
        base.Start();
        if (web != null)
        {
            web.Start();
        }

        if (standalone != null)
        {
            standalone.Start();
        }
    }

    public override void GetFriends(string filterUrl, string filterText, string externMod)
    {
        if (!string.IsNullOrEmpty(externMod))
        {
            SocialFilterInfo info = cfg.Settings.GetSocialFilterInfo(externMod);
            if (info != null && info.Enable)
            {
                // RequestType values other than Url and Js fall through the switch without any
                // call.
                switch (info.RequestType)
                {
                    case WebRequestType.Url:
                        standalone.GetFriends(filterUrl, filterText, externMod);
                        break;
                    case WebRequestType.Js:
                        web.GetFriends(filterUrl, filterText, externMod);
                        break;
                }
            }
        }
        else
        {
            // Each enabled filter forwards the empty externMod, not its own. The chosen backend
            // therefore receives one unfiltered call per matching filter, so two enabled Url
            // filters mean two full walks in the standalone backend.
            SocialFilterInfo[] infos = cfg.Settings.GetSocialFilterInfos();
            for (int i = 0; i < infos.Length; i++)
            {
                if (infos[i].Enable)
                {
                    switch (infos[i].RequestType)
                    {
                        case WebRequestType.Url:
                            standalone.GetFriends(filterUrl, filterText, externMod);
                            break;
                        case WebRequestType.Js:
                            web.GetFriends(filterUrl, filterText, externMod);
                            break;
                    }
                }
            }
        }
    }

    public override void Invite(string inviteParam, string externMod)
    {
        // Invite and Public always look up a single filter for the given externMod. Unlike
        // GetFriends, they have no walk over all filters when externMod is empty.
        SocialFilterInfo info = cfg.Settings.GetSocialFilterInfo(externMod);
        if (info != null && info.Enable)
        {
            switch (info.RequestType)
            {
                case WebRequestType.Url:
                    standalone.Invite(inviteParam, externMod);
                    break;
                case WebRequestType.Js:
                    web.Invite(inviteParam, externMod);
                    break;
            }
        }
    }

    public override void Public(string publicParam, string publicText, string externMod)
    {
        SocialFilterInfo info = cfg.Settings.GetSocialFilterInfo(externMod);
        if (info != null && info.Enable)
        {
            switch (info.RequestType)
            {
                case WebRequestType.Url:
                    standalone.Public(publicParam, publicText, externMod);
                    break;
                case WebRequestType.Js:
                    web.Public(publicParam, publicText, externMod);
                    break;
            }
        }
    }
}
