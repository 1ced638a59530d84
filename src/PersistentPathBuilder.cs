using UnityEngine;

class PersistentPathBuilder : PathBuilder
{
    public PersistentPathBuilder(AppConfig cfg)
        : base(cfg)
    {
    }

    //------------------------------------------
    protected virtual string getProtocol()
    {
        return "file:///";
    }

    //------------------------------------------
    public override string GetCrcXmlPath(string name)
    {
        // No protocol prefix here, unlike the game-folder paths below.
        return string.Format("{0}/dat/{1}", Application.persistentDataPath, name);
    }

    //---------------------------------------
    public override string GetZipBundlePath(string name)
    {
        return string.Format("{0}/zip/{1}", Application.persistentDataPath, name);
    }

    //--------------------------------------
    public override string GetEntitiesXml()
    {
        return string.Format("{0}{1}/game/cfg/entities.xml", getProtocol(), Application.persistentDataPath);
    }

    //----------------------------------------
    public override string GetForbiddenWordsXml()
    {
        return string.Format("{0}{1}/game/cfg/forbidden_words.xml", getProtocol(), Application.persistentDataPath);
    }

    //----------------------------------------
    public override string GetFxXml()
    {
        return string.Format("{0}{1}/game/cfg/fx.xml", getProtocol(), Application.persistentDataPath);
    }

    //----------------------------------------
    public override string GetUnZipBundlePath()
    {
        return string.Format("{0}/game", Application.persistentDataPath);
    }

    //-----------------------------------------
    public override string GetAccessoryPartPath(string name)
    {
        // GetAssetPackPath is not overridden in this class, so accessory parts still resolve under
        // streaming assets, e.g. .../Accessories/Accessories/hat.unity3d.
        return string.Format("{0}/{1}.unity3d", GetAssetPackPath("Accessories", EntityType.Accessory).Replace(".unity3d", string.Empty), name);
    }

    //-----------------------------------------
    public override string GetGuiPath(string name)
    {
        return string.Format("{0}{1}/game/Gui/{2}.unity3d", getProtocol(), Application.persistentDataPath, name);
    }

    //----------------------------------------
    public override string GetGuiItemsPath(string name)
    {
        return string.Format("{0}{1}/game/Gui/{2}/{2}.unity3d", getProtocol(), Application.persistentDataPath, name);
    }

    //----------------------------------------
    public override string GetSceneXMLPath(string name)
    {
        return string.Format("{0}{1}/game/cfg/SceneXml/{2}.xml", getProtocol(), Application.persistentDataPath, name);
    }

    //-----------------------------------------
    public override string GetSettingsPath()
    {
        return string.Format("{0}{1}/game/cfg/settings.xml", getProtocol(), Application.persistentDataPath);
    }

    //-------------------------------------------
    public override string GetLocalizationSetUrl(int lngCode)
    {
        // Unlike the base method, codes are not collapsed and are used as given, so 3081 looks for
        // game/lng/3081.xml.
        return string.Format("{0}{1}/game/lng/{2}.xml", getProtocol(), Application.persistentDataPath, lngCode);
    }
}
