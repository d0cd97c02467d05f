/// <summary>
/// Holds one crew deal entry: type, prop, quantity and optional text, empty by default.
/// </summary>
public class DealCrew{
    public DealType type;
    public Prop prop;
    public int qty;
    public string text;

    public DealCrew(DealType type, Prop prop, int qty, string text = ""){
        this.type = type;
        this.prop = prop;
        this.qty = qty;
        this.text = text;
    }
}
