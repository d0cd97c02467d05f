/// <summary>
/// Exploration task kinds. Unknown is zero, then four task kinds.
/// </summary>
public enum ExplorationTaskType
{
  Unknown,
  Distribute,
  Procure,
  Replenish,
  Restock,
}
