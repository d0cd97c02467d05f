/*
 * Holders for custom combat setup. BoardJSON keeps a list of character strings and a list of
 * integer positions. CharacterTemplate resolves character UIDs and picks one available character,
 * keeping that choice.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BoardJSON
{
    public List<string> characters;
    public List<int> positions;
    public BoardJSON()
    {
        characters = new List<string>();
        positions = new List<int>();
    }
}
[Serializable]
public class CharacterTemplate
{
    public List<Character> characters;
    public Character character;
    public string mods;

    public CharacterTemplate(List<string> characters, string mods)
    {
        character = null;
        this.mods = mods;
        this.characters = new List<Character>();
        // Each UID goes through Character.FindByUID, and the list keeps whatever that returns.
        foreach (string uid in characters)
            this.characters.Add(Character.FindByUID(uid));
    }

    /// <summary>
    /// Picks only among available characters. The first pick is cached and returned on later calls,
    /// but a call that finds no available character still returns null.
    /// </summary>
    public Character SelectRandom()
    {
        List<Character> ch = new List<Character>();
        foreach (Character c in characters)
            if (c.available)
                ch.Add(c);
        if (ch.Count == 0)
            return null;

        int idx = Game.GetRandom(0, ch.Count);
        if (character == null)
            character = ch[idx];

        return character;
    }
}
