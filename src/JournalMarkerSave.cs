/*
 * Flattened, serializable snapshot of a JournalMarker: node references become UID strings and the
 * other values are copied. A null marker leaves every field at its default, so valid stays false.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using UnityEngine;

[System.Serializable]
public class JournalMarkerSave
{
    public bool valid;
    public int nodesInMarkerRange;

    public string node;
    public string randomNode;

    public int range;
    public JournalMarkerType type;

    public JournalMarkerSave(JournalMarker journalMarker)
    {
        if (journalMarker != null)
        {
            valid = true;
            // A node that converts to false is saved as an empty string instead of a UID.
            node = (bool)journalMarker.node ? journalMarker.node.GetUID() : "";
            randomNode = (bool)journalMarker.randomNode ? journalMarker.randomNode.GetUID() : "";

            range = journalMarker.range;
            type = journalMarker.type;
            nodesInMarkerRange = journalMarker.nodesInMarkerRange;
        }
    }
}
