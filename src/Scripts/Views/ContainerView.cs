/*
 * A movable, resizable and rotatable panel on a canvas that opens, closes and toggles fullscreen
 * with tweens and takes Lean Touch finger and gesture input. Gesture motion is not applied at
 * once: OnGestureActive adds each frame's pinch, twist and drag to accumulators, and LateUpdate
 * drains a damped share of them into Size, Angle and Position. On gesture release the panel glides
 * by inertia and is clamped to the screen, then, when pixelPerfect is set, snaps its angle after a
 * delay. Animations move the pivot to the centre and set it back to zero when they finish. Init
 * must run after Awake, because it binds Theme and builds the toolbar from the view model.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Lean.Touch;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Utilities;
using BraviLor.Scripts.Utilities.LeanTouchHelpers;
using BraviLor.Scripts.ViewModels;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static BraviLor.Scripts.Utilities.VectorUtility;
using Color = UnityEngine.Color;

namespace BraviLor.Scripts.Views
{
    public class ContainerView : View<ContainerViewModel>, IContainerLeanTouchHandler, IPointerDownHandler
    {
        [HideInInspector]
        public bool pixelPerfect = true;
        [SerializeField]
        protected ContainerToolbar toolbar;

        public Action<ContainerView> OnClose;

        /// <summary>
        /// Each set, on or off, clears all three accumulators, so motion left from an earlier
        /// gesture is dropped when a new one starts and whatever is undrained at release is
        /// discarded.
        /// </summary>
        private bool dampenGestures 
        { 
            get => _dampenGestures; 
            set 
            { 
                _gestureScale = 0f;
                _gestureRotation = 0f;
                _gestureDrag = Vector2.zero;
                _dampenGestures = value;
            }
        }
        /// <summary>
        /// Write-only target of the Theme binding made in CreateBindings; only the primary
        /// wall-mode colour is used, as the background colour.
        /// </summary>
        public Theme Theme
        {
            set => BackgroundColour = value.WallModeTheme.Primary;
        }
        public Color BackgroundColour
        {
            get => _background.color;
            set => _background.color = value;
        }
        public bool IsFullscreen
        {
            get => _isFullscreen;
            // Turning fullscreen on also raises the panel above its siblings; while true, the
            // finger and gesture handlers ignore input.
            set
            {
                _isFullscreen = value;
                if (value)
                {
                    BringToFront();
                }
            }
        }
        public Vector2 Size
        {
            get => RectTransform.sizeDelta;
            // Every write, including each tween step, goes through OnSizeChange so subclasses can
            // follow the size.
            set
            {
                RectTransform.sizeDelta = value;
                OnSizeChange(value);
            }
        }
        protected virtual void OnSizeChange(Vector2 size) { }
        public Vector2 Position
        {
            get => RectTransform.anchoredPosition;
            set
            {
                RectTransform.anchoredPosition = value;
                OnPositionChange(value);
            }
        }
        protected virtual void OnPositionChange(Vector2 value) { }
        public float Angle 
        { 
            // Only the z rotation is read or written; Unity reports it in the range 0 to 360.
            get => RectTransform.rotation.eulerAngles.z; 
            set => RectTransform.rotation = Quaternion.Euler(0f, 0f, value); 
        }
        public float Opacity
        {
            get => _canvasGroup.alpha;
            set => _canvasGroup.alpha = value;
        }
        public Vector2 PivotPoint
        {
            get => RectTransform.pivot;
            set => RectTransform.SetPivot(value);
        }

        protected RectTransform RectTransform;
        /// <summary>
        /// The toolbar is built from this list in InstantiateToolbar, so entries must be in it
        /// before Init runs.
        /// </summary>
        protected readonly List<ContainerToolbar.ButtonType> ButtonTypes = new()
        {
            ContainerToolbar.ButtonType.Close,
            ContainerToolbar.ButtonType.Fullscreen
        };
        private Image _background;
        private CanvasGroup _canvasGroup;
        private Vector2 _sizeCached;
        private Vector2 _positionCached;
        private float _angleCached;

        private bool _isFullscreen;
        private bool _dampenGestures;
        private float _gestureScale;
        private float _gestureRotation;
        private Vector2 _gestureDrag;
        private Vector2 _velocity;
        /// <summary>
        /// Cancels the delayed angle snap started by OnGestureUp. A cancelled source can't be
        /// reused, so each cancel is followed by a new one.
        /// </summary>
        private CancellationTokenSource _rotationCancellation = new ();

        protected virtual void Awake()
        {
            // The Image and CanvasGroup must sit on the same GameObject as the RectTransform.
            RectTransform = GetComponent<RectTransform>();
            _background = GetComponent<Image>();
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        public void Init(ContainerViewModel viewModel = null)
        {
            base.Init(viewModel);
            CreateBindings();
            // Runs after the bindings because the toolbar reads ViewModel.Theme.
            InstantiateToolbar();
        }
        protected override void CreateBindings()
        {
            // Added before AddBindings so subclass bindings come after it and before the base
            // ones.
            Bindings.Add(new Peppermint.DataBinding.Binding(nameof(Theme), this, nameof(Theme)));
            AddBindings();
            base.CreateBindings();
        }
        protected virtual void AddBindings()
        {
        }
        protected virtual void InstantiateToolbar()
        {
            toolbar.Init(ButtonTypes, ViewModel.Theme.WallModeTheme);
            toolbar.ButtonPressed += OnButtonPress;
            toolbar.ButtonReleased += OnButtonRelease;
        }
        protected virtual void OnButtonPress(ContainerToolbar.ButtonType buttonType)
        {
            // Any press raises the panel; the action waits for release.
            BringToFront();
        }
        protected virtual void OnButtonRelease(ContainerToolbar.ButtonType buttonType)
        {
            switch (buttonType)
            {
                case ContainerToolbar.ButtonType.Close:
                    OnCloseButton();
                    break;
                case ContainerToolbar.ButtonType.Fullscreen:
                    ToggleFullscreen();
                    break;
            }
        }
        public void BringToFront() => transform.SetAsLastSibling();

        /// <summary>
        /// With pixelPerfect, size and position are rounded first. The panel starts at zero size
        /// and grows around its centre while fading in over 0.05 s, then the pivot returns to zero
        /// and Size is set again to the exact target.
        /// </summary>
        public async UniTaskVoid OpenContainer(Vector2 size, Vector2 position)
        {
            if (pixelPerfect)
            {
                size = size.RoundToInt();
                position = position.RoundToInt();
            }
            Size = Vector2.zero;
            Position = position;
            PivotPoint = CenterPivot;
            await UniTask.WhenAll(
                AnimateToOpacity(1f, 0.05f),
                AnimateToSize(size, ContainerViewModel.ContainerOpenTransitionDuration, easing: Ease.OutQuad)
            );
            PivotPoint = Vector2.zero;
            Size = size;
        }
        /// <summary>
        /// Shrinks around the centre while fading out, then destroys the GameObject, so the view
        /// can't be used after this is awaited.
        /// </summary>
        public async UniTaskVoid CloseContainer()
        {
            PivotPoint = CenterPivot;
            await UniTask.WhenAll(
                AnimateToOpacity(0f, 0.05f),
                AnimateToSize(Vector2.zero, ContainerViewModel.ContainerCloseTransitionDuration, easing: Ease.OutQuad)
            );
            Destroy(gameObject);
        }
        public void ToggleFullscreen()
        {
            // The toolbar gets the new state before the animation starts.
            toolbar.ToggleFullscreen(!_isFullscreen);
            if (IsFullscreen)
            {
                AnimateBackFromFullscreen().Forget();
            }
            else
            {
                // A pending angle snap would fight the fullscreen tween, so it is cancelled here.
                _rotationCancellation.Cancel();
                _rotationCancellation = new CancellationTokenSource();

                PivotPoint = CenterPivot;
                // Set before the tween so touch input is blocked while it runs.
                IsFullscreen = true;
                _sizeCached = Size;
                _positionCached = Position;
                // The snapped angle is stored, so leaving fullscreen returns to a snapped angle,
                // not the exact one the gesture left.
                _angleCached = RectTransformUtilityExtension.SnapAngle(Angle, ContainerViewModel.SnapAngle);
                AnimateToFullscreen().Forget();
            }
        }
        /// <summary>
        /// With the pivot at the centre, moving to half the screen size centres the panel while it
        /// grows to the screen size and turns to 0 degrees.
        /// </summary>
        private async UniTaskVoid AnimateToFullscreen() =>
            await UniTask.WhenAll(
                AnimateToSize(ScreenSize, ContainerViewModel.ContainerFullscreenTransitionDuration, easing: Ease.OutQuad),
                AnimateToAngle(0f, ContainerViewModel.ContainerFullscreenTransitionDuration, easing: Ease.OutQuad),
                AnimateToPosition(ScreenSize * 0.5f, ContainerViewModel.ContainerFullscreenTransitionDuration, easing: Ease.OutQuad)
            );
        private async UniTaskVoid AnimateBackFromFullscreen()
        {
            await UniTask.WhenAll(
                AnimateToSize(_sizeCached, ContainerViewModel.ContainerFullscreenTransitionDuration, easing: Ease.OutQuad),
                AnimateToAngle(_angleCached, ContainerViewModel.ContainerFullscreenTransitionDuration, easing: Ease.OutQuad),
                AnimateToPosition(_positionCached, ContainerViewModel.ContainerFullscreenTransitionDuration, easing: Ease.OutQuad)
            );
            // IsFullscreen stays true until the panel is back, so touches are ignored during the
            // return.
            IsFullscreen = false;
            PivotPoint = Vector2.zero;
        }
        public virtual void OnFingerUpdate(LeanFinger finger, ILeanTouchHandler.State fingerState)
        {
            // Fingers flagged BubbleUps are skipped here, as is all input in fullscreen.
            if (IsFullscreen || finger.BubbleUps)
            {
                return;
            }
            switch (fingerState)
            {
                case ILeanTouchHandler.State.Down:
                    OnFingerDown(finger);
                    break;
                case ILeanTouchHandler.State.Active:
                    OnFingerActive(finger);
                    break;
                case ILeanTouchHandler.State.Up:
                    OnFingerUp(finger);
                    break;
            }
        }
        public virtual void OnFingerDown(LeanFinger finger)
        {
            BringToFront();
        }
        public virtual void OnFingerActive(LeanFinger finger)
        {   
        }
        public virtual void OnFingerUp(LeanFinger finger)
        {
        }
        public virtual void OnGestureUpdate(List<LeanFinger> gestureFingers, ILeanTouchHandler.State gestureState)
        {
            if (IsFullscreen)
            {
                return;
            }
            switch (gestureState)
            {
                case ILeanTouchHandler.State.Down:
                    OnGestureDown(gestureFingers);
                    break;
                case ILeanTouchHandler.State.Active:
                    OnGestureActive(gestureFingers);
                    break;
                case ILeanTouchHandler.State.Up:
                    OnGestureUp(gestureFingers);
                    break;
            }
        }
        public virtual void OnGestureDown(List<LeanFinger> gestureFingers)
        {
            BringToFront();

            dampenGestures = true;
            _rotationCancellation.Cancel();
            _rotationCancellation = new CancellationTokenSource();

            // The pivot is reset to zero first so the local point below is measured from the
            // bottom-left corner. Dividing by Size makes it a normalised pivot: size (400, 200)
            // with local point (100, 50) gives pivot (0.25, 0.25), so scaling and rotation turn
            // about the centre of the fingers.
            PivotPoint = Vector2.zero;
            var pivot = LeanGesture.GetScreenCenter(gestureFingers).RoundToInt();
            RectTransformUtility.ScreenPointToLocalPointInRectangle(RectTransform, pivot, Camera.main, out var localPoint);
            PivotPoint = localPoint / Size;
        }
        public virtual void OnGestureActive(List<LeanFinger> gestureFingers)
        {
            // Pinch scale is a ratio; subtracting 1 makes it a growth amount, so 1.05 adds 0.05.
            var scale = LeanGesture.GetPinchScale(gestureFingers) - 1f;
            var rotation = LeanGesture.GetTwistDegrees(gestureFingers);
            var drag = LeanGesture.GetScreenDelta(gestureFingers);
            _gestureScale += scale;
            _gestureRotation += rotation;
            _gestureDrag += drag;
        }
        public virtual void OnGestureUp(List<LeanFinger> gestureFingers)
        {
            dampenGestures = false;
            // Accumulators are cleared by the setter, so motion not yet drained is dropped.
            PivotPoint = Vector2.zero;
            // The last frame's screen delta drives the inertia glide.
            var delta = LeanGesture.GetScreenDelta(gestureFingers);
            if (pixelPerfect)
            {
                Size = Size.RoundToInt();
            }
            EndContainerDrag(delta).Forget();
            // Uses the current token, so the next gesture or a fullscreen toggle cancels this
            // snap.
            EndContainerRotate(cancellationToken: _rotationCancellation.Token).Forget();
        }

        protected virtual void LateUpdate()
        {
            DampenGestureTranslations();
        }
        private void DampenGestureTranslations()
        {
            if (!dampenGestures)
            {
                return;
            }
            // Each frame a share of each accumulator is applied and the rest is kept. With
            // _gestureScale 0.2 and a factor of 0.5, lerp is 0.1, Size is multiplied by 1.1 and
            // 0.1 is left for the next frame.
            var factor = MathUtility.DampenFactor(15f, Time.deltaTime);
            if (_gestureScale != 0f)
            {
                var lerp = Mathf.Lerp(_gestureScale, 0f, factor);
                var totalScale = 1f + _gestureScale - lerp;
                // The scaled size goes through FitY with the view model's minimum and maximum
                // sizes.
                Size = (Size * totalScale).FitY(ContainerViewModel.MinSize, ContainerViewModel.MaxSize);
                _gestureScale = lerp;
            }
            if (_gestureRotation != 0f)
            {
                var lerp = Mathf.Lerp(_gestureRotation, 0f, factor);
                Angle += _gestureRotation - lerp;
                _gestureRotation = lerp;
            }
            if (_gestureDrag != Vector2.zero)
            {
                var lerp = Vector2.Lerp(_gestureDrag, Vector2.zero, factor);
                Position += _gestureDrag - lerp;
                _gestureDrag = lerp;
            }
        }
        public async UniTask AnimateToSize(Vector2 destination, float duration, CancellationToken cancellationToken = default, Ease easing = Ease.InOutSine)
        {
            // Tweens through the Size setter so OnSizeChange fires on each step. SetTarget(this)
            // lets the DOKill in OnDestroy stop it, and cancelling the token kills the tween.
            await DOVirtual.Vector3(Size, destination, duration, value => Size = value)
                .SetEase(easing)
                .SetTarget(this)
                .ToUniTask(TweenCancelBehaviour.Kill, cancellationToken);
        }
        public async UniTask AnimateToPosition(Vector2 destination, float duration, CancellationToken cancellationToken = default, Ease easing = Ease.InOutSine)
        {
            await DOVirtual.Vector3(Position, destination, duration, value => Position = value)
                .SetEase(easing)
                .SetTarget(this)
                .ToUniTask(TweenCancelBehaviour.Kill, cancellationToken);
        }
        public async UniTask AnimateToAngle(float destination, float duration, CancellationToken cancellationToken = default, Ease easing = Ease.InOutSine)
        {
            // The end value goes through ClosestDestinationDegrees with the current angle before
            // the tween starts.
            await DOVirtual.Float(Angle, RectTransformUtilityExtension.ClosestDestinationDegrees(destination, Angle), duration, value => Angle = value)
                .SetEase(easing)
                .SetTarget(this)
                .ToUniTask(TweenCancelBehaviour.Kill, cancellationToken);
        }
        public async UniTask AnimateToOpacity(float destination, float duration, CancellationToken cancellationToken = default, Ease easing = Ease.OutQuad)
        {
            await DOVirtual.Float(_canvasGroup.alpha, destination, duration, value => _canvasGroup.alpha = value)
                .SetEase(easing)
                .SetTarget(this)
                .ToUniTask(TweenCancelBehaviour.Kill, cancellationToken);
        }
        private void OnCloseButton()
        {
            // Only notifies the OnClose subscriber; this method does not animate or destroy the
            // panel.
            OnClose.Invoke(this);
        }
        private async UniTaskVoid EndContainerRotate(float duration = 0.5f, float delay = 0.5f, CancellationToken cancellationToken = default)
        {
            // Angle snapping happens only when pixelPerfect is set.
            if (pixelPerfect)
            {
                await UniTask.Delay(TimeSpan.FromSeconds(delay), cancellationToken: cancellationToken);
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                // Snap rotation turns about the centre, then the pivot returns to zero unless
                // cancelled.
                PivotPoint = CenterPivot;
                await AnimateToAngle(RectTransformUtilityExtension.SnapAngle(Angle, ContainerViewModel.SnapAngle), duration, cancellationToken, Ease.InOutCirc);
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                PivotPoint = Vector2.zero;
            }
        }
        private async UniTaskVoid EndContainerDrag(Vector2 delta, float duration = 0.1f)
        {
            // Dividing the last frame's delta by the frame time gives a speed: 10 px over 0.02 s
            // is 500 px/s. That speed goes to Inertia with the glide duration to get the extra
            // offset.
            var predictedDelta = (delta / Time.deltaTime).Inertia(duration);
            var predictedPosition = Position + predictedDelta;
            if (pixelPerfect)
            {
                predictedPosition = predictedPosition.RoundToInt();
            }
            await ConstrainPosition(predictedPosition, duration);
        }
        private async UniTask ConstrainPosition(Vector2 position, float duration)
        {
            // Rotating the size vector gives the turned extent used for clamping: at 90 degrees,
            // (400, 200) becomes (-200, 400).
            var predictedSize = RectTransform.rotation * Size;
            // The destination is clamped between zero and the screen size.
            var destination = ClampPosition(position, predictedSize, Vector2.zero, ScreenSize);
            await AnimateToPosition(destination, duration, easing: Ease.OutCirc);
        }
        /// <summary>
        /// Empty, but implementing the handler makes this object the pointer-down target the
        /// EventSystem finds.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {}
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Unsubscribes from the toolbar, cancels a pending snap, and kills every tween
            // targeting this view.
            toolbar.ButtonPressed -= OnButtonPress;
            toolbar.ButtonReleased -= OnButtonRelease;
            _rotationCancellation.Cancel();
            _rotationCancellation.Dispose();
            this.DOKill();
        }
    }
}
