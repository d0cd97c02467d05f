/// <summary>
/// Deployment side for a combat template, with Unknown as the zero default.
/// </summary>
public enum CombatTplDeploy
{
  Unknown,
  Player,
  Enemy,
}
