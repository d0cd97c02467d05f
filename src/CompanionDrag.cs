/*
 * Holds drag-and-drop state for companion circles, with callbacks for drag start, update and
 * finish. StartDrag arms a new drag by setting active, clearing moved, jumpback and finish, and
 * recording the selected circle.
 */
using UnityEngine;

/// <summary>
/// As a struct it is copied on assignment, so StartDrag must be called on the stored field, not on
/// a copy.
/// </summary>
public struct CompanionDrag
{
    public bool enabled;
    public bool active;
    public bool moved;
    public bool jumpback;
    public bool finish;

    public Vector3 startmousepos;
    public CompanionCircleOld dragCompanion;
    public CompanionCircleOld selectCompanion;
    public System.Action<CompanionCircleOld> dragStartCallback;
    public System.Func<CompanionCircleOld, bool> dragFinishCallback;
    public System.Action<CompanionCircleOld> dragUpdateCallback;
    public float nearDistance;
    public float minMoveDistance;

    public void StartDrag(CompanionCircleOld companionCircle)
    {
        active = true;
        moved = false;
        jumpback = false;
        finish = false;
        selectCompanion = companionCircle;
    }
}
