/*
 * One row of the list menu. It shows a NavigationItem's name, reports pointer-down through
 * OnClick, and switches between the theme's Primary and Secondary colours on hover. Components are
 * looked up on first use and cached. SetNavigationItem sets the active flag and Hide clears it,
 * and the owning menu reuses only views whose flag is false. Show and the hover handlers read
 * _currentTheme, so SetTheme must run before them.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.ScriptableObjects;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BraviLor.Scripts.Views.Navigation.List
{
    public class FloatingListNavigationItem : MonoBehaviour, IListNavigationEventHandler
    {
        public Action<NavigationItem> OnClick;
        public bool active;
        
        private TextMeshProUGUI _name;
        private NavigationItem _navigationItem;
        private RectTransform _parentRectTransform;
        private RectTransform _rectTransform;
        private Image _image;
        private MenuTheme _currentTheme;
        /// <summary>
        /// For views the list menu instantiates, this is the item column, whose width Show grows
        /// to.
        /// </summary>
        private RectTransform ParentTransform
        {
            get
            {
                if (_parentRectTransform == null)
                {
                    _parentRectTransform = transform.parent.GetComponent<RectTransform>();
                }
                return _parentRectTransform;
            }
        }
        public RectTransform RectTransform
        {
            get
            {
                if (_rectTransform == null) _rectTransform = GetComponent<RectTransform>();
                return _rectTransform;
            }
        }
        private Image Image
        {
            get
            {
                if (_image == null) _image = GetComponent<Image>();
                return _image;
            }
        }
        private TextMeshProUGUI Name
        {
            get
            {
                if (_name == null) _name = GetComponentInChildren<TextMeshProUGUI>();
                return _name;
            }
        }

        /// <summary>
        /// Collapses the width to 0 and tweens it to the parent's width over 0.2 s. At the same
        /// time it fades the Primary colour in from alpha 0. Both tweens take the token, so a later
        /// ShowMenu cancels them. The tweens are not awaited, so the method returns once they have
        /// started.
        /// </summary>
        public async UniTask Show(CancellationToken token)
        {
            gameObject.SetActive(true);
            var rectSize = RectTransform.sizeDelta;
            rectSize = new Vector2(0, rectSize.y);
            RectTransform.sizeDelta = rectSize;
            RectTransform.DOSizeDelta(new Vector2(ParentTransform.sizeDelta.x, rectSize.y), 0.2f).ToUniTask(cancellationToken: token);
            Image.color = _currentTheme.Primary;
            Image.color = new Color(Image.color.r, Image.color.g, Image.color.b, 0);
            Image.DOFade(1, 0.2f).ToUniTask(cancellationToken: token);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            active = false;
        }
        
        /// <summary>
        /// The sibling index from item.Order sets the row's place in the layout, whatever order the
        /// views were created in.
        /// </summary>
        public void SetNavigationItem(NavigationItem item)
        {
            _navigationItem = item;
            if (Name != null)
            {
                Name.text = _navigationItem.Name;
            }
            transform.SetSiblingIndex(item.Order);
            active = true;
        }

        public void SetTheme(MenuTheme theme)
        {
            _currentTheme = theme;
            Image.color = theme.Primary;
            if (Name != null)
            {
                Name.color = theme.Text;
            }
        }

        /// <summary>
        /// Only the row height is set here; Show sets the width.
        /// </summary>
        public void SetProperties(ListNavigationProperties.NavigationItemProperties properties)
        {
            RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, properties.itemSize.y);
            Name.margin = properties.textMargin;
        }
        
        public void OnPointerDown(PointerEventData eventData)
        {
            OnClick?.Invoke(_navigationItem);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            Image.color = _currentTheme.Secondary;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Image.color = _currentTheme.Primary;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
        }
    }
}
