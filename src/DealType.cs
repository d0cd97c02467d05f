/// <summary>
/// Deal kinds. None is zero, followed by six kinds from Conscript to Kill.
/// </summary>
public enum DealType
{
  None,
  Conscript,
  Join,
  Enslave,
  Letgo,
  Prisoner,
  Kill,
}
