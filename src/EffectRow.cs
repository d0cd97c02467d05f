/// <summary>
/// Holds an effect together with a row string and a turn number, all set once in the constructor.
/// </summary>
public class EffectRow
{
    public EffectProp effect;
    public string row;
    public int turn;
    
    public EffectRow(EffectProp effect, string row, int turn)
    {
        this.effect = effect;
        this.row = row;
        this.turn = turn;
    }
}
