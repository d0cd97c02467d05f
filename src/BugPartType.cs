/// <summary>
/// Bug-report part choices. SelectOne is zero, so it is the default entry.
/// </summary>
public enum BugPartType
{
  SelectOne,
  CampaignMap,
  Camp,
  RestScreen,
  Chart,
  Journal,
  Codex,
  CrewManagementPanes,
  SettlementPanes,
  CompanionCombat,
  Other,
}
