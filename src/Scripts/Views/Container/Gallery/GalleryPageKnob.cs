/*
 * A clickable page indicator that reports its pageIndex through Selected. Toggle fades its image
 * to full or 60% opacity over 0.1 s to mark whether that page is current.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BraviLor.Scripts.Views.Container.Gallery
{
    public class GalleryPageKnob : MonoBehaviour, IPointerClickHandler
    {
        public Action<int> Selected;
        public int pageIndex;
        [SerializeField] private Image image;
        public Color Colour { set => image.color = value; }

        public void OnPointerClick(PointerEventData eventData)
        {
            Selected?.Invoke(pageIndex);
        }

        public virtual void Toggle(bool isSelected)
        {
            image.DOFade(isSelected ? 1f : 0.6f, 0.1f);
        }
    }
}
