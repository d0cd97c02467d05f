/*
 * Holds the state of dragging one character: three flags and two start positions.
 */
using UnityEngine;

public class DeployDrag
{
    public bool moved;
    public bool jumpback;
    public bool finish;

    public Character character;

    public Vector3 startmousepos;
    public Vector3 startholderpos;
}
