/*
 * List-style floating menu made of a main button beside a vertical column of item views, with one
 * view for each sub node of the current NavigationItem. SetData hides the existing views and moves
 * them to a free pool. It then reuses or instantiates one view per child and sets a breadcrumb
 * title. ShowMenu reveals the items from the middle outward, a pair at a time, and blocks
 * main-button input until it finishes. Theme changes reach the main button and both the in-use and
 * the pooled views, so a reused view already has the current theme.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.ScriptableObjects;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BraviLor.Scripts.Views.Navigation.List
{
    public class FloatingListNavigation : FloatingNavigationBase
    {
        public ListNavigationProperties properties;
        public TextMeshProUGUI txtTitle;
        
        [SerializeField] private FloatingListNavigationItem prefab;
        [SerializeField] private ListNavigationMainButton mainButton;
        [SerializeField] private VerticalLayoutGroup verticalLayoutGroup;
        
        private HorizontalLayoutGroup _horizontalLayoutGroup;
        /// <summary>
        /// The first list holds the views bound to the current node's children, and the second
        /// holds hidden views waiting for reuse. SetData and CreateNavigationItem move each view
        /// between them, so a view sits in only one list at a time.
        /// </summary>
        private readonly List<FloatingListNavigationItem> _navigationItemViews = new List<FloatingListNavigationItem>();
        private readonly List<FloatingListNavigationItem> _freeNavigationItemViews = new List<FloatingListNavigationItem>();
        private RectTransform _itemsContent;
        
        /// <summary>
        /// When closed, this is only the main button. When open, it is the button plus the item
        /// width across, and the button height plus one item height per view down. Example: button
        /// (80,80), item (200,40) and 5 items give (280,280).
        /// </summary>
        protected override Vector2 Size => NavigationLevel == NavigationLevel.Closed ? mainButton.RectTransform.sizeDelta
            : new Vector2(mainButton.RectTransform.sizeDelta.x + properties.ItemProperties.itemSize.x, mainButton.RectTransform.sizeDelta.y + properties.ItemProperties.itemSize.y * _navigationItemViews.Count);
        /// <summary>
        /// Maps straight to anchoredPosition, the same value the base drag handlers set.
        /// </summary>
        protected override Vector2 Position { get => _rectTransform.anchoredPosition; set => _rectTransform.anchoredPosition = value; }

        protected override void Awake()
        {
            base.Awake();
            _itemsContent = verticalLayoutGroup.GetComponent<RectTransform>();
            mainButton.OnClick += OnNavigationMainButtonDown;
            mainButton.RectTransform.sizeDelta = properties.mainButtonSize;
            _horizontalLayoutGroup = GetComponent<HorizontalLayoutGroup>();
            _horizontalLayoutGroup.spacing = properties.contentSpacing;
            // The column width is fixed to the item width because each item's Show grows to its
            // parent's width.
            verticalLayoutGroup.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, properties.ItemProperties.itemSize.x);
            verticalLayoutGroup.spacing = properties.ItemProperties.itemSpacing;
        }

        private void Start()
        {
            // Syncs the icon with the starting level; this runs in Start, after the button's Awake
            // has built its sprite list.
            mainButton.SetNavigationLevel(NavigationLevel);
        }

        /// <summary>
        /// Each old view is unsubscribed before it is pooled, so a reused view never calls
        /// OnNavigationItemDown twice. A root node gets a null title.
        /// </summary>
        public override void SetData(NavigationItem navigationItem)
        {
            base.SetData(navigationItem);
            foreach (var itemView in _navigationItemViews)
            {
                itemView.OnClick -= OnNavigationItemDown;
                itemView.Hide();
                _freeNavigationItemViews.Add(itemView);
            }
            _navigationItemViews.Clear();
            foreach (var item in navigationItem.SubNodes)
            {
                CreateNavigationItem().SetNavigationItem(item);
            }
            txtTitle.text = navigationItem.Parent != null ? GetNavigationTitle(navigationItem) : null;
        }

        /// <summary>
        /// Takes the first pooled view whose active flag is false; removing it and breaking at once
        /// keeps the loop index valid. Only new instances need the theme and item properties,
        /// because pooled views already have them. The caller binds the view straight away, which
        /// sets active again.
        /// </summary>
        private FloatingListNavigationItem CreateNavigationItem()
        {
            FloatingListNavigationItem itemView = null;
            for (var i = 0; i < _freeNavigationItemViews.Count; i++)
            {
                if (_freeNavigationItemViews[i].active) continue;
                itemView = _freeNavigationItemViews[i];
                _freeNavigationItemViews.Remove(itemView);
                break;
            }
            if (itemView == null)
            {
                itemView = Instantiate(prefab, verticalLayoutGroup.transform);
                if (CurrentTheme != null) itemView.SetTheme(CurrentTheme);
                itemView.SetProperties(properties.ItemProperties);
            }
            itemView.OnClick += OnNavigationItemDown;
            _navigationItemViews.Add(itemView);
            return itemView;
        }
        
        /// <summary>
        /// Example: with 4 views, midIndex is 1 and maxIndex is 3, so pairs (1,2) then (0,3) are
        /// shown. With 5 views, index 2 comes first, then (1,3) and (0,4). With 1 view, only index
        /// 0 is shown. With 0 views, nothing is shown. Each step waits animationDelay seconds.
        /// </summary>
        public override async UniTask ShowMenu()
        {
            // Replaces the token source before any Token is read, which cancels the previous
            // show's animations.
            base.ShowMenu();
            var midIndex = _navigationItemViews.Count / 2 - 1;
            var maxIndex = _navigationItemViews.Count - 1;
            Interactable = false;
            if (_navigationItemViews.Count % 2 == 0)
            {
                for (var i = midIndex; i >= 0; i--)
                {
                    _navigationItemViews[i].Show(CancellationTokenSource.Token);
                    _navigationItemViews[maxIndex - i].Show(CancellationTokenSource.Token);
                    await UniTask.Delay(System.TimeSpan.FromSeconds(properties.ItemProperties.animationDelay));
                }
            }
            else
            {
                _navigationItemViews[midIndex+1].Show(CancellationTokenSource.Token);
                await UniTask.Delay(System.TimeSpan.FromSeconds(properties.ItemProperties.animationDelay));
                for (var i = midIndex; i >= 0; i--)
                {
                    _navigationItemViews[i].Show(CancellationTokenSource.Token);
                    _navigationItemViews[maxIndex - i].Show(CancellationTokenSource.Token);
                    await UniTask.Delay(System.TimeSpan.FromSeconds(properties.ItemProperties.animationDelay));
                }
            }
            Interactable = true;
        }

        /// <summary>
        /// All views are hidden at once but stay in the in-use list, so the next SetData returns
        /// them to the pool.
        /// </summary>
        public override UniTask HideMenu()
        {
            base.HideMenu();
            Interactable = false;
            foreach (var itemView in _navigationItemViews)
            {
                itemView.Hide();
            }
            Interactable = true;
            return UniTask.CompletedTask;
        }

        protected override void OnThemeChange(MenuTheme currentTheme)
        {
            mainButton.SetTheme(currentTheme);
            foreach (var itemView in _navigationItemViews)
            {
                itemView.SetTheme(currentTheme);
            }
            foreach (var itemView in _freeNavigationItemViews)
            {
                itemView.SetTheme(currentTheme);
            }
        }

        protected override void OnLevelChange(NavigationLevel level)
        {
            mainButton.SetNavigationLevel(level);
        }

        /// <summary>
        /// Recurses until it reaches a node whose parent is the root, so the root's name never
        /// appears. Each level then appends its name and " | ". Example: for Root &gt; A &gt; B,
        /// item B gives "A | B | ".
        /// </summary>
        private static string GetNavigationTitle(NavigationItem item)
        {
            var result = string.Empty;
            if (item.Parent.Parent != null)
            {
                result = GetNavigationTitle(item.Parent);
            }
            result += item.Name + " | ";
            return result;
        }
    }
}
