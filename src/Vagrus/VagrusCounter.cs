/*
 * Integer counter driven by minus and plus buttons and shown as "value/max". Each press steps by
 * one and clamps to Range.x through Range.y; e.g. with Range (0, 5), pressing plus at 5 stays at
 * 5. Value starts at 0 and is not clamped until the first press.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Vagrus
{
    public class VagrusCounter : MonoBehaviour
    {
        [Header("Buttons")]
        [SerializeField]
        Button buttonMinus;

        [SerializeField]
        Button buttonPlus;

        [Header("Text")]
        [SerializeField]
        TextMeshProUGUI counterText;

        int value;
        public int Value { get => value; }

        public Vector2Int Range;

        public void UpdateText()
        {
            counterText.text = value.ToString() + "/" + Range.y.ToString();
        }

        public void ButtonMinus()
        {
            value--;
            value = Mathf.Clamp(value, Range.x, Range.y);
            UpdateText();
        }

        public void ButtonPlus()
        {
            value++;
            value = Mathf.Clamp(value, Range.x, Range.y);
            UpdateText();
        }
    }
}
