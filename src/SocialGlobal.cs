/// <summary>
/// Holds a single shared string constant, DorreNixExternMod.
/// </summary>
class SocialGlobal
{
  public const string DorreNixExternMod = "getthegun";
}
