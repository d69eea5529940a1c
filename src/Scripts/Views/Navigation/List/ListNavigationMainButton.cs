/*
 * Main toggle button of the list menu. It raises OnClick on pointer down, swaps its icon to match
 * the navigation level, and tints its background with the theme on hover and release.
 */
using System;
using System.Collections.Generic;
using BraviLor.Scripts.Models;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BraviLor.Scripts.Views.Navigation.List
{
    public class ListNavigationMainButton : MonoBehaviour, IListNavigationEventHandler
    {
        public Action OnClick;
        [SerializeField] private Sprite imgNext;
        [SerializeField] private Sprite imgBack;
        [SerializeField] private Sprite imgClose;
        [SerializeField] private Image image;
        [SerializeField] private Image icon;
        
        private RectTransform _rectTransform;
        private MenuTheme _currentTheme;
        private List<Sprite> _images;
        /// <summary>
        /// Looked up on first get and cached; the setter replaces the cache.
        /// </summary>
        public RectTransform RectTransform { get 
        {
            if (_rectTransform == null) _rectTransform = GetComponent<RectTransform>();
            return _rectTransform;
        } set => _rectTransform = value; }

        private void Awake()
        {
            // SetNavigationLevel indexes this list with the NavigationLevel cast to int. The enum
            // value 0 shows imgNext, 1 shows imgClose and 2 shows imgBack.
            _images = new List<Sprite>{imgNext, imgClose, imgBack};
            icon.sprite = _images[0];
        }

        public void SetNavigationLevel(NavigationLevel level)
        {
            icon.sprite = _images[(int)level];
        }

        public void SetTheme(MenuTheme menuTheme)
        {
            _currentTheme = menuTheme;
            image.color = menuTheme.Primary;
        }
        
        public void OnPointerDown(PointerEventData eventData)
        {
            OnClick?.Invoke();
        }

        /// <summary>
        /// The pointer handlers read _currentTheme, so SetTheme must run before pointer events
        /// arrive.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            image.color = _currentTheme.Secondary;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            image.color = _currentTheme.Primary;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            image.color = _currentTheme.Primary;
        }
    }
}
