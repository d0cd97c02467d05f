/*
 * Row data for a gear scroll list: the gear, its lock state, the owning character, tooltip
 * details, a pointer-down callback and a raycast object.
 */
using System;

namespace Vagrus.UI
{
    public class GearScrollData : IScrollData
    {
        public float RowSize { get; set; }
        
        public UniGear gear;
        public bool locked;
        public Character character;
        public string tooltipPage;
        public string tooltipText;
        public Action<GearDraggable> PointerDownEvent;
        public Tooltip tooltip;
        public UnityEngine.GameObject raycastObject;
    }
}
