/*
 * Plain data holders for social filter settings. Each SocialFilterInfo carries its id, request
 * URL, filter, title, request type and a dictionary of FreeButtonInfo entries keyed by int, where
 * each entry says whether one button type is enabled and which URL parameters it adds.
 */
namespace Assets.Scripts.Server
{
    using System;
    using System.Collections.Generic;
    using uLink;

    class FreeButtonInfo
    {
        public bool Enable = false;
        public FreeButtonType ButtonType = FreeButtonType.None;
        public string UrlParams = String.Empty;

        public FreeButtonInfo()
        {
        }

        /// <summary>
        /// Sets only the three fields; the parameterless constructor keeps the defaults: disabled,
        /// None and an empty string.
        /// </summary>
        public FreeButtonInfo(FreeButtonType buttonType, bool enable, string urlParams)
        {
            ButtonType = buttonType;
            Enable = enable;
            UrlParams = urlParams;
        }
    }

    class SocialFilterInfo
    {
        public bool Enable = false;
        public int Id = -1;
        public string Url = String.Empty;
        public string Filter = String.Empty;
        public string Title = String.Empty;
        public String ExternMod = String.Empty;
        public WebRequestType RequestType = WebRequestType.Js;
        /// <summary>
        /// Starts as an empty dictionary, but the constructor replaces it with the caller's
        /// dictionary reference, so a null argument leaves this field null.
        /// </summary>
        public Dictionary<int, FreeButtonInfo> FreeButtons = new Dictionary<int, FreeButtonInfo>();

        public SocialFilterInfo(int id, string url, string filter, bool enable, WebRequestType reqType, Dictionary<int, FreeButtonInfo> freeButtons)
        {
            Id = id;
            Url = url;
            Filter = filter;
            Enable = enable;
            RequestType = reqType;
            FreeButtons = freeButtons;
        }
    }
}
