/// <summary>
/// Attribute kinds. None is zero, and four named kinds follow in declaration order.
/// </summary>
public enum AttributeType
{
  None,
  Mandatory,
  Optional,
  Ambushed,
  Ending,
}
