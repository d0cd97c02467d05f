/*
 * A record type that adds no members to its generic base.
 */
using Vagrus.Data;

public class Background : AirTableItem<Background>
{
}
