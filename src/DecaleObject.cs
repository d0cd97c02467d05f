/*
 * Loads the common decal prefabs of one DecaleType from Resources into a list, in this order: the
 * name with no suffix, digit variants 0 to 9, Minus, Plus, and then a Mask variant.
 */
using System.Collections.Generic;
using UnityEngine;

public class DecaleObject {
    public List<GameObject> objects;
    public DecaleType type;

    public DecaleObject(DecaleType type) {
        this.type = type;
        objects = new List<GameObject>();
        for (int i = -1; i < 12; i++) {
            string Number = "";
            if (i >= 0 && i <= 9)
                Number = i.ToString();
            else if (i == 10) 
                Number = "Minus";
            else if (i == 11) 
                Number = "Plus";
            UnityEngine.Object obj = Resources.Load("Combat/Decale/Prefab/Common/" + type.ToString() + Number);

            GameObject go = obj as GameObject;
            // Missing prefabs are skipped, so list positions shift and do not map to fixed
            // suffixes; the list holds at most 14 entries.
            if (go)
                objects.Add(go);
        }
        UnityEngine.Object objMask = Resources.Load("Combat/Decale/Prefab/Common/" + type + "Mask");
        GameObject goMask = objMask as GameObject;
        if (goMask)
            objects.Add(goMask);
    }
}
