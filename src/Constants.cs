/// <summary>
/// Holds fixed ids: int booster codes with 0 for none, and string names of levels, with the
/// playable ones gathered in locationLevels.
/// </summary>
internal static class BoosterType
{
	public const int None = 0;
	public const int AttackSpedd = 1;
	public const int Block = 2;
}

public static class ApllicationLevels
{
	public static string Login = "LoginScene";
	public static string Lobby = "LobbyScene";

	public static string DebugLocation = "DebugLocation1";
	public static string SlumLocation = "SlumLocation2";

	public static string MobLocation = "MobLocation1";
	public static string NewMobLocation = "MobLocation2";

	public static string NexusLocation = "Nexus";

	public static string testLaser = "LaserTest";

	public static string testShadows = "ShadowsTest";
	public static string Volcano = "VolcanoLocation";

	public static string Tadkader = "Tadkader";
	public const string Emerald = "Emerald";
	/// <summary>
	/// Static initializers run in textual order, so this array copies the strings above as they are
	/// at that point; reassigning a static field later leaves the array unchanged.
	/// </summary>
	public static string[] locationLevels = new string[] { 
	    DebugLocation, 
        SlumLocation, 
        MobLocation, 
        NewMobLocation, 
        NexusLocation, 
        testLaser, 
        testShadows, 
        Volcano, 
        Tadkader, 
        Emerald };
}
