/// <summary>
/// Delivery timing grades. None is zero, then Fast, Ontime, Late and Failed.
/// </summary>
public enum DeliverTime
{
  None,
  Fast,
  Ontime,
  Late,
  Failed,
}
