/*
 * Serializable data for one slider segment: a sprite, a value and a color that defaults to white.
 */
using System;
using UnityEngine;

namespace Vagrus
{
    [Serializable]
    public class SliderSection
    {
        public Sprite sprite;
        public float Value;
        public Color Color = Color.white;
    }
}
