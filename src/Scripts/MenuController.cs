/*
 * Keeps one scene-wide MenuController reachable through the static Instance and hands navigation
 * items and menu themes straight to its FloatingListNavigation, which does the display work.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace BraviLor.Scripts
{
    using BraviLor.Scripts.Models;
    using BraviLor.Scripts.Views.Navigation.List;
    /// <summary>
    /// Manages navigation panels and data on menu
    /// </summary>
    public class MenuController : MonoBehaviour
    {
        [FormerlySerializedAs("listFloatingNavigation")] public FloatingListNavigation floatingListNavigation;

        public static MenuController Instance { get; private set; }

        private void Awake()
        {
            // The first instance to run Awake becomes Instance; later ones leave it unchanged and
            // are not reachable through it.
            if (Instance == null)
            {
                Instance = this;
            }
        }

        public void SetNavigationItem(NavigationItem item)
        {
            floatingListNavigation.SetData(item);
        }

        public void SetTheme(MenuTheme theme)
        {
            floatingListNavigation.SetTheme(theme);
        }
    }
}
