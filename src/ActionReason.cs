/// <summary>
/// Action availability states: Available is zero, and the other members name specific failure
/// reasons.
/// </summary>
public enum ActionReason
{
  Available,
  NotAvailable,
  DispositionFail,
  DependencyFail,
  MechanicsFail,
  SingleSelectFail,
  CostFail,
  RFCostFail,
  CommandNotEnabled,
}
