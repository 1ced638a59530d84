/*
 * Builds the file locations and relative keys from which the game loads its asset bundles, XML
 * configs and localization files. Most methods join the prefix from getFilesystemPath(), which is
 * empty here but virtual so a subclass can supply one, with Application.streamingAssetsPath and a
 * fixed folder layout. Bundle paths usually end in .unity3d and config paths in .xml. Per-type
 * methods first pick a folder through GetWeaponFolder or GetBulletFolder and then format the path.
 * The stored AppConfig is read only by the two methods that build remote update URLs.
 */
using UnityEngine;

class PathBuilder : IPathBuilder
{
    /// <summary>
    /// Supplies UpdateResAndroidUrl and UpdateResAndroidXml to GetZipBundleUrl and GetCrcXmlUrl; no
    /// other method here reads it.
    /// </summary>
    protected AppConfig cfg;

    //-----------------------------------------------
    public PathBuilder(AppConfig cfg)
    {
        this.cfg = cfg;
    }

    //-----------------------------------------------
    protected virtual string getFilesystemPath()
    {
        // Prefix placed before Application.streamingAssetsPath by most path methods below.
        // Returning empty means those paths start directly at the streaming assets folder.
        return string.Empty;
    }

    //-----------------------------------------------
    public override string GetScenePath(string name)
    {
        // Example: with the empty prefix, name "arena" gives
        // <streamingAssetsPath>/Scenes/arena.unity3d.
        return getFilesystemPath() + Application.streamingAssetsPath + "/Scenes/" + name + ".unity3d";
    }

    //-----------------------------------------------
    public override string GetSceneXMLPath(string name)
    {
        return getFilesystemPath() + Application.streamingAssetsPath + "/cfg/SceneXml/" + name + ".xml";
    }

    //-----------------------------------------------
    public override string GetHeroPath(string name)
    {
        // Placeholder {2} is used twice, so each hero has its own folder holding a bundle of the
        // same name, e.g. Persons/scout/scout.unity3d.
        return string.Format("{0}{1}/Persons/{2}/{2}.unity3d", getFilesystemPath(), Application.streamingAssetsPath, name);
    }

    //-----------------------------------------------
    public override string GetGuiPath(string name)
    {
        return getFilesystemPath() + Application.streamingAssetsPath + "/Gui/" + name + ".unity3d";
    }

    //------------------------------------------------
    public override string GetPrefabPath(string name)
    {
        // Returns a bare relative path with no filesystem prefix and no extension, unlike the
        // bundle paths built elsewhere in this class.
        return "prefabs/" + name;
    }

    //-----------------------------------------------
    public override string GetMainXml()
    {
        return getFilesystemPath() + Application.streamingAssetsPath + "/cfg/main.xml";
    }

    //-----------------------------------------------
    public override string GetLobbyXml()
    {
        return getFilesystemPath() + Application.streamingAssetsPath + "/cfg/lobby.xml";
    }

    //-----------------------------------------------
    public override string GetInstanceXml()
    {
        return getFilesystemPath() + Application.streamingAssetsPath + "/cfg/instance.xml";
    }

    //----------------------------------------------
    public override string GetShooterXml()
    {
        // Like GetPrefabPath, this is a relative key with no prefix and no extension.
        return "cfg/shooter";
    }

    //----------------------------------------------
    public override string GetScenarioXml(string name)
    {
        // The "_scenario" suffix is appended to the name, so name "m1" maps to
        // cfg/ScenarioXml/m1_scenario.xml.
        return getFilesystemPath() + Application.streamingAssetsPath + "/cfg/ScenarioXml/" + name + "_scenario.xml";
    }

    //----------------------------------------------
    public override string GetBulletPath(Assets.Scripts.CommonServerData.Entries.PersonType personType, string name)
    {
        // Bullets are stored as effect bundles. GetBulletFolder picks a folder from the person
        // type, and GetFxPath then builds Effects/<folder>/<name>.unity3d. Sniper has no case in
        // GetBulletFolder, so it resolves to the Machinegunner folder.
        return GetFxPath(GetBulletFolder(personType), name);
    }

