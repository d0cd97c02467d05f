/*
 * Extends ScrollRect with an external Slider kept in step with the vertical scroll position, an
 * object shown only when the content fits, and a switch that blocks drag scrolling. The slider is
 * always updated with SetValueWithoutNotify so syncing it does not fire its own change event.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Vagrus;
using UnityEngine.EventSystems;

namespace Vagrus.UI.Components
{
    public class ScrollRect2 : ScrollRect
    {
        public Slider VerticalSlider;
        public GameObject NoSliderObject;

        public bool DisableDragging;

        public override void CalculateLayoutInputVertical()
        {
            base.CalculateLayoutInputVertical();
            VerticalSlider?.SetValueWithoutNotify((float)verticalNormalizedPosition);
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();
            // Each frame: content no taller than the viewport hides the slider and shows
            // NoSliderObject, taller content does the reverse; the activeSelf checks limit
            // SetActive to real state changes. Re-showing the slider also sets it to the current
            // position.
            if (VerticalSlider != null)
                if (viewRect.rect.height >= content.rect.height && VerticalSlider.gameObject.activeSelf) VerticalSlider.gameObject.SetActive(false);
                else if (viewRect.rect.height < content.rect.height && !VerticalSlider.gameObject.activeSelf)
                {
                    VerticalSlider.gameObject.SetActive(true);
                    VerticalSlider.SetValueWithoutNotify((float)verticalNormalizedPosition);
                }

            if (NoSliderObject != null)
            {
                if (viewRect.rect.height >= content.rect.height && !NoSliderObject.activeSelf) NoSliderObject.gameObject.SetActive(true);
                else if (viewRect.rect.height < content.rect.height && NoSliderObject.activeSelf) NoSliderObject.gameObject.SetActive(false);
            }
            
        }

        public override void OnScroll(PointerEventData data)
        {
            base.OnScroll(data);
            VerticalSlider?.SetValueWithoutNotify((float)verticalNormalizedPosition);
        }

        /// <summary>
        /// With DisableDragging set, drag events are ignored while wheel scrolling through OnScroll
        /// still works.
        /// </summary>
        public override void OnBeginDrag(PointerEventData eventData)
        {
            if(!DisableDragging) base.OnBeginDrag(eventData);
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (!DisableDragging) base.OnDrag(eventData);
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            if (!DisableDragging) base.OnEndDrag(eventData);
        }
    }
}
