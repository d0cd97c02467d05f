/*
 * On click, finds which character of the attached TextMeshPro text lies under the pointer;
 * entering or leaving the text does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class TextHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    TextMeshProUGUI textMesh;   // Reference to the Text component.

    void Awake()
    {
        // Get a reference to the Text component.
        textMesh = gameObject.GetComponent<TextMeshProUGUI>();
		rectt = gameObject.GetComponent<RectTransform>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
		return;
    }


    public void OnPointerExit(PointerEventData eventData)
    {
		return;
    }

	public void OnPointerClick(PointerEventData eventData)
	{
		FindIntersectingCharacter(eventData.position);
	}

	RectTransform rectt;
	/// <summary>
	/// Converts each laid-out character's corners from the text's local space to world space and
	/// tests them against the position. Strict comparisons exclude edges, the first hit returns its
	/// source index, and no hit returns -1.
	/// </summary>
	int FindIntersectingCharacter(Vector2 position) {
		for (int i = 0; i < textMesh.textInfo.characterCount; i++) {
            var charInfo = textMesh.textInfo.characterInfo[i];

            Vector3 bottomLeft = rectt.TransformPoint(charInfo.bottomLeft);
            Vector3 topRight = rectt.TransformPoint(charInfo.topRight);
            if (position.x > bottomLeft.x && position.x < topRight.x &&
                    position.y > bottomLeft.y && position.y < topRight.y) {
                return charInfo.index;
            }
        }
        return -1;
	}
}
