/*
 * Stores a formation as six character ID strings, where a null or empty entry marks an unfilled
 * slot.
 */
using System;

[Serializable]
public class SavedCombatFormation
{
    /// <summary>
    /// Both methods index exactly six entries, so a deserialized array shorter than six throws
    /// IndexOutOfRangeException.
    /// </summary>
    public string[] CharacterIDs = new string[6];

    public bool IsEmpty()
    {
        for (int i = 0; i < 6; ++i)
        {
            if (!String.IsNullOrEmpty(CharacterIDs[i]))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Example: {"a", null, "", "b", null, null} gives 2.
    /// </summary>
    public int CharacterCount()
    {
        int count = 0;
        for (int i = 0; i < 6; ++i)
        {
            if (!String.IsNullOrEmpty(CharacterIDs[i]))
            {
                count += 1;
            }
        }
        return count;
    }
}
