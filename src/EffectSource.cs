/// <summary>
/// Pairs an effect with a source string and a quantity that defaults to one when omitted.
/// </summary>
public class EffectSource
{
    public Effect effect;
    public string source;
    public int qty;

    public EffectSource(Effect effect, string source, int qty=1)
    {
        this.effect = effect;
        this.source = source;
        this.qty = qty;
    }
}
