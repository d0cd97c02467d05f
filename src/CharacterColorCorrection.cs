/*
 * Serializable pair of a Character and a Color value.
 */
using System;
using UnityEngine;

[Serializable]
public class CharacterColorCorrection
{
    public Character character;
    public Color color;
}
