/*
 * Pairs a string with a color; the constructor only stores both values.
 */
using UnityEngine;

public class FormatRow
{
    public string text;
    public Color color;
    
    public FormatRow(string text, Color color)
    {
        this.text = text;
        this.color = color;
    }
}
