/*
 * The shared contract for gallery pages that show one cached asset. Each page takes a background
 * colour, loads its media, reports clicks and exposes a horizontal alignment.
 */
using System;
using Cysharp.Threading.Tasks;
using BraviLor.Scripts.Models;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BraviLor.Scripts.Views
{
    public abstract class PlotDetailMedia : ScrollPage, IPointerClickHandler
    {
        public abstract Color mediaBackgroundColour { set; }
        public abstract Action<CachedAsset> OnClick { get; set; }
        public abstract float HorizontalAlignment { get; set; }
        public abstract UniTask LoadMedia(CachedAsset asset);
        public abstract void OnPointerClick(PointerEventData eventData);
    }
}
