/// <summary>
/// Pairs a Character with a CombatPosition, both stored as passed in.
/// </summary>
public class PlacedCharacter {
    public Character character;
    public CombatPosition cpos;

    public PlacedCharacter(Character character, CombatPosition cpos) {
        this.character = character;
        this.cpos = cpos;
    }
}
