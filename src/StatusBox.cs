/*
 * Groups a header StatRow, built blank, with an initially empty list of rows.
 */
using System.Collections.Generic;

public class StatusBox
{
	public StatRow headRow;
	public List<StatRow> rows;

	public StatusBox()
	{
		this.headRow = new StatRow(null, null, null, null, null, "", "");
		this.rows = new List<StatRow>();
	}
}