    //------------------------------------------------
    public override string GetWeaponPath(Assets.Scripts.CommonServerData.Entries.PersonType personType, string name)
    {
        // Here the folder and the file name are independent: the folder comes from
        // GetWeaponFolder. For example, Rocketeer with name "rl1" gives
        // Weapons/rocketlauncher/rl1.unity3d.
        return string.Format("{0}{1}/Weapons/{2}/{3}.unity3d", getFilesystemPath(), Application.streamingAssetsPath, GetWeaponFolder(personType), name);
    }

    //-------------------------------------------
    public string GetWeaponFolder(Assets.Scripts.CommonServerData.Entries.PersonType personType)
    {
        // Every type other than the six listed falls back to "Machinegun", the same folder
        // Machinegunner uses.
        switch (personType)
        {
            case Assets.Scripts.CommonServerData.Entries.PersonType.Machinegunner:
                return "Machinegun";
            case Assets.Scripts.CommonServerData.Entries.PersonType.Rocketeer:
                return "rocketlauncher";
            case Assets.Scripts.CommonServerData.Entries.PersonType.Flamethrower:
                return "flamethrowergun";
            case Assets.Scripts.CommonServerData.Entries.PersonType.Shotgun:
                return "shotgun";
            case Assets.Scripts.CommonServerData.Entries.PersonType.Sniper:
                return "sniperrifle";
            case Assets.Scripts.CommonServerData.Entries.PersonType.Plasmagun:
                return "plasmagun";
            default:
                return "Machinegun";
        }
    }

    //-------------------------------------------
    private string GetBulletFolder(Assets.Scripts.CommonServerData.Entries.PersonType personType)
    {
        // Covers five types. Sniper and any other value reach the fallback return below and use
        // the Machinegunner effects folder.
        switch (personType)
        {
            case Assets.Scripts.CommonServerData.Entries.PersonType.Machinegunner:
                return "Machinegunner";
            case Assets.Scripts.CommonServerData.Entries.PersonType.Rocketeer:
                return "Rocketeer";
            case Assets.Scripts.CommonServerData.Entries.PersonType.Flamethrower:
                return "Flamethrower";
            case Assets.Scripts.CommonServerData.Entries.PersonType.Plasmagun:
                return "Plazmagun";
            case Assets.Scripts.CommonServerData.Entries.PersonType.Shotgun:
                return "Shotgun";
        }

        return "Machinegunner";
    }

    //--------------------------------------------------
    private string GetPersonFolder(Assets.Scripts.CommonServerData.Entries.PersonType personType)
    {
        // Plasmagun has no case here, so it and any other unlisted value return "Machinegunner".
        switch (personType)
        {
            case Assets.Scripts.CommonServerData.Entries.PersonType.Machinegunner:
                return "Machinegunner";
            case Assets.Scripts.CommonServerData.Entries.PersonType.Rocketeer:
                return "Rocketeer";
            case Assets.Scripts.CommonServerData.Entries.PersonType.Flamethrower:
                return "Flamethrower";
            case Assets.Scripts.CommonServerData.Entries.PersonType.Shotgun:
                return "Shotguner";
            case Assets.Scripts.CommonServerData.Entries.PersonType.Sniper:
                return "Sniper";
        }

        return "Machinegunner";
    }

    //----------------------------------------------
    public override string GetFxPath(string folder, string name)
    {
        // Called by GetBulletPath. The caller passes the folder directly, so any subfolder under
        // Effects can be addressed.
        return string.Format("{0}{1}/Effects/{2}/{3}.unity3d", getFilesystemPath(), Application.streamingAssetsPath, folder, name);
    }

