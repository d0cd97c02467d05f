/*
 * Stores fields for an end-of-combat screen: object references, opacity and scale values, and
 * three end times for fading.
 */
using UnityEngine;

public class EndCombatScreen
{
    public GameObject go;
    public GameObject holder;
    public GameObject textHolder;
    public float opacity;
    public float textOpacity;
    public float textScale;
    public float FadeInEndTime;
    public float HoldEndTime;
    public float FadeOutEndTime;
}
