/// <summary>
/// Listens for the Android install referrer and stores affiliate tracking from it in AppConfig. The
/// referrer is read as &amp;-separated key=value pairs. The value of the first i key with at least
/// three dot-separated parts supplies the affiliate id, sub id and parameter.
/// </summary>
internal class TrackReferrerService : IGameManager
{
    private AppConfig cfg;

    public TrackReferrerService(ILogger logger, AppConfig cfg) : base(logger)
    {
        this.cfg = cfg;
    }

    /// <summary>
    /// Subscribes to the native listener event. Nothing is written to the config until the referrer
    /// arrives.
    /// </summary>
    public override void Start()
    {
        base.Start();
        ILogger.Instance.Send("OnTrackServiceFetchReferrer: start");
        AndroidNativeListener.Instance.TrackServiceFetchReferrer +=
            OnTrackServiceFetchReferrer;
    }

    private void OnTrackServiceFetchReferrer(string referrer)
    {
        ILogger.Instance.Send("OnTrackServiceFetchReferrer: referrer = " + referrer);
        int id = 0;
        int subId = 0;
        string param = string.Empty;

        string[] arr = referrer.Split('&');
        for (int i = 0; i < arr.Length; i++)
        {
            // Only the text between the first and second = is used as the value, so a=b=c yields
            // b.
            string[] p = arr[i].Split('=');
            if (p.Length < 2)
            {
                continue;
            }

            if (p[0] != "i")
            {
                continue;
            }

            ILogger.Instance.Send(
                "OnTrackServiceFetchReferrer: Found tracking info: " + p[1]);

            {
                string[] tracking = p[1].Split('.');
                // A malformed i value is logged and skipped, so a later i pair can still supply
                // the data.
                if (tracking.Length < 3)
                {
                    ILogger.Instance.Send(
                        "OnTrackServiceFetchReferrer: Tracking info is incorrect",
                        ErrorLevel.error);
                    continue;
                }

                // A failed TryParse leaves id at 0, which the error log then prints. The loop
                // still stops after this entry and keeps whatever did parse.
                if (int.TryParse(tracking[0], out id))
                {
                    ILogger.Instance.Send("OnTrackServiceFetchReferrer: id = " + id);   
                }
                else
                {
                    ILogger.Instance.Send("OnTrackServiceFetchReferrer: id = " + id + " is incorrect", ErrorLevel.error);
                }

                if (int.TryParse(tracking[1], out subId))
                {
                    ILogger.Instance.Send("OnTrackServiceFetchReferrer: sub_id = " + subId);   
                }
                else
                {
                    ILogger.Instance.Send("OnTrackServiceFetchReferrer: sub_id = " + subId + " is incorrect", ErrorLevel.error);
                }

                // Parts after the third are ignored. For example, i=12.3.abc.x gives id 12, sub id
                // 3 and param abc.
                param = tracking[2];
                ILogger.Instance.Send("OnTrackServiceFetchReferrer: param = " + param);
                break;
            }
        }

        // These are written unconditionally, so a referrer without a usable i pair resets the
        // affiliate values to 0, 0 and empty.
        cfg.AffilateId = id;
        cfg.SubAffilateId = subId;
        cfg.AffilateParam = param;
    }
}