    //-----------------------------------------------
    public override string GetFxXml()
    {
        return string.Format("{0}{1}/cfg/fx.xml", getFilesystemPath(), Application.streamingAssetsPath);
    }

    //-----------------------------------------------
    public override string GetNetworkXml(bool isServer)
    {
        // isServer true selects the server prefab list and false selects the client list. Both are
        // relative keys with no prefix or extension.
        return isServer ? "cfg/prefabs_server" :
            "cfg/prefabs_client";
    }

    //-----------------------------------------------
    public override string GetBotNetworkXml()
    {
        return "cfg/prefabs_bot";
    }

    //-----------------------------------------------
    public override string GetWeaponPartPath(Assets.Scripts.CommonServerData.Entries.PersonType personType, string name)
    {
        // Weapon parts share the weapon bundle layout, so a part resolves exactly as GetWeaponPath
        // would for the same type and name.
        return GetWeaponPath(personType, name);
    }

    public override string GetAccessoryPartPath(string name)
    {
        // GetAssetPackPath gives <prefix>/Accessories/Accessories.unity3d, and stripping
        // ".unity3d" leaves .../Accessories/Accessories. Name "hat" therefore ends as
        // .../Accessories/Accessories/hat.unity3d. Replace removes every occurrence, so a root
        // path that contains ".unity3d" would also be altered.
        return string.Format("{0}/{1}.unity3d", GetAssetPackPath("Accessories", EntityType.Accessory).Replace(".unity3d", string.Empty), name);
    }

    //--------------------------------------------------
    public override string GetEntitiesXml()
    {
        return string.Format("{0}{1}/cfg/entities.xml", getFilesystemPath(), Application.streamingAssetsPath);
    }

    //--------------------------------------------------
    public override string GetBirdPath(BirdType birdType, string name)
    {
        // Bullet and Lobby birds live in separate root folders, each bird in a folder named after
        // its bundle. Any other BirdType returns an empty string, which callers must treat as "no
        // path".
        switch (birdType)
        {
            case BirdType.Bullet:
                return string.Format("{0}{1}/Bird/{2}/{2}.unity3d", getFilesystemPath(), Application.streamingAssetsPath, name);

            case BirdType.Lobby:
                return string.Format("{0}{1}/BirdLobby/{2}/{2}.unity3d", getFilesystemPath(), Application.streamingAssetsPath, name);
        }

        return string.Empty;
    }

    //---------------------------------------------------
    public override string GetBoosterPath(string name)
    {
        return string.Format("{0}{1}/Boosters/{2}.unity3d", getFilesystemPath(), Application.streamingAssetsPath, name);
    }

    //---------------------------------------------------
    public override string GetLocalizationSetUrl(int lngCode)
    {
        // Several groups of codes are each collapsed onto one shared code (1031, 1033, 1034 or
        // 1036), so a single file serves the whole group. Codes not listed, including those four,
        // pass through unchanged. Example: 3081 becomes 1033 and yields <prefix>/lng/1033.xml.
        switch (lngCode)
        {
            case 2055:
            case 4103:
            case 5127: 
            case 3097:
            case 3079:
                lngCode = 1031;
                break;
            case 2057:
            case 4105:
            case 5129:
            case 3081:
            case 6153:
            case 7177:
            case 9225:
            case 10249:
            case 11273:
            case 12297:
            case 13321:
            case 8201:
            case 16393:
                lngCode = 1033;
                break;
            case 2058:
            case 3082:
            case 15370:
            case 4106:
            case 5130:
            case 6154:
            case 7178:
            case 9226:
            case 10250:
            case 11274:
            case 12298:
            case 13322:
            case 14346:
            case 8202:
            case 16394:
            case 1537:
            case 17418:
            case 18442:
            case 19466:
            case 20490:
                lngCode = 1034;
                break;
            case 2060:
            case 4108:
            case 5132: 
            case 3084:
            case 6156:
            case 7180:
            case 9228:
            case 10252:
            case 11276:
            case 12300:
            case 13324:
            case 14348:
                lngCode = 1036;
                break;
        }

        // The final code is written in decimal as the file name.
        return string.Format("{0}{1}/lng/{2}.xml", getFilesystemPath(), Application.streamingAssetsPath, lngCode);
    }

