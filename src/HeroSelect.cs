/*
 * Holds a serializable hero selection rule: a mode, min and max counts, and lists of included and
 * excluded characters.
 */
using System.Collections.Generic;

[System.Serializable]
public class HeroSelect {
    public HeroSelectMode mode;
    public int min;
    public int max;

    public List<Character> include;
    public List<Character> exclude;

    public HeroSelect() => Reset();

    /// <summary>
    /// Replaces both lists with new empty ones, so lists fetched earlier keep their old contents.
    /// </summary>
    public void Reset() {
        mode = HeroSelectMode.None;
        min = 0;
        max = 0;
        include = new List<Character>();
        exclude = new List<Character>();
    }
}
