/*
 * A Unity asset, creatable from the Create menu, that holds the layout and animation settings for
 * a list-style navigation. It stores the main button size and content spacing, plus a nested
 * serializable group of per-item settings: size, spacing, text margin, and the DOTween delay and
 * easing used to animate items.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace BraviLor.Scripts.ScriptableObjects
{
    [CreateAssetMenu]
    public class ListNavigationProperties : ScriptableObject
    {
        public Vector2 mainButtonSize = new Vector2(64, 64);
        public float contentSpacing = 30;
        public NavigationItemProperties ItemProperties;

        [Serializable]
        public class NavigationItemProperties
        {
            public Vector2 itemSize = new Vector2(400, 60);
            public float animationDelay = 0.1f;
            public float itemSpacing = 2;
            public Ease animationEase = Ease.InOutBack;
            public Vector4 textMargin = Vector4.zero;
        }
    }
}
