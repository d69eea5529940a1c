/*
 * One slice of a circular navigation menu: a ring segment drawn with a Shapes Disc, plus a content
 * block kept at the slice centre. Show and Hide tween the canvas alpha and the ring thickness
 * together, and every thickness step re-places the content. SetRadius must run before
 * ManualUpdate, because SliceCenter reads the parent it stores. SetTheme must run before any
 * colour change, because NormalColor and HighlightColor come from the theme. Select highlights the
 * slice and raises OnSelected.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Utilities;
using Shapes;
using UnityEngine;
using UnityEngine.UI;

namespace BraviLor.Scripts.Views.Navigation.Circular
{
    public class CircularNavigationItem : MonoBehaviour
    {
        [SerializeField] private Disc slice;
        [SerializeField] private RectTransform content;
        [SerializeField] private Image sliceIcon;
        [SerializeField] private Text text;
        [SerializeField] private CanvasGroup canvasGroup;

        public Action<NavigationItem> OnSelected;

        private CircularFloatingNavigation _parent;
        private MenuTheme _menuTheme;
        private NavigationItem _navigationItem;
        private float _innerRadius, _outerRadius;
        private float _start;
        private float _thickness;
        private float _centerAngle;
        private Color NormalColor => _menuTheme.Primary;
        private Color HighlightColor => _menuTheme.Secondary;

        public async UniTask Show(float duration, Ease easing, CancellationToken cancellationToken)
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            // Starting from zero alpha and zero thickness makes each Show fade in and widen the
            // ring from nothing.
            canvasGroup.alpha = 0;
            slice.Thickness = 0;
            await Animate(duration, easing, true, cancellationToken);
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }
        }

        public async UniTask Hide(float duration, Ease easing, CancellationToken cancellationToken)
        {
            await Animate(duration, easing, false, cancellationToken);

            // A cancelled hide leaves the object active at whatever alpha and thickness the tweens
            // had reached.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            gameObject.SetActive(false);
        }

        private async Task Animate(
            float duration,
            Ease easing,
            bool animateIn,
            CancellationToken cancellationToken)
        {
            float endAlpha = animateIn ? 1 : 0;
            // The target thickness comes from SetRadius, so a Show before SetRadius animates to
            // zero.
            float endRadius = animateIn ? _thickness : 0;

            var fadeTween = canvasGroup.DOFade(endAlpha, duration)
                .SetEase(easing)
                .ToUniTask(cancellationToken: cancellationToken);

            // Each thickness step also calls ManualUpdate, which re-places the content from the
            // current transform and parent position.
            var thicknessTween = DOVirtual
                .Float(
                    slice.Thickness,
                    endRadius,
                    duration, current => { slice.Thickness = current; ManualUpdate(); }
                )
                .SetEase(easing)
                .WithCancellation(cancellationToken);

            await UniTask.WhenAll(fadeTween, thicknessTween);
        }

        public void Select(bool isOver)
        {
            SetColor(isOver);
            // Leaving the slice only resets its colour; OnSelected fires only when the pointer is
            // over it.
            if (!isOver)
            {
                return;
            }

            OnSelected?.Invoke(_navigationItem);
        }

        private void SetColor(bool selected)
        {
            slice.Color = selected ? HighlightColor : NormalColor;
        }

        public void ManualUpdate()
        {
            Vector3 newPos = SliceCenter();
            newPos.z = 89;
            content.transform.position = newPos;
        }

        public void ToggleIcon(bool state)
        {
            sliceIcon.gameObject.SetActive(state);
        }

        private Vector2 SliceCenter()
        {
            // Weights the inner radius by the parent's iconDistance: inner 100, outer 200 and
            // iconDistance 2 give (200+200)/3 ≈ 133. That value is then scaled by
            // lossyScale.magnitude, which is about 1.73 for unit scale.
            float radius = (_innerRadius * _parent.iconDistance + _outerRadius) / 3;
            Transform localTransform = transform;
            radius *= localTransform.lossyScale.magnitude;

            // The middle angle is half the sum of start and end, so 90° and 150° give 120°. It is
            // offset by the item's z rotation, turned about -forward, and added to the parent
            // position.
            float angleSum = slice.AngRadiansStart * Mathf.Rad2Deg + slice.AngRadiansEnd * Mathf.Rad2Deg;

            Vector2 point = (Vector2)(
                Quaternion.AngleAxis(localTransform.rotation.eulerAngles.z - angleSum / 2, -Vector3.forward)
                * new Vector3(radius, 0));

            return point + (Vector2)_parent.transform.position;
        }

        public void SetRadius(float iR, float oR, CircularFloatingNavigation creator)
        {
            float thickness = oR - iR;

            // Only a visible slice gets its thickness updated; a collapsed slice stays at 0 until
            // Show animates it to _thickness.
            if (slice.Thickness != 0)
            {
                slice.Thickness = slice.Thickness != 0 ? thickness : 0;
            }

            // For example, iR 100 and oR 200 give thickness 100 and radius 150.
            slice.Radius = iR + (thickness / 2);
            _thickness = thickness;
            _parent = creator;
            _innerRadius = iR;
            _outerRadius = oR;
        }

        public void SetAngles(float startAngle, float centerAngle)
        {
            // Angles arrive in degrees and centerAngle is the span, so start 90 with span 60
            // covers 90° to 150°.
            slice.AngRadiansStart = startAngle * Mathf.Deg2Rad;
            slice.AngRadiansEnd = (startAngle + centerAngle) * Mathf.Deg2Rad;
            _centerAngle = centerAngle;
        }

        public void SetData(NavigationItem item)
        {
            _navigationItem = item;

            if (text != null)
            {
                text.text = item.Name;
            }

            // Highlights the item that its parent records as LastVisited; other items keep their
            // current colour.
            if (item.Parent != null && item.Parent.LastVisited == item)
            {
                SetColor(true);
            }
        }

        public void SetTheme(MenuTheme currentTheme)
        {
            // A null theme is ignored and the previous theme stays in use.
            if (currentTheme == null)
            {
                return;
            }

            _menuTheme = currentTheme;

            slice.Color = currentTheme.Primary;
            text.color = currentTheme.Text;
        }

        private void OnDestroy()
        {
            transform.DOKill();
            canvasGroup.DOKill();
        }
    }
}
