/*
 * Owns the social-network backends for the running platform and tells callers which one to use.
 * Start must run first: it registers the backends the platform supports and starts each one. These
 * are the web JavaScript bridge, Facebook plus guest on mobile, or the URL-based backend on
 * desktop and editor. GetSocial then looks up the backend for the platform. On Android, the guest
 * choice remembered from the last GetSocial(bool) call decides between Facebook and guest.
 */
using System.Collections.Generic;

internal class SocialNetworkManager : IGameManager
{
    private static SocialNetworkManager instance = null;

    private ExternalInterface javaScript;
    private AppConfig cfg;
    private NetworkManager networkManager;
    private readonly Dictionary<SocialPlatform, ISocialNetwork> socials = new Dictionary<SocialPlatform, ISocialNetwork>();
    /// <summary>
    /// Shared between calls: the parameterless GetSocial reuses whatever the last GetSocial(bool)
    /// stored, which is false until then.
    /// </summary>
    private bool isGuest;

    public SocialNetworkManager(ILogger logger, ExternalInterface javaScript, AppConfig cfg, NetworkManager networkManager) : base(logger)
    {
        this.javaScript = javaScript;
        this.cfg = cfg;
        this.networkManager = networkManager;
    }

    public static SocialNetworkManager Instance
    {
        get { return instance; }
    }

    public static void SetInstance(SocialNetworkManager theInstance)
    {
        instance = theInstance;
    }

    public override void Start()
    {
        base.Start();
        switch (AppConfig.GetCurrentPlatform())
        {
            case TargetPlatform.Web:
                socials.Add(SocialPlatform.WebNative, new WebSocialNetwork(javaScript));
                break;
            case TargetPlatform.iOS:
            case TargetPlatform.Android:
                socials.Add(SocialPlatform.Facebook, new FacebookSocialNetwork(cfg, networkManager));
                socials.Add(SocialPlatform.Guest, new GuestSocialNetwork());
                break;
            case TargetPlatform.Standalone:
            case TargetPlatform.Editor:
                socials.Add(SocialPlatform.UrlBased, new StandaloneSocialNetwork(cfg, networkManager));
                break;
        }

        // Every registered backend is started once here, including ones GetSocial never returns,
        // such as Facebook on iOS.
        foreach (ISocialNetwork socialNetwork in socials.Values)
        {
            socialNetwork.Start();
        }
    }

    public ISocialNetwork GetSocial()
    {
        return GetSocialInternal();
    }

    public ISocialNetwork GetSocial(bool isGuest)
    {
        this.isGuest = isGuest;
        return GetSocialInternal();
    }

    /// <summary>
    /// Returns null when the platform's backend is not registered, for example before Start or on a
    /// platform Start does not handle. iOS always gets the guest backend, and only Android looks at
    /// isGuest.
    /// </summary>
    private ISocialNetwork GetSocialInternal()
    {
        ISocialNetwork value = null;
        switch (AppConfig.GetCurrentPlatform())
        {
            case TargetPlatform.Web:
                if (!socials.TryGetValue(SocialPlatform.WebNative, out value))
                {
                    return null;
                }
                break;
            case TargetPlatform.Standalone:
            case TargetPlatform.Editor:
                if (!socials.TryGetValue(SocialPlatform.UrlBased, out value))
                {
                    return null;
                }
                break;
            case TargetPlatform.iOS:
                if (!socials.TryGetValue(SocialPlatform.Guest, out value))
                {
                    return null;
                }
                break;
            case TargetPlatform.Android:
                if (!isGuest)
                {
                    if (!socials.TryGetValue(SocialPlatform.Facebook, out value))
                    {
                        return null;
                    }
                }
                else
                {
                    if (!socials.TryGetValue(SocialPlatform.Guest, out value))
                    {
                        return null;
                    }
                }
                break;
        }

        return value;
    }
}
