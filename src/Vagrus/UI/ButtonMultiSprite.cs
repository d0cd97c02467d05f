/*
 * After each base state transition, swaps the override sprite on extra Image components, each from
 * its own SpriteState. Normal state clears the override, so each image falls back to its own
 * sprite. After a click the event system selection can be cleared, so the button does not stay in
 * the Selected state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Vagrus.UI
{
    /// <summary>
    /// Allows a Button to change more than one Image based on which state it's in
    /// </summary>
    public class ButtonMultiSprite : Button
    {
        public AdditionalSprite[] AdditionalSprites;
        public bool DeselectAfterClick = true;
        [System.Serializable]
        public struct AdditionalSprite
        {
            public Image TargetGraphic;
            public SpriteState Sprites;
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
            // Clears the selection only when this button holds it, so another object's selection
            // is left alone.
            if(DeselectAfterClick && EventSystem.current.currentSelectedGameObject==gameObject) EventSystem.current.SetSelectedGameObject(null);
        }
        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            base.DoStateTransition(state, instant);
            if (AdditionalSprites != null)
            {
                Sprite targetSprite;
                foreach (AdditionalSprite sprite in AdditionalSprites)
                {
                    // Entries without a target image are skipped; the others are all updated on
                    // every transition.
                    if (sprite.TargetGraphic == null) continue;
                    switch (state)
                    {
                        case SelectionState.Normal:
                            // A null override makes the Image show its normal sprite again.
                            targetSprite = null;
                            break;
                        case SelectionState.Highlighted:
                            targetSprite = sprite.Sprites.highlightedSprite;
                            break;
                        case SelectionState.Pressed:
                            targetSprite = sprite.Sprites.pressedSprite;
                            break;
                        case SelectionState.Selected:
                            targetSprite = sprite.Sprites.selectedSprite;
                            break;
                        case SelectionState.Disabled:
                            targetSprite = sprite.Sprites.disabledSprite;
                            break;
                        default:
                            targetSprite = null;
                            break;
                    }
                    
                    sprite.TargetGraphic.overrideSprite = targetSprite;
                }
            }
        }
    }
}
