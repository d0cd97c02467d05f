/// <summary>
/// Bug-report kinds. SelectOne is zero, so it is the default entry.
/// </summary>
public enum BugReportType
{
  SelectOne,
  Crash,
  Bug,
  ImprovementIdea,
  ContentRelated,
  Unsure,
}
