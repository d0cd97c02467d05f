/*
 * Serializable pair of a tier number and its description text, both stored exactly as passed to
 * the constructor.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
public class TierDescription
{
    public int tier;
    public string description;

    public TierDescription(int tier, string description)
    {
        this.tier = tier;
        this.description = description;
    }
}
