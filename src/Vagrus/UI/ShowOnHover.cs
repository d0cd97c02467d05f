/*
 * Fades a target graphic in while the pointer is over this element and out when it leaves. Start
 * fades it to fully transparent, and every fade takes fadeDuration seconds while ignoring
 * Time.timeScale, so it still runs when the game is paused.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Vagrus.UI
{
    public class ShowOnHover : UIBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        Graphic targetGraphic;

        [SerializeField]
        float fadeDuration = 0.1f;

        protected override void Start()
        {
            base.Start();

            targetGraphic.CrossFadeAlpha(0f, fadeDuration, true);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            targetGraphic.CrossFadeAlpha(1f, fadeDuration, true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            targetGraphic.CrossFadeAlpha(0f, fadeDuration, true);
        }
    }
}
