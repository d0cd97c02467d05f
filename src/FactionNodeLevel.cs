/*
 * Binds a node UID to a faction level with an optional override. A caller first matches a node by
 * UID, then reads the level that applies.
 */
using System;

[Serializable]
public class FactionNodeLevel
{
    public string uid;
    public int level;
    public int override_level;

    public FactionNodeLevel(string uid, int level, int override_level = 0)
    {
        this.uid = uid;
        this.level = level;
        this.override_level = override_level;
    }

    public bool IsNodeMatch(Node node)
    {
        // Handles a missing node through its implicit bool test, which returns false before GetUID
        // is called.
        if (!node) return false;
        return node.GetUID() == uid;
    }

    public bool HasOverride()
    {
        return override_level != 0;
    }

    /// <summary>
    /// Zero means no override. An override of -1 forces level 0, and any other value replaces
    /// level. For example, level 3 with override 5 gives 5.
    /// </summary>
    public int GetLevel()
    {
        if (override_level != 0)
        {
            if (override_level == -1)
                return 0;
            return override_level;
        }
        return level;
    }
}
