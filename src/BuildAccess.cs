/// <summary>
/// Build access levels in declaration order, starting with OfficeRats at zero.
/// </summary>
public enum BuildAccess
{
  OfficeRats,
  TrustedTesters,
  PublicTest,
  Public,
}
