/*
 * A menu contract that takes a MenuTheme and a NavigationItem and raises ItemOpened with a
 * NavigationItem.
 */
using System;
using BraviLor.Scripts.Models;

namespace BraviLor.Scripts.Views.Navigation
{
    public interface INavigationMenu
    {
        event Action<NavigationItem> ItemOpened;
        void SetTheme(MenuTheme menuTheme);
        void SetData(NavigationItem navigationItem);
    }
}
