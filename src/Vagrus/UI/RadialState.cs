/*
 * Serializable named state of a radial menu, with its type and the buttons it shows.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Vagrus.UI
{
    [Serializable]
    public class RadialState
    {
        public string Name;
        public RadialType Type;
        public RadialButtonInfo[] Buttons;
    }
}
