/*
 * Holds one key and value line of the plot dimensions list, with a background used for striping,
 * and raises OnClick when the row is clicked.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BraviLor.Scripts.Views
{
    public class PlotDetailDimensionRow : MonoBehaviour, IPointerClickHandler
    {
        public TMP_Text key;
        public TMP_Text value;
        public Image background;
        public Action OnClick;
        
        public void OnPointerClick(PointerEventData eventData)
        {
            OnClick?.Invoke();
        }
    }
}
