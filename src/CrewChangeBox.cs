/*
 * Groups a crew-change panel's stat rows, virtual rows and scroller; only the two lists start
 * non-null.
 */
using TMPro;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class CrewChangeBox
{
    public List<StatRow> rows;
    public List<CampVirtualRow> vRows;
	public Scroller scroller;

    public CrewChangeBox()
    {
        rows = new List<StatRow>();
        vRows = new List<CampVirtualRow>();
    }
}
