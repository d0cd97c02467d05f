/*
 * Extends Scrollbar so its child rects are laid out from the pixel size of a handle sprite.
 * SetupChildRects runs whenever the scrollbar's own rect changes size and can also be called
 * directly. Without a HandleImage it does nothing, and each child reference is adjusted only if
 * assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Vagrus.UI.Components
{
    public class Scrollbar2 : Scrollbar
    {
        public Sprite HandleImage;
        public RectTransform SlidingArea;
        public RectTransform HandleContainer;
        public RectTransform HandleClickable;
        public RectTransform TopGraphic;
        public RectTransform BottomGraphic;
        public RectTransform HandleGraphic;

        public override void OnMove(AxisEventData eventData)
        {
            base.OnMove(eventData);
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            SetupChildRects();
        }

        public void SetupChildRects()
        {
            if (HandleImage != null)
            {
                if (SlidingArea != null)
                {
                    SlidingArea.anchorMin = Vector2.zero;
                    SlidingArea.anchorMax = Vector2.one;
                    // Stretches over the scrollbar, inset by the handle's full size; e.g. a 20×40
                    // sprite gives sizeDelta (-20, -40), half a handle on each side, so the handle
                    // stays inside at both ends.
                    SlidingArea.sizeDelta = new Vector2(-HandleImage.rect.width, -HandleImage.rect.height);
                }

                if (HandleContainer != null)
                {
                    // Pinned to the top edge and stretched horizontally, with a height of half the
                    // sprite's width.
                    HandleContainer.anchorMin = new Vector2(0, 1);
                    HandleContainer.anchorMax = Vector2.one;
                    HandleContainer.sizeDelta = new Vector2(0, HandleImage.rect.width / 2f);
                }

                if (HandleClickable != null)
                {
                    HandleClickable.anchorMin = new Vector2(.5f, .5f);
                    HandleClickable.anchorMax = new Vector2(.5f, .5f);
                    // Centered and exactly the sprite's size.
                    HandleClickable.sizeDelta = new Vector2(HandleImage.rect.width, HandleImage.rect.height);

                }

                if (HandleGraphic != null)
                {
                    var image = HandleGraphic.GetComponent<Image>();
                    // The sprite is set only if an Image is present, but the size is applied
                    // regardless.
                    if (image != null) image.sprite = HandleImage;
                    HandleGraphic.sizeDelta = new Vector2(HandleImage.rect.width, HandleImage.rect.height);
                }

                if (TopGraphic != null)
                {
                    // Top and bottom graphics pivot on their bottom edge and sit half a handle
                    // height above and below the centre; the bottom one is mirrored by the -1 y
                    // scale so the same art caps both ends.
                    TopGraphic.pivot = new Vector2(.5f, 0);
                    TopGraphic.anchoredPosition = new Vector2(0, HandleImage.rect.height / 2f);
                }

                if (BottomGraphic != null)
                {
                    BottomGraphic.localScale = new Vector3(1, -1, 1);
                    BottomGraphic.pivot = new Vector2(.5f, 0);
                    BottomGraphic.anchoredPosition = new Vector2(0, -HandleImage.rect.height / 2f);
                }
            }
        }
    }

}
