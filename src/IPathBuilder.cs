/// <summary>
/// Base of the path builders: maps asset and config names to their load locations.
/// </summary>
abstract class IPathBuilder
{
    /// <summary>
    /// Every member is abstract with no shared behaviour. A concrete builder must answer all of
    /// them, and callers get whatever string it returns for the name given.
    /// </summary>
    public abstract string GetScenePath(string name);
    public abstract string GetSceneXMLPath(string name);
    public abstract string GetHeroPath(string name);
    public abstract string GetGuiPath(string name);
    public abstract string GetPrefabPath(string name);
    public abstract string GetMainXml();
    public abstract string GetLobbyXml();
    public abstract string GetInstanceXml();
    public abstract string GetShooterXml();
    public abstract string GetScenarioXml(string name);
    /// <summary>
    /// The bullet, weapon and weapon part lookups take a PersonType as well as a name, so the same
    /// name can resolve to a different location for each type.
    /// </summary>
    public abstract string GetBulletPath(Assets.Scripts.CommonServerData.Entries.PersonType personType, string name);
    public abstract string GetWeaponPath(Assets.Scripts.CommonServerData.Entries.PersonType personType, string name);
    public abstract string GetFxPath(string folder, string name);
    public abstract string GetFxXml();
    public abstract string GetNetworkXml(bool isServer);
    public abstract string GetBotNetworkXml();
    public abstract string GetWeaponPartPath(Assets.Scripts.CommonServerData.Entries.PersonType personType, string name);
    public abstract string GetAccessoryPartPath(string name);
    public abstract string GetEntitiesXml();
    /// <summary>
    /// Bird assets are keyed by BirdType in the same way.
    /// </summary>
    public abstract string GetBirdPath(BirdType birdType, string name);
    public abstract string GetBoosterPath(string name);
    /// <summary>
    /// Takes a numeric language code, not a name.
    /// </summary>
    public abstract string GetLocalizationSetUrl(int lngCode);
    public abstract string GetTurretPath();
    public abstract string GetBuildVersionPath();
    public abstract string GetGuiItemsPath(string name);
    /// <summary>
    /// Asset packs are told apart by EntityType as well as name.
    /// </summary>
    public abstract string GetAssetPackPath(string name, EntityType type);
    public abstract string GetControllerPath(string name);
    public abstract string GetForbiddenWordsXml();
    public abstract string GetSettingsPath();
    public abstract string GetCrcXmlUrl();
}
