/*
 * An airtable record type that adds no members of its own.
 */
using Vagrus.Data;

public class SourceLevel : AirTableItem<SourceLevel>
{
}
