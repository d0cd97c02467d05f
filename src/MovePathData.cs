/*
 * Holds a node path list, created empty, and a last node that starts null.
 */
using System.Collections.Generic;

public class MovePathData
{
    public List<Node> path;
    public Node lastNode;

    public MovePathData()
    {
        path = new List<Node>();
        lastNode = null;
    }
}
