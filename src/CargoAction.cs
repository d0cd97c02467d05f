/// <summary>
/// Cargo actions covering buying, selling, moving, offering and adding.
/// </summary>
public enum CargoAction
{
  MassBuy,
  MassSell,
  DragBuy,
  DragSell,
  Move,
  Offer,
  CancelOffer,
  Add,
}
