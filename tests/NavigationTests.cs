/*
 * Tests both wall menus and the controller that feeds them. The list menu is driven by calling
 * OnPointerDown on its main button and items, and Shown reads the labels of active rows. The
 * circular menu is driven by LeanTouch taps at offsets from its centre, and Slices counts its
 * items. Frames are advanced after each step so animations finish before level, title, rows,
 * slices or lines are checked. The last test builds a list menu from the scene's prefab without
 * starting the app and passes it a theme and a two-item folder through MenuController.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Views;
using BraviLor.Scripts.Views.Navigation;
using BraviLor.Scripts.Views.Navigation.Circular;
using BraviLor.Scripts.Views.Navigation.List;
using Lean.Touch;
using Shapes;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace BraviLor.Scripts.Tests
{
    public class NavigationTests
    {
        [Fact]
        public void ListMenuOpensFoldersGoesBackAndOpensItems()
        {
            using var app = new TestApp();
            var wall = app.RunToWall();
            var menu = wall.GetComponentInChildren<FloatingListNavigation>();
            var main = menu.GetComponentInChildren<ListNavigationMainButton>();
            MenuTheme theme = wall.ViewModel.Theme.MenuTheme;

            // At root the list shows Explore and Local area, coloured from the wall's menu theme.
            Down(main);
            TestApp.Frames(10);
            Assert.Equal(new[] { "Explore", "Local area" }, Shown(menu));
            var explore = Item(menu, "Explore");
            Assert.Equal(theme.Primary, explore.GetComponent<Image>().color);
            Assert.Equal(theme.Text, explore.GetComponentInChildren<TextMeshProUGUI>().color);
            // Pressing main at root closes the menu and hides every row.
            Down(main);
            Assert.Equal(NavigationLevel.Closed, menu.NavigationLevel);
            Assert.Empty(Shown(menu));

            Down(main);
            TestApp.Frames(10);
            // Entering Explore shows its five items, sets the title with a trailing separator and
            // changes the main button's icon to back.
            Down(Item(menu, "Explore"));
            TestApp.Frames(15);
            Assert.Equal(new[] { "Street view", "Flythrough", "Gallery", "Availability", "Site plan" }, Shown(menu));
            Assert.Equal("Explore | ", menu.txtTitle.text);
            Assert.Equal("imgBack", main.GetComponentsInChildren<Image>().Single(i => i.name == "Icon").sprite.name);

            // Opening an item leaves the menu in Explore; main then goes back to root and clears
            // the title.
            Down(Item(menu, "Street view"));
            Assert.True(TestApp.Run(() => wall.GetComponentInChildren<ImageContainerView>() != null));
            Down(main);
            TestApp.Frames(10);
            Assert.Equal(new[] { "Explore", "Local area" }, Shown(menu));
            Assert.True(string.IsNullOrEmpty(menu.txtTitle.text));
            Assert.Equal(NavigationLevel.Root, menu.NavigationLevel);
        }

        [Fact]
        public void CircularMenuOpensSlicesByTapAndCentreActsAsMainButton()
        {
            using var app = new TestApp(circularMenu: true);
            var wall = app.RunToWall();
            var menu = wall.GetComponentInChildren<CircularFloatingNavigation>();
            // Two root slices, each with its own divider line.
            Assert.Equal(2, Slices(menu).Length);
            Assert.Equal(2, menu.lineParent.GetComponentsInChildren<Line>().Length);

            Vector2 centre = ((RectTransform)menu.transform).anchoredPosition;
            // A tap at the centre opens the menu at root.
            Tap(centre);
            Assert.Equal(NavigationLevel.Root, menu.NavigationLevel);
            // A tap 160 px above the centre enters Explore. No window opens, and the menu rebuilds
            // five slices and five lines, with no old lines left under lineParent.
            Tap(centre + new Vector2(0f, 160f));
            Assert.Equal("Explore", menu.CurrentNavigationItem.Name);
            Assert.Empty(wall.GetComponentsInChildren<ContainerView>());
            Assert.Equal(5, Slices(menu).Length);
            Assert.Equal(5, menu.lineParent.GetComponentsInChildren<Line>().Length);
            Assert.Equal(5, menu.lineParent.childCount);

            // A tap to the right of the centre hits a slice that opens an image window.
            Tap(centre + new Vector2(160f, 10f));
            Assert.True(TestApp.Run(() => wall.GetComponentInChildren<ImageContainerView>() != null));
            // A tap at the centre inside a folder goes back to root.
            Tap(centre);
            Assert.Equal("Root", menu.CurrentNavigationItem.Name);
            Assert.Equal(2, Slices(menu).Length);

            // The wall and its menu leave Lean Touch when they go.
            Object.DestroyImmediate(wall.gameObject);
            // Every static delegate field of LeanTouch must be null once the wall is destroyed.
            Assert.All(typeof(LeanTouch).GetFields(BindingFlags.NonPublic | BindingFlags.Static)
                .Where(field => typeof(Delegate).IsAssignableFrom(field.FieldType)), field => Assert.Null(field.GetValue(null)));
        }

        [Fact]
        public void MenuControllerHandsDataAndThemeToItsListMenu()
        {
            using var app = new TestApp(start: false);
            // The prefab is cloned under the scene's canvas without starting the app.
            GameObject clone = Object.Instantiate(app.Scene.ListNavigationPrefab, app.Scene.Canvas);
            var controller = clone.AddComponent<MenuController>();
            // The list menu is assigned by hand; the test only adds the controller component.
            controller.floatingListNavigation = clone.GetComponent<FloatingListNavigation>();
            var red = new Color(1f, 0f, 0f);
            var theme = new MenuTheme { Primary = red, Secondary = Color.clear, Text = Color.green };
            var root = new NavigationItem
            {
                Type = NavigationItemType.Folder,
                SubNodes = new List<NavigationItem> { new() { Name = "A", Order = 1 }, new() { Name = "B", Order = 2 } }
            };

            // The controller must pass the theme and the root to the list menu unchanged, as the
            // Same checks require.
            controller.SetTheme(theme);
            controller.SetNavigationItem(root);
            Assert.Same(controller, MenuController.Instance);
            Assert.Same(root, controller.floatingListNavigation.CurrentNavigationItem);
            Assert.Same(theme, controller.floatingListNavigation.CurrentTheme);
            Assert.Equal(red, clone.GetComponentInChildren<ListNavigationMainButton>().GetComponent<Image>().color);
            // Inactive items are included, and both rows must be labelled in Order and coloured
            // with Primary.
            var items = clone.GetComponentsInChildren<FloatingListNavigationItem>(true);
            Assert.Equal(new[] { "A", "B" }, items.Select(i => i.GetComponentInChildren<TextMeshProUGUI>(true).text));
            Assert.All(items, i => Assert.Equal(red, i.GetComponent<Image>().color));
        }

        /// <summary>
        /// A bare pointer-down event, with no position or press target.
        /// </summary>
        private static void Down(IPointerDownHandler handler) => handler.OnPointerDown(new PointerEventData(EventSystem.current));

        private static FloatingListNavigationItem Item(FloatingListNavigation menu, string name) =>
            menu.GetComponentsInChildren<FloatingListNavigationItem>().Single(i => i.GetComponentInChildren<TextMeshProUGUI>().text == name);

        /// <summary>
        /// Labels of the active rows under the menu's layout group, in sibling order.
        /// </summary>
        private static string[] Shown(FloatingListNavigation menu) =>
            menu.GetComponentInChildren<VerticalLayoutGroup>().transform.Cast<Transform>().Where(t => t.gameObject.activeSelf)
                .Select(t => t.GetComponentInChildren<TextMeshProUGUI>().text).ToArray();

        /// <summary>
        /// Inactive slices are included in the count.
        /// </summary>
        private static CircularNavigationItem[] Slices(CircularFloatingNavigation menu) =>
            menu.parent.GetComponentsInChildren<CircularNavigationItem>(true);

        /// <summary>
        /// Down for one frame, then released, with 30 frames for the menu's animation.
        /// </summary>
        private static void Tap(Vector2 position)
        {
            LeanTouch.SetFinger(0, position);
            TestApp.Frames(1);
            LeanTouch.ReleaseFinger(0);
            TestApp.Frames(30);
        }
    }
}
