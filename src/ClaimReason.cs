/// <summary>
/// Claim reasons. Unknown is zero, followed by six specific reasons.
/// </summary>
public enum ClaimReason
{
  Unknown,
  FactionLevel,
  TierLevel,
  PhysicalAlreadyClaimed,
  StatusNotAvailable,
  StatusAutoRemoveLogic,
  StatusActive,
}
