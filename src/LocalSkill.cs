/*
 * An AirTable record type that adds no fields to AirTableItem.
 */
using Vagrus.Data;

public class LocalSkill : AirTableItem<LocalSkill>
{
}
