/*
 * Holds the timing, start and end position and scale of one chart move.
 */
using UnityEngine;

public class ChartScriptMove
{
    public bool active;
    public bool debug;
    public float startTime;
    public float endTime;
    public Vector3 startPos;
    public Vector3 endPos;
    public float startScale;
    public float endScale;
}
