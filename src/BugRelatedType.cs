/// <summary>
/// Bug-report relation choices. SelectOne is zero, so it is the default entry.
/// </summary>
public enum BugRelatedType
{
  SelectOne,
  UserInterface,
  ArtAsset,
  GameMechanics,
  PerformanceIssue,
  Other,
}
