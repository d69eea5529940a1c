/*
 * The central button of the circular menu. It shows a next, close or back icon for the current
 * navigation level and tints its disc with the theme's secondary colour while hovered. Pointer
 * exit or release restores the primary colour, and pointer down raises OnClick.
 */
using System;
using System.Collections.Generic;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Views.Navigation.List;
using Shapes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BraviLor.Scripts.Views.Navigation.Circular
{
    public class CircularNavigationMainButton : MonoBehaviour, IListNavigationEventHandler
    {
        public Action OnClick;

        [SerializeField] private Sprite imgNext;
        [SerializeField] private Sprite imgBack;
        [SerializeField] private Sprite imgClose;
        [SerializeField] private Image icon;
        [SerializeField] private Disc disc;

        private MenuTheme _currentTheme;
        private List<Sprite> _images;
        
        private void Awake()
        {
            // SetNavigationLevel casts the level to an index into this list, so the
            // NavigationLevel values must match the order next, close, back.
            _images = new List<Sprite> { imgNext, imgClose, imgBack };
            icon.sprite = _images[0];
        }

        public void SetRadius(float radius)
        {
            disc.Radius = radius;
        }

        public void SetTheme(MenuTheme menuTheme)
        {
            _currentTheme = menuTheme;
            disc.Color = menuTheme.Primary;
        }

        public void SetNavigationLevel(NavigationLevel level)
        {
            icon.sprite = _images[(int)level];
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            OnClick?.Invoke();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Reads _currentTheme, so SetTheme must run before any hover event arrives.
            disc.Color = _currentTheme.Secondary;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            disc.Color = _currentTheme.Primary;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            disc.Color = _currentTheme.Primary;
        }
    }
}
