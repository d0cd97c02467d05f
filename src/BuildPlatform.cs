/// <summary>
/// Build platform identifiers. Default is zero, and the rest follow declaration order.
/// </summary>
public enum BuildPlatform
{
  Default,
  SteamMainAPP,
  SteamMainAPPDemo,
  SteamPrologueLive,
  GogMainAPP,
  GogPrologue,
  Discord,
  Steam,
  Gog,
  SteamVa,
  SteamEa,
  GogEa,
  SteamAlpha,
  SteamDemo,
  GogAlpha,
}
