/*
 * Mutable value type bundling a cursor's object, parent, canvas, offset and display timing.
 */
using UnityEngine;

public struct TutorialCursor
{
    public GameObject instance;
    public GameObject parent;
    public bool world;
    public int showFrameCount;
    public float startTime;
    public Vector2 offset;
    public Canvas canvas;
    public int showFrame;
}
