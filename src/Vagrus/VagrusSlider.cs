/*
 * Extends Unity's Slider in three ways. It can snap values to multiples of an interval. It labels
 * the handle with a prefix, the integer value and a suffix. It picks the handle sprite and colour
 * from ordered sections by normalized value. Start, every value set and every rebuild call
 * UpdateSliderHandle, so the visuals follow the value.
 */
using UnityEngine.UI;
using UnityEngine;
using TMPro;

namespace Vagrus
{
    public class VagrusSlider : Slider
    {
        public bool Snapping;
        [Min(1)] public int SnappingInterval;

        public string PreHandleText;
        public string PostHandleText;

        [SerializeField] private Image HandleImage;
        [SerializeField] private TextMeshProUGUI SliderText;
        [SerializeField] private Transform LeftBackground;
        [SerializeField] private Transform RightBackground;
        [SerializeField] private Transform BackgroundPosition;

        [SerializeField] private SliderSection[] Sections;

        protected override void Start()
        {
            base.Start();
            UpdateSliderHandle();
        }

        /// <summary>
        /// The cast truncates toward zero, so 2.7 reads as 2.
        /// </summary>
        public int CurrentValue => (int)value;

        protected override void Set(float input, bool sendCallback = true)
        {
            // Snapping runs before base.Set, so the stored value and any callback see the snapped
            // value.
            if (Snapping) SnapValue(ref input);
            base.Set(input, sendCallback);
            UpdateSliderHandle();
        }

        public override void Rebuild(CanvasUpdate executing)
        {
            base.Rebuild(executing);
            UpdateSliderHandle();
        }

        private void UpdateSliderHandle()
        {
            if (HandleImage != null && Sections != null && Sections.Length > 0)
            {
                int SelectedIndex = 0;

                // Assumes the sections are sorted ascending by Value and picks the first section
                // whose range contains the value. If none matches, including values below the
                // first section, the loop ends on the last index. For example, with sections at 0
                // and 0.5, a value of 0.7 selects index 1.
                for (int i = 0; i < Sections.Length; i++)
                {
                    if (Sections.Length - 1 - i >= 1 && normalizedValue >= Sections[i].Value && normalizedValue < Sections[i + 1].Value)
                    {
                        SelectedIndex = i;
                        break;
                    }
                    else
                    {
                        SelectedIndex = i;
                    }

                }
                // The sprite is swapped only when the section has one and it differs, while the
                // colour is always applied.
                if (Sections[SelectedIndex].sprite != null && HandleImage.sprite != Sections[SelectedIndex].sprite)
                    HandleImage.sprite = Sections[SelectedIndex].sprite;
                HandleImage.color = Sections[SelectedIndex].Color;
            }

            if (SliderText != null) SliderText.text = PreHandleText + CurrentValue.ToString() + PostHandleText;

            if (BackgroundPosition != null)
            {
                if (LeftBackground != null) LeftBackground.position = BackgroundPosition.position;
                if (RightBackground != null) RightBackground.position = BackgroundPosition.position;
            }
        }

        private void SnapValue(ref float value)
        {
            // Rounds to the nearest integer, then snaps to the closest multiple, with exact halves
            // going up. With an interval of 5, 7 gives remainder 2 and becomes 5, while 8 gives
            // remainder 3 and becomes 10.
            value = Mathf.RoundToInt(value);
            int sectionRemainder = Mathf.RoundToInt(value) % SnappingInterval;
            if (sectionRemainder == 0f) return;
            if (sectionRemainder < SnappingInterval / 2f)
            {
                value -= sectionRemainder;
                return;
            }
            else
            {
                value += SnappingInterval - sectionRemainder;
                return;
            }

        }

        /// <summary>
        /// Passes sendCallback false, so onValueChanged is not raised, but the value still snaps
        /// and the handle still updates.
        /// </summary>
        public void SetDisplayValue(int value)
        {
            Set(value, false);
        }
    }
}
