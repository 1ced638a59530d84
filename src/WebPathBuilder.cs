/*
 * Builds download URLs for game resources under the configured graph server's StreamingAssets
 * folder. Every builder except GetVersionUrl passes its URL through GetWebUrl. GetWebUrl adds a
 * "?p=" query taken from VersionBase, keyed by the path relative to StreamingAssets. GetVersionUrl
 * instead uses a timestamp query. GraphServer is read on each call, so a server set later by
 * WebAppConfig.Read applies to URLs built afterwards.
 */
using System;
using Assets.Scripts.CommonServerData.Entries;

internal class WebPathBuilder : PathBuilder
{
    public WebPathBuilder(AppConfig cfg)
        : base(cfg)
    {
    }

    private string GetWebUrl(string url)
    {
        // Removes the server and "/StreamingAssets" prefix, then Substring(1) drops the leading
        // slash. For example, "<server>/StreamingAssets/cfg/main.xml" becomes "cfg/main.xml", the
        // key for the version lookup.
        string rplc = url.Replace(string.Format("{0}/StreamingAssets", this.cfg.GraphServer), string.Empty).Substring(1);
        string version = VersionBase.GetVersion(rplc);
        // The full URL is kept; only the query is added.
        return string.Format("{0}?p={1}", url, version);
    }

    #region Main methods

    public override string GetMainXml()
    {
        return this.GetWebUrl(string.Format("{0}/StreamingAssets/cfg/main.xml", this.cfg.GraphServer));
    }

    public override string GetHeroPath(string name)
    {
        return this.GetWebUrl(string.Format("{0}/StreamingAssets/Persons/{1}/{1}.unity3d", this.cfg.GraphServer, name));
    }

    public override string GetWeaponPath(PersonType personType, string name)
    {
        // GetWeaponFolder chooses the subfolder by person type.
        return this.GetWebUrl(string.Format("{0}/StreamingAssets/Weapons/{1}/{2}.unity3d", this.cfg.GraphServer, this.GetWeaponFolder(personType), name));
    }

    public override string GetFxPath(string folder, string name)
    {
        return this.GetWebUrl(string.Format("{0}/StreamingAssets/Effects/{1}/{2}.unity3d", this.cfg.GraphServer, folder, name));
    }

    public override string GetBoosterPath(string name)
    {
        return this.GetWebUrl(string.Format("{0}/StreamingAssets/Boosters/{1}.unity3d", this.cfg.GraphServer, name));
    }

    public override string GetTurretPath()
    {
        return this.GetWebUrl(string.Format("{0}/StreamingAssets/Bird/bird_plasmaguner/turret.unity3d", this.cfg.GraphServer));
    }

    public override string GetBirdPath(BirdType birdType, string name)
    {
        // Only Bullet and Lobby have folders; any other bird type returns an empty string with no
        // version query.
        switch (birdType)
        {
            case BirdType.Bullet:
                return this.GetWebUrl(string.Format("{0}/StreamingAssets/Bird/{1}/{1}.unity3d", this.cfg.GraphServer, name));
            case BirdType.Lobby:
                return this.GetWebUrl(string.Format("{0}/StreamingAssets/BirdLobby/{1}/{1}.unity3d", this.cfg.GraphServer, name));
            default:
                return string.Empty;
        }
    }

    public override string GetScenePath(string name)
    {
        return this.GetWebUrl(string.Format("{0}/StreamingAssets/Scenes/{1}.unity3d", this.cfg.GraphServer, name));
    }

    public override string GetGuiPath(string name)
    {
        return this.GetWebUrl(string.Format("{0}/StreamingAssets/Gui/{1}.unity3d", this.cfg.GraphServer, name));
    }

    public override string GetLocalizationSetUrl(int lngCode)
    {
        return this.GetWebUrl(string.Format("{0}/StreamingAssets/lng/{1}.xml", this.cfg.GraphServer, lngCode));
    }

    public override string GetVersionUrl()
    {
        // Uses local time.
        DateTime dateTime = DateTime.Now;
        // Year, then month, day, hour, minute and second as two digits each, and milliseconds as
        // three, giving a 17-digit value. It changes every millisecond, so calls at least a
        // millisecond apart get different URLs.
        string parameter = string.Format("{0}{1:00}{2:00}{3:00}{4:00}{5:00}{6:000}", dateTime.Year,dateTime.Month,dateTime.Day,dateTime.Hour,dateTime.Minute,dateTime.Second,dateTime.Millisecond);
        return string.Format("{0}/StreamingAssets/version.unity3d?p={1}", this.cfg.GraphServer, parameter);
    }

    #endregion Main methods

    #region Shop methods

    public override string GetGuiItemsPath(string name)
    {
        // Uses a folder named after the item, unlike GetGuiPath, which puts the file directly in
        // Gui.
        return this.GetWebUrl(string.Format("{0}/StreamingAssets/Gui/{1}/{1}.unity3d", this.cfg.GraphServer, name));
    }

    public override string GetAssetPackPath(string name, EntityType type)
    {
        // The name is used as both folder and file name, directly under StreamingAssets.
        return this.GetWebUrl(string.Format("{0}/StreamingAssets/{1}/{1}.unity3d", this.cfg.GraphServer, name));
    }

    public override string GetControllerPath(string name)
    {
        return GetWebUrl(string.Format("{0}/StreamingAssets/Controllers/{1}.unity3d", cfg.GraphServer, name));
    }

    public override string GetSceneXMLPath(string name)
    {
        return GetWebUrl(string.Format("{0}/StreamingAssets/cfg/SceneXml/{1}.xml", cfg.GraphServer, name));
    }

    public override string GetSettingsPath()
    {
        return GetWebUrl(string.Format("{0}/StreamingAssets/cfg/settings.xml", cfg.GraphServer));
    }

    public override string GetEntitiesXml()
    {
        return GetWebUrl(string.Format("{0}/StreamingAssets/cfg/entities.xml", cfg.GraphServer));
    }

    public override string GetFxXml()
    {
        return GetWebUrl(string.Format("{0}/StreamingAssets/cfg/fx.xml", cfg.GraphServer));
    }


    public override string GetForbiddenWordsXml()
    {
        return GetWebUrl(string.Format("{0}/StreamingAssets/cfg/forbidden_words.xml", cfg.GraphServer));
    }
   
    #endregion Shop methods
}
