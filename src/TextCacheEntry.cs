using UnityEngine;

/// <summary>
/// A cached text stored under its id.
/// </summary>
public class TextCacheEntry
{
    public string id;
    public string text;
    public TextCacheEntry(string id, string text)
    {
        this.id = id;
        this.text = text;
    }
}
