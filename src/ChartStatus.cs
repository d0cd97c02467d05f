using UnityEngine;

public class ChartStatus
{
    public bool initialized; //initial status
    public bool loaded; //if saved game was loaded
    public Vector3 position; //chart position
    public float scale; //chart scale
    public Node pickedNode; //node picked on chart
    public Node curNode; //current node in route

    public ChartStatus(ChartStatusSave chartStatusSave = null)
    {
        // loaded is true only when a save was passed in; with no save every other field keeps its
        // default.
        loaded = chartStatusSave == null ? false : true;
        if (chartStatusSave != null)
        {
            initialized = chartStatusSave.initialized;
            position = chartStatusSave.position;
            scale = chartStatusSave.scale;
            // A saved node UID that no longer resolves leaves the node as whatever FindByUID
            // returns for it.
            pickedNode = chartStatusSave.pickedNode != null ? Node.FindByUID(chartStatusSave.pickedNode) : null;
            curNode = chartStatusSave.curNode != null ? Node.FindByUID(chartStatusSave.curNode) : null;
        }
    }
}
