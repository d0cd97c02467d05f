/*
 * Groups references for a panel with open and closed log views, each with its own mask, holder,
 * text and scroller, plus two holder positions.
 */
using UnityEngine;
using TMPro;

public class UICenter
{
    public GameObject holder;
    public Vector3 basePosition;
    public Vector3 targetPosition;

    public GameObject buttonOpen;
    public GameObject maskOpen;
    public GameObject openLogHolder;
    public TextMeshProUGUI logOpen;

    public GameObject maskClose;
    public GameObject closeLogHolder;
    public TextMeshProUGUI logClose;
    public Scroller openLogScroller;
    public Scroller closeLogScroller;
}
