/*
 * A table record type that adds nothing to its base item.
 */
using Vagrus.Data;

public class CharacterPhase : AirTableItem<CharacterPhase>
{
}
