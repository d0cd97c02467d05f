/// <summary>
/// Deployment steps. SelectCharacter is zero, so it is the default value.
/// </summary>
public enum DeploymentStatus
{
  SelectCharacter,
  SelectPosition,
  Standby,
}
