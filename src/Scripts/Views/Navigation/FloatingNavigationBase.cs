/*
 * Base behaviour for a draggable floating menu that walks a tree of NavigationItem nodes. A
 * main-button press moves the NavigationLevel between Closed, Root and SubMenu. Pressing a folder
 * item makes it the current node and re-shows the menu, while pressing any other item raises
 * ItemOpened. Setting the level, theme or current item calls an overridable hook so subclasses can
 * update their visuals, and a level change also tweens the menu back inside the screen. Dragging
 * moves the RectTransform with the pointer, and releasing it clamps the menu to the screen with a
 * little inertia.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BraviLor.Scripts.Views.Navigation
{
    public abstract class FloatingNavigationBase : MonoBehaviour, INavigationMenu, IDragHandler, IEndDragHandler, IBeginDragHandler
    {
        /// <summary>
        /// Replaced on every ShowMenu and HideMenu; subclasses pass its Token to their animations,
        /// so a new show or hide cancels the animations of the previous one.
        /// </summary>
        protected CancellationTokenSource CancellationTokenSource;
        protected RectTransform _rectTransform;
        private NavigationItem _navigationItem;
        private NavigationLevel _navigationLevel;
        private MenuTheme _currentTheme;
        /// <summary>
        /// Offset from the pointer to the anchored position, taken at drag start so the menu keeps
        /// its grip point instead of jumping. Example: anchored (100,50) and pointer (120,80) give
        /// (-20,-30), so a pointer at (200,100) puts the menu at (180,70).
        /// </summary>
        private Vector2 _dragDiff;
        private bool _interactable;
        
        public event Action<NavigationItem> ItemOpened;

        /// <summary>
        /// When false, OnNavigationMainButtonDown ignores presses; subclasses clear it while their
        /// show and hide run.
        /// </summary>
        protected bool Interactable
        {
            get => _interactable;
            set => _interactable = value;
        }
        public NavigationLevel NavigationLevel
        {
            get => _navigationLevel;
            // The hook runs before the bounds check, and the check uses a zero delta, so the menu
            // is re-clamped with no inertia using the Size of the new level.
            private set
            {
                _navigationLevel = value;
                OnLevelChange(value);
                CheckScreenBounds(Vector2.zero);
            }
        }
        public MenuTheme CurrentTheme 
        {
            get => _currentTheme;
            private set
            {
                _currentTheme = value;
                OnThemeChange(_currentTheme);
            }
        }
        
        public NavigationItem CurrentNavigationItem
        {
            get => _navigationItem;
            private set
            {
                _navigationItem = value;
                OnNavigationItemChange(_navigationItem);
            }
        }
        /// <summary>
        /// Size is the footprint used when clamping to the screen; Position is the value the bounds
        /// tween animates.
        /// </summary>
        protected abstract Vector2 Size { get; }        
        protected abstract Vector2 Position { get; set; }

        protected virtual void Awake()
        {
            Interactable = true;
            _rectTransform = GetComponent<RectTransform>();
        }

        /// <summary>
        /// While the level is Closed, only the current node changes and the menu stays closed.
        /// Otherwise a node with no Parent gives Root and any other node gives SubMenu.
        /// </summary>
        public virtual void SetData(NavigationItem navigationItem)
        {
            CurrentNavigationItem = navigationItem;
            if (NavigationLevel != NavigationLevel.Closed)
            {
                NavigationLevel = navigationItem.Parent == null ? NavigationLevel.Root : NavigationLevel.SubMenu;
            }
        }

        public virtual void SetTheme(MenuTheme menuTheme)
        {
            CurrentTheme = menuTheme;
        }
        
        [ContextMenu("ShowMenu")]
        public virtual UniTask ShowMenu()
        {
            return ResetCancellationTokenSource();
        }
        
        [ContextMenu("HideMenu")]
        public virtual UniTask HideMenu()
        {
            return ResetCancellationTokenSource();
        }

        /// <summary>
        /// Cancels the old source so animations started with its token stop, then creates a fresh
        /// one. Overrides call this before they read the token.
        /// </summary>
        private UniTask ResetCancellationTokenSource()
        {
            CancellationTokenSource?.Cancel();
            CancellationTokenSource = new CancellationTokenSource();
            return UniTask.CompletedTask;
        }

        protected virtual void OnLevelChange(NavigationLevel level)
        {
            // Do nothing.
        }

        protected virtual void OnThemeChange(MenuTheme currentTheme)
        {
            // Do nothing.
        }

        protected virtual void OnNavigationItemChange(NavigationItem navigationItem)
        {
            // Do nothing.
        }

        /// <summary>
        /// LastVisited is recorded only when the item is a direct child of the current node.
        /// </summary>
        protected virtual void OnNavigationItemDown(NavigationItem item)
        {
            if(CurrentNavigationItem.SubNodes.Contains(item)) CurrentNavigationItem.LastVisited = item;
            if (item.Type == NavigationItemType.Folder)
            {
                SetData(item);
                ShowMenu();
            }
            else
            {
                ItemOpened?.Invoke(item);
            }
        }

        /// <summary>
        /// Closed shows the menu and goes to Root. Root hides it and goes to Closed. SubMenu moves
        /// up to the parent node, and SetData then gives Root if that parent is the tree root.
        /// </summary>
        protected virtual void OnNavigationMainButtonDown()
        {
            if(!Interactable) return;
            switch (NavigationLevel)
            {
                case NavigationLevel.Closed:
                    ShowMenu();
                    NavigationLevel = NavigationLevel.Root;
                    break;
                case NavigationLevel.Root:
                    HideMenu();
                    NavigationLevel = NavigationLevel.Closed;
                    break;
                case NavigationLevel.SubMenu:
                    SetData(_navigationItem.Parent);
                    ShowMenu();
                    break;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            _dragDiff = _rectTransform.anchoredPosition - eventData.position;
        }
        
        public void OnDrag(PointerEventData eventData)
        {
            _rectTransform.anchoredPosition = eventData.position + _dragDiff;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            Debug.Log($"{eventData.delta}:{eventData.position}");
            // The last frame's pointer delta lets the menu carry on a little in the direction it
            // was thrown before it is clamped.
            CheckScreenBounds(eventData.delta);
        }

        /// <summary>
        /// Dividing the delta by Time.deltaTime turns it into a per-second velocity for
        /// VectorUtility.Inertia. The clamp uses the full width, half the height and an offset of
        /// minus half the height. Example: Size (300,400) gives a size of (300,200) and an offset
        /// of (0,-200) inside VectorUtility.ScreenSize. The move itself is a 0.1 s tween.
        /// </summary>
        private async void CheckScreenBounds(Vector2 delta)
        {
            var inertia = VectorUtility.Inertia(delta / Time.deltaTime, 0.1f);
            var position = _rectTransform.anchoredPosition + inertia;
            var newSize = new Vector2(Size.x, Size.y / 2);
            var clamp = VectorUtility.ClampPosition(position, newSize, new Vector2(0f, -(Size / 2).y), VectorUtility.ScreenSize);
            await AnimateToPosition(clamp, 0.1f);
        }
        
        /// <summary>
        /// Drives Position through a virtual Vector3 tween that writes Position on every update.
        /// Awaiting with TweenCancelBehaviour.Kill kills the tween if the token is cancelled.
        /// </summary>
        private async UniTask AnimateToPosition(Vector2 destination, float duration, CancellationToken cancellationToken = default, Ease easing = Ease.InOutSine)
        {
            var tween = DOVirtual.Vector3(Position, destination, duration, value => Position = value).SetEase(easing);
            if (cancellationToken.IsCancellationRequested) return;
            await tween.ToUniTask(TweenCancelBehaviour.Kill, cancellationToken);
        }
    }
}