    //---------------------------------------------------
    public override string GetTurretPath()
    {
        // Takes no parameter and always returns the turret bundle inside the Bird/bird_plasmaguner
        // folder.
        return string.Format("{0}{1}/Bird/bird_plasmaguner/turret.unity3d", getFilesystemPath(), Application.streamingAssetsPath);
    }

    public virtual string GetVersionUrl()
    {
        // Empty here; it is virtual so a subclass can supply a real URL.
        return string.Empty;
    }

    public virtual string GetCursorPath()
    {
        // Relative key with no prefix or extension, like the prefab and shooter keys.
        return "Cursors/cursor";
    }

    public override string GetBuildVersionPath()
    {
        return "client";
    }

    //---------------------------------------------------
    public override string GetGuiItemsPath(string name)
    {
        return string.Format("{0}{1}/Gui/{2}/{2}.unity3d", getFilesystemPath(), Application.streamingAssetsPath, name);
    }

    //---------------------------------------------------
    public override string GetAssetPackPath(string name, EntityType type)
    {
        // Produces <prefix><streamingAssetsPath>/<name>/<name>.unity3d. GetAccessoryPartPath
        // depends on this shape when it strips the extension.
        return string.Format("{0}{1}/{2}/{2}.unity3d", getFilesystemPath(), Application.streamingAssetsPath, name);
    }

    //---------------------------------------------------
    public override string GetControllerPath(string name)
    {
        return string.Format("{0}{1}/Controllers3/{2}.unity3d", getFilesystemPath(), Application.streamingAssetsPath, name);
    }

    //---------------------------------------------------
    public override string GetForbiddenWordsXml()
    {
        return string.Format("{0}{1}/cfg/forbidden_words.xml", getFilesystemPath(), Application.streamingAssetsPath);
    }

    //---------------------------------------------------
    public override string GetSettingsPath()
    {
        return string.Format("{0}{1}/cfg/settings.xml", getFilesystemPath(), Application.streamingAssetsPath);
    }

    //----------------------------------------------
    public virtual string GetCrcXmlPath(string name)
    {
        // The name is appended as given, so it must carry its own extension.
        return string.Format("{0}{1}/dat/{2}", getFilesystemPath(), Application.streamingAssetsPath, name);
    }

    //----------------------------------------
    public virtual string GetZipBundlePath(string name)
    {
        // As with GetCrcXmlPath, the caller supplies the full file name including its extension.
        return string.Format("{0}{1}/zip/{2}", getFilesystemPath(), Application.streamingAssetsPath, name);
    }

    //---------------------------------------------
    public virtual string GetZipBundleUrl(string name)
    {
        // Joins UpdateResAndroidUrl and the name with "/". A configured URL that already ends in a
        // slash would produce a double slash.
        return string.Format("{0}/{1}", cfg.UpdateResAndroidUrl, name);
    }

    //--------------------------------------------------
    public override string GetCrcXmlUrl()
    {
        // Builds the remote CRC list URL from two AppConfig values and adds the .xml extension
        // itself.
        return string.Format("{0}/{1}.xml", cfg.UpdateResAndroidUrl, cfg.UpdateResAndroidXml);
    }

    //--------------------------------------------------
    public virtual string GetUnZipBundlePath()
    {
        // Target folder for unpacked bundles. PersistentPathBuilder redirects this, and the paths
        // it rewrites, to persistentDataPath/game.
        return string.Format("{0}{1}/game", getFilesystemPath(), Application.streamingAssetsPath);
    }
}
