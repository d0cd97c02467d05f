/*
 * Holds the data for one scout row: a map node, an index, one border object per result grade, the
 * flags, the chance values and texts, and the input widgets; outside code fills all of its fields.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class ScoutRow
{
	public Node node;
	public int idx;
	public GameObject normalBorder, criticalFailBorder, failBorder, successBorder, criticalSuccessBorder;
	public GameObject instance;
	public GameObject mapflag;
	public GameObject direction;
	public Image scoutflag;
	public Image resultflag;
	public GameObject chancemeter;
	public List<TextMeshProUGUI> chanceTexts;
	public List<int> chances;
	public List<int> showChances;
	public ButtonUI buttonRF;
	public QtyInputUI qtyInput;
	public TextMeshProUGUI leftBlock;
	public TextMeshProUGUI rightBlock;
};
