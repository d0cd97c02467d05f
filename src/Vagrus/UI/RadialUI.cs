/*
 * Drives a radial menu of seven buttons and a distance readout: a full, a top and a bottom button
 * on the left and on the right, plus one down button. Callers pick a RadialType for each side.
 * GetState then searches the left, right and down state arrays in that order, and SetButton copies
 * the chosen state's sprites, wires the click action and registers a tooltip link. SetTooltip must
 * run before any Set call, because SetButton and the Move and March cases of SetDistanceDisplayed
 * use the stored tooltip.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Vagrus.UI
{
    public class RadialUI : MonoBehaviour
    {
        [SerializeField] [Header("Buttons")]
        private Button buttonLeft;
        
        [SerializeField] 
        private Button buttonRight;
        
        [SerializeField] 
        private Button buttonDown;
        
        [SerializeField] 
        private Button buttonLeftTop;
        
        [SerializeField] 
        private Button buttonLeftBot;
        
        [SerializeField] 
        private Button buttonRightTop;
        
        [SerializeField] 
        private Button buttonRightBot;

        /// <summary>
        /// GetState searches these tables by type across all three arrays, so which array a state
        /// sits in does not limit the side that can use it. A type listed in more than one array
        /// resolves to the first one in left, right, down order.
        /// </summary>
        [SerializeField] 
        private RadialState[] LeftStates;
        
        [SerializeField] 
        private RadialState[] RightStates;

        [SerializeField] 
        private RadialState[] DownStates;

        [SerializeField] [Header("Images")]
        private Image moveImage;

        [SerializeField] [Header("Sprites")]        
        private Sprite moveSprite;

        [SerializeField] 
        private Sprite forceSprite;

        [SerializeField] 
        private Sprite unavailableSprite;

        [SerializeField] [Header("Text")]
        private TextMeshProUGUI moveText;

        /// <summary>
        /// Not serialized; it is set only by SetTooltip.
        /// </summary>
        private Tooltip tooltip;

        [SerializeField] [Header("Other")]
        private Canvas canvas;

        /// <summary>
        /// Setup distance number with icon
        /// </summary>
        public void SetDistanceDisplayed(RadialMovementType type, int amount)
        {
            // The icon is hidden when amount is zero, and the method then returns before the
            // sprite or text is touched, so moveText keeps its previous value.
            moveImage.gameObject.SetActive(amount != 0);
            moveImage.alphaHitTestMinimumThreshold = 0.1f;

            if (amount == 0)
                return;

            switch (type)
            {
                case RadialMovementType.Move:
                    moveImage.sprite = moveSprite;
                    // The Move and March links both use this component's GameObject instance ID as
                    // their key, so they share one key on the "radialmenu" page.
                    this.tooltip.AddLink("radialmenu", gameObject.GetInstanceID().ToString(), Tooltip.GetDescription("NodeMoveNumber"), canvas.gameObject, moveImage.gameObject, true);
                    break;
                case RadialMovementType.March:
                    moveImage.sprite = forceSprite;
                    this.tooltip.AddLink("radialmenu", gameObject.GetInstanceID().ToString(), Tooltip.GetDescription("NodeMarchNumber"), canvas.gameObject, moveImage.gameObject, true);
                    break;
                // Unavailable shows its sprite but registers no tooltip link.
                case RadialMovementType.Unavailable:
                    moveImage.sprite = unavailableSprite;
                    break;
                // Any other type hides the icon, yet the text below is still updated.
                default:
                    moveImage.gameObject.SetActive(false);
                    break;
            }
            
            moveText.text = amount.ToString();
        }
        
        /// <summary>
        /// Setup left buttons based off type
        /// </summary>
        public void SetLeft(RadialType type, Action fullAction = null, Action topAction = null, Action botAction = null)
        {
            // GetState returns null for an unknown type. Only the Full, Top and Bottom positions
            // are applied. The top and bottom buttons are hidden unless the state lists them.
            buttonLeftTop.gameObject.SetActive(false);
            buttonLeftBot.gameObject.SetActive(false);
            foreach (var button in GetState(type).Buttons)
            {
                switch (button.Position)
                {
                    case RadialPos.Full:
                        SetButton(buttonLeft, button, fullAction);
                        break;
                    case RadialPos.Top:
                        SetButton(buttonLeftTop, button, topAction);
                        break;
                    case RadialPos.Bottom:
                        SetButton(buttonLeftBot, button, botAction);
                        break;
                }
            }
        }

        /// <summary>
        /// Setup right buttons based off type
        /// </summary>
        public void SetRight(RadialType type, Action fullAction = null, Action topAction = null, Action botAction = null)
        {
            buttonRightTop.gameObject.SetActive(false);
            buttonRightBot.gameObject.SetActive(false);
            // Works like SetLeft: both half buttons are hidden first and shown again only if the
            // state lists them, and the full button is never hidden here.
            foreach (var button in GetState(type).Buttons)
            {
                switch (button.Position)
                {
                    case RadialPos.Full:
                        SetButton(buttonRight, button, fullAction);
                        break;
                    case RadialPos.Top:
                        SetButton(buttonRightTop, button, topAction);
                        break;
                    case RadialPos.Bottom:
                        SetButton(buttonRightBot, button, botAction);
                        break;
                }
            }
        }

        /// <summary>
        /// Setup bottom button based off type
        /// </summary>
        public void SetBottom(RadialType type, Action fullAction = null)
        {
            var state = GetState(type);

            // Only the first listed button is used, whatever its Position. An empty or null
            // Buttons array leaves buttonDown unchanged, including its old listener.
            if (state.Buttons != null && state.Buttons.Length > 0)
            {
                SetButton(buttonDown, state.Buttons[0], fullAction);
            }
        }

        /// <summary>
        /// Send tooltip manager to radialUI
        /// </summary>
        public void SetTooltip(Tooltip tooltip)
        {
            this.tooltip = tooltip;
            // The page is activated through a static call, which does not depend on the instance
            // passed in.
            Tooltip.ActivatePage("radialmenu", true);
        }

        /// <summary>
        /// Set button data
        /// </summary>
        private void SetButton(Button button, RadialButtonInfo info, Action action)
        {
            // Old listeners are cleared so that a reused button drops its previous action. With a
            // null action the button is left with no click handler.
            button.onClick.RemoveAllListeners();
            
            if (action!= null)
                button.onClick.AddListener(action.Invoke);
            
            // targetGraphic is cast to Image, so each radial button's target graphic must be an
            // Image. The 0.1 alpha threshold limits click hits to pixels with alpha of at least
            // 0.1.
            button.spriteState = info.states;
            ((Image)button.targetGraphic).sprite = info.baseState;
            ((Image)button.targetGraphic).alphaHitTestMinimumThreshold = 0.1f;
            // Buttons are activated here. SetLeft and SetRight hide unused top and bottom buttons.
            button.gameObject.SetActive(true);
            
            // Each button's tooltip is keyed by the button's own instance ID, which keeps it apart
            // from the distance icon's key.
            tooltip.AddLink("radialmenu", button.gameObject.GetInstanceID().ToString(), Tooltip.GetDescription(info.TooltipName), canvas.gameObject, button.gameObject, true);
        }

        /// <summary>
        /// Get right button for  tutorial
        /// </summary>
        public GameObject GetTutorialRightButton()
        {
            // Only the full right button is exposed, and the half buttons have no accessor.
            return buttonRight.gameObject;
        }

        /// <summary>
        /// Find state data of  a given type
        /// </summary>
        private RadialState GetState(RadialType type)
        {
            foreach (var leftSstate in LeftStates)
            {
                if (type == leftSstate.Type)
                    return leftSstate;
            }
            
            foreach (var rightSstate in RightStates)
            {
                if (type == rightSstate.Type)
                    return rightSstate;
            }
            
            foreach (var downSstate in DownStates)
            {
                if (type == downSstate.Type)
                    return downSstate;
            }

            // Returns null when no array holds the type, and every caller reads Buttons from the
            // result.
            return null;
        }
    }
}
