/*
 * Loads advert entries from the affiliate children of the Advert element and returns the ones
 * active right now, keyed by affiliate id. ServerAdvertInfo parses one entry, including its begin
 * and end times. GetClientInfo copies the display fields of each live entry into a
 * ClientAdvertInfo.
 */
using System.Collections.Generic;
using System;
using Assets.Scripts.Utils.Common;
using System.Xml;

class GlobalAdvertInfo
{
    private readonly List<ServerAdvertInfo> list = new List<ServerAdvertInfo>();

    public GlobalAdvertInfo(XmlNode node)
    {
        var LoginTag = node["Advert"];
        // Without an Advert element the list stays empty, and GetClientInfo returns an empty
        // dictionary.
        if (LoginTag == null)
            return;
           
        foreach (XmlNode advert in LoginTag.ChildNodes)
        {
            if (advert.Name != "affiliate")
                continue;

            var t = new ServerAdvertInfo(advert);
            list.Add(t);
        }
    }

    public Dictionary<int, ClientAdvertInfo> GetClientInfo()
    {
        var curr = DateTime.Now;
        var res = new Dictionary<int, ClientAdvertInfo>();
        foreach (var serverRow in list)
            if (serverRow.begin < curr && serverRow.end > curr )
            {
                var serverInfo = new ClientAdvertInfo
                                     {
                                         AdvertImage = serverRow.AdvertImage,
									 	 AdvertURL = serverRow.AdvertURL,
										 AdvertText = serverRow.AdvertText,
                                         AdvertTitle = serverRow.AdvertTitle,
                                         AdvertDate = serverRow.AdvertDate
                                     };
                // Rows that share an affiliate id overwrite earlier ones, so the last active row
                // in list order wins.
                res[serverRow.affiliateId] = serverInfo;
            }
        return res;
    }
}


class ServerAdvertInfo
{
    private const string DateTimeFormatInfo = "yyyy-dd-MM HH:mm:ss";

    public int affiliateId;
    public string AdvertText;
    public string AdvertTitle;
    public string AdvertDate;
    public string AdvertURL;
    public string AdvertImage;
    public DateTime begin;
    public DateTime end;

    public ServerAdvertInfo(XmlNode node)
    {
		AdvertURL = XmlUtils.getString(node, "URL", string.Empty);
		AdvertImage = XmlUtils.getString(node, "Image", string.Empty);
		
        var strBeginDateTime = XmlUtils.getString(node, "Begin", string.Empty);
        // A missing or unparsable Begin becomes DateTime.MinValue, so the advert has no start
        // limit.
        if (!DateTime.TryParseExact(strBeginDateTime, DateTimeFormatInfo, null,
                                    System.Globalization.DateTimeStyles.None, out begin))
            begin = DateTime.MinValue;


        var strEndDateTime = XmlUtils.getString(node, "End", string.Empty);
        // Likewise, a missing or unparsable End becomes DateTime.MaxValue, which leaves the advert
        // open-ended.
        if (!DateTime.TryParseExact(strEndDateTime, DateTimeFormatInfo, null,
                                    System.Globalization.DateTimeStyles.None, out end))
            end = DateTime.MaxValue;

        AdvertText = XmlUtils.getString(node, "Text", string.Empty);
        AdvertTitle = XmlUtils.getString(node, "Title", string.Empty);
        AdvertDate = XmlUtils.getString(node, "Date", string.Empty);

        // A missing Id defaults to 0, so all such adverts share key 0.
        affiliateId = XmlUtils.getInt(node, "Id", 0);
    }
}
