/*
 * A vertical slider whose fill height over the track height is a value from 0 to 1. Dragging
 * changes the fill and reports the new value through OnValueChanged. Toggle fades the slider in or
 * out, and each call cancels the fade still running from the call before.
 */
using BraviLor.Scripts.Models;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace BraviLor.Scripts.Views
{
    public class ContainerVolumeTrack : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IEndDragHandler, IDragHandler
    {
        [SerializeField] 
        private RectTransform background;
        [SerializeField] 
        private RectTransform foreground;
        [SerializeField]
        private Image backgroundImage;
        [SerializeField]
        private Image foregroundImage;
        [SerializeField]
        private CanvasGroup canvasGroup;

        public Action<float> OnValueChanged;
        public float Value
        {
            // Zero track height gives a division by zero here.
            get => foreground.sizeDelta.y / background.sizeDelta.y;
            set
            {
                // The value is clamped to 0–1, then becomes a fill height: track 300 with value
                // 0.5 gives 150. Setting it does not raise OnValueChanged.
                value = Mathf.Clamp(value, 0f, 1f);
                var height = background.sizeDelta.y * value;
                foreground.sizeDelta = new Vector2(foreground.sizeDelta.x, height);
            }
        }

        private bool _visible;
        private bool _dragging;
        private CancellationTokenSource _cancellationTokenSource;
        private float _totalDrag;
        public void SetTheme(WallModeTheme wallModeTheme)
        {
            backgroundImage.color = wallModeTheme.ToolbarPrimary;
            foregroundImage.color = wallModeTheme.ToolbarSecondary;
        }
        public async void Toggle()
        {
            // Cancels any fade in progress so two toggles don't run against each other.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();

            if (_visible)
            {
                _visible = false;
                await AnimateOpacity(0f, _cancellationTokenSource.Token);
                // The field is read after the await, so the check sees whichever source is current
                // when the fade ends.
                if (!_cancellationTokenSource.IsCancellationRequested)
                {
                    gameObject.SetActive(false);
                }
            }
            else
            {
                _visible = true;
                // Activated before the fade so the fade-in is visible.
                gameObject.SetActive(true);
                await AnimateOpacity(1f, _cancellationTokenSource.Token);
            }
        }
        public void OnBeginDrag(PointerEventData eventData)
        {
            _dragging = true;
            // Dragging starts from the current fill height.
            _totalDrag = foreground.sizeDelta.y;
        }
        public void OnEndDrag(PointerEventData eventData)
        {
            _dragging = false;
        }
        public void OnDrag(PointerEventData eventData)
        {
            if (!_dragging)
            {
                return;
            }
            // The running total is not clamped; only the height is. After dragging 50 px past the
            // top, the finger must come back 50 px before the fill shrinks.
            _totalDrag += eventData.delta.y;
            var height = Mathf.Clamp(_totalDrag, 0f, background.sizeDelta.y);
            foreground.sizeDelta = new Vector2(foreground.sizeDelta.x, height);
            OnValueChanged?.Invoke(Value);
        }
        private async UniTask AnimateOpacity(float destination, CancellationToken cancellationToken)
        {
            await canvasGroup.DOFade(destination, 0.2f)
                .ToUniTask(TweenCancelBehaviour.Kill, cancellationToken);
        }
        private void OnDestroy()
        {
            _cancellationTokenSource?.Cancel();
        }
        /// <summary>
        /// Empty, but implementing the handler makes this object the pointer-down target the
        /// EventSystem finds.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {}
    }
}
