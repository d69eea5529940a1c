/*
 * Marks a page for ContainerScrollRect, exposing the RectTransform whose position it snaps to.
 */
using UnityEngine;

namespace BraviLor.Scripts.Views
{
    public class ScrollPage : MonoBehaviour
    {
        public RectTransform rectTransform;
    }
}
