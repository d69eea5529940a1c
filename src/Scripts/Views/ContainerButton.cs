/*
 * Provides a toolbar button that reports presses and releases through callbacks and animates its
 * colours with DOTween. Pointer enter and exit set a flag that decides whether pointer down and up
 * may fire OnPress and OnRelease. While the pointer is over the button, its background lightens,
 * and it returns to the colour saved by CacheBackgroundColour. For that reason, the theme must be
 * applied before the colour is cached. Toggle flips Active and swaps the two theme colours between
 * background and icon. Each colour has one tween handle, so a new animation kills the running one
 * first.
 */
using DG.Tweening;
using BraviLor.Scripts.Models;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BraviLor.Scripts.Views
{
    public class ContainerButton : MonoBehaviour, IContainerButtonHandler, IPointerDownHandler, IPointerUpHandler,
        IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private Image iconImage;
        [SerializeField]
        private Image backgroundImage;
        [SerializeField]
        private RectTransform background;

        public ContainerToolbar.ButtonType type;
        public bool toggleable;

        public bool Active { get; private set; }
        /// <summary>
        /// Set true on pointer enter and false on exit. If the pointer leaves before it is lifted,
        /// no release callback fires.
        /// </summary>
        private bool _canTrigger;
        private Color _primaryColour;
        private Color _secondaryColour;
        /// <summary>
        /// The colour HighlightBackground(false) tweens back to. It is only written by
        /// CacheBackgroundColour, so it keeps whatever colour was current at that call.
        /// </summary>
        private Color _backgroundCached;
        private const float BackgroundTransitionDuration = 0.3f;
        /// <summary>
        /// These handles are kept so each new tween can kill the one still running on the same
        /// image, and OnDestroy can stop both.
        /// </summary>
        private Tweener _backgroundColourChange;
        private Tweener _iconColourChange;

        public Sprite toggledIcon;
        public Sprite defaultIcon;

        public Sprite Icon
        {
            get => iconImage.sprite;
            set => iconImage.sprite = value;
        }

        /// <summary>
        /// Write-only. It applies colours instantly, without tweening: primary on the background
        /// and secondary on the icon. This is the same pairing Toggle returns to when deactivating.
        /// </summary>
        public WallModeTheme WallModeTheme
        {
            set
            {
                _primaryColour = value.ToolbarPrimary;
                _secondaryColour = value.ToolbarSecondary;
                
                iconImage.color = _secondaryColour;
                backgroundImage.color = _primaryColour;
            }
        }

        public bool Visible
        {
            get => gameObject.activeSelf;
            set => gameObject.SetActive(value);
        }

        public bool ShowBottomBorder
        {
            // Moving offsetMin.y to 1 raises the background's bottom edge by one unit, leaving a
            // one-unit strip beneath it. The x offset is preserved.
            set => background.offsetMin = new Vector2(background.offsetMin.x, value ? 1f : 0f);
        }

        public System.Action<ContainerButton> OnPress;
        public System.Action<ContainerButton> OnRelease;

        public void OnPointerEnter(PointerEventData eventData)
        {
            // The button only highlights when the pointer's current press began on this button and
            // it is not toggled on.
            if (eventData.pointerPress == gameObject && !Active)
            {
                HighlightBackground();
            }

            _canTrigger = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _canTrigger = false;
            // An active button keeps its toggled background when the pointer leaves.
            if (! Active)
            {
                HighlightBackground(false);
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!_canTrigger)
            {
                return;
            }

            HighlightBackground();
            OnPress?.Invoke(this);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (_canTrigger)
            {
                OnRelease?.Invoke(this);
            }

            // Non-toggleable buttons drop the highlight on release. Toggleable ones keep it until
            // Toggle tweens them to their new state colours.
            if (!toggleable)
            {
                HighlightBackground(false);
            }
        }

        /// <summary>
        /// Active uses the secondary colour for the background and primary for the icon; inactive
        /// is the reverse. Both tweens last 0.3 seconds, and the sprite swaps immediately.
        /// </summary>
        public void Toggle()
        {
            if (Active)
            {
                Active = false;
                TweenBackground(_primaryColour);
                TweenIconColour(_secondaryColour);
                Icon = defaultIcon;
            }
            else
            {
                Active = true;
                TweenBackground(_secondaryColour);
                TweenIconColour(_primaryColour);
                Icon = toggledIcon;
            }
        }

        /// <summary>
        /// Lerps from the image's current colour, which may be mid-tween. For example, black with t
        /// = 0.2 gives (0.2, 0.2, 0.2).
        /// </summary>
        private Color CalculateBackgroundHighlight(float t = 0.2f)
        {
            return Color.Lerp(backgroundImage.color, Color.white, t);
        }

        private void HighlightBackground(bool shouldHighlight = true)
        {
            TweenBackground(shouldHighlight
                ? CalculateBackgroundHighlight()
                : _backgroundCached);
        }

        public void CacheBackgroundColour()
        {
            _backgroundCached = backgroundImage.color;
        }
        
        private void TweenBackground(Color destinationColour)
        {
            // Kills the running tween first so two tweens never write the same colour in the same
            // frame.
            _backgroundColourChange?.Kill();
            _backgroundColourChange = DOVirtual.Color(backgroundImage.color,
                destinationColour, BackgroundTransitionDuration,
                value => backgroundImage.color = value);
        }
        
        private void TweenIconColour(Color destinationColour)
        {
            _iconColourChange?.Kill();
            _iconColourChange = DOVirtual.Color(iconImage.color,
                destinationColour, BackgroundTransitionDuration,
                value => iconImage.color = value);
        }

        /// <summary>
        /// Stops both tweens so their callbacks no longer write to images on a destroyed object.
        /// </summary>
        private void OnDestroy()
        {
            _backgroundColourChange?.Kill();
            _iconColourChange?.Kill();
        }
    }
}
