/*
 * End-to-end tests of the plot availability list, the plot detail windows and the filter. Each
 * test builds a fresh TestApp whose sample data can be edited before startup. OpenAvailability
 * drives the floating menu to the availability list. The other helpers read rows, cells and named
 * texts out of the view hierarchy, tap objects and run fixed-step frames so that animations and
 * deferred updates settle. The FilterViewModel is resolved from IoC after the app is built, and
 * its plot list is the reference the views are compared against. The private Tap sends pointer
 * events straight to one object, while TestApp.Tap hit-tests a screen point.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using BraviLor.Scripts.Core;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Models.Property;
using BraviLor.Scripts.ViewModels;
using BraviLor.Scripts.Views;
using BraviLor.Scripts.Views.Navigation.List;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Xunit;
using Button = BraviLor.Scripts.Views.ContainerToolbar.ButtonType;

namespace BraviLor.Scripts.Tests
{
    public class PlotTests
    {
        /// <summary>
        /// Separator expected between subtitle parts: a dimmed slash between spaces, after which
        /// full opacity is restored.
        /// </summary>
        private const string S = "<alpha=#66> / <alpha=#FF>";

        /// <summary>
        /// Checks the header's column names and order, that rows show the filtered plots with one
        /// cell per column, alternate-row shading, price sorting, and that tapping a row opens that
        /// plot's detail.
        /// </summary>
        [Fact]
        public void AvailabilityListsFilteredPlotsSortsByHeaderAndOpensDetail()
        {
            // The listing settings come in reverse: the columns still follow their order.
            using var app = new TestApp(dir => Edit(dir, "plot-listing-settings.json", j => new JsonArray(j.AsArray().Reverse().Select(n => n.DeepClone()).ToArray())));
            var view = OpenAvailability(app);
            // Cells reads the active texts under the header in hierarchy order, so this checks
            // both the display names and the column order.
            Assert.Equal(new[] { "Plot", "House type", "Beds", "Storeys", "Area", "Price", "Service charge" }, Cells(view.GetComponentInChildren<AvailabilityHeaderView>()));
            var filter = IoC.Resolve<FilterViewModel>();
            // Before any sort, the list keeps the filter's own plot order.
            Assert.Equal(filter.Plots.Select(p => p.Number), Numbers(view));
            foreach (AvailabilityItemView row in Rows(view))
            {
                // Rows are matched to plots by the number in their first cell, so this check does
                // not depend on row order.
                Plot plot = filter.Plots.Single(p => p.Number == Cells(row)[0]);
                // The cells after the first follow the header: type name, bed count, storey count,
                // area, price text, then the value of custom field 7.
                Assert.Equal(new[] { plot.Type.Name, plot.Type.NumberBeds.ToString(), plot.StoreyCount.ToString(), plot.Type.Area, plot.PriceText, plot.CustomFields.Single(f => f.CustomFieldId == 7).FieldValue }, Cells(row)[1..]);
                // Only rows with an even data index have their background image enabled, so row 0
                // is shaded and row 1 is not.
                Assert.Equal(row.dataIndex % 2 == 0, row.GetComponentInChildren<Image>().enabled);
            }

            SortBy(view, "Price");
            // After sorting by price, plot 3 sits at index 1, so the tap below must open the plot
            // now in that row, not the one there before sorting.
            Assert.Equal(new[] { "4", "3", "5", "2", "1" }, Numbers(view));
            TestApp.Tap(Rows(view)[1]);
            // Run steps frames until the detail exists and its title names the tapped plot, and
            // returns false after 20 seconds.
            Assert.True(TestApp.Run(() => app.Wall.GetComponentInChildren<PlotDetailContainerView>() is { } d && Text(d, "title") == "Plot 3"));
        }

        /// <summary>
        /// Checks that each header sorts by the value its own column shows, by comparing the
        /// resulting order after each tap.
        /// </summary>
        [Fact]
        public void HeadersSortByTheValuesTheirColumnsShow()
        {
            // Each order differs from the one before and from price, location or number; plots 4 and 5 have no parking.
            using var app = new TestApp(dir =>
            {
                // The fifth plot entry gets storey 0; in the Storeys order below, plot 5 comes
                // first.
                Edit(dir, "plots.json", j => { j["plots"][4]["storey"] = 0; return j; });
                // The seventh column is switched to custom field 8 and renamed, so a Parking
                // header exists to be tapped.
                Edit(dir, "plot-listing-settings.json", j => { j[6]["customPlotFieldId"] = 8; j[6]["displayName"] = "Parking"; return j; });
            });
            var view = OpenAvailability(app);
            SortBy(view, "Area");
            Assert.Equal(new[] { "3", "4", "5", "1", "2" }, Numbers(view));
            SortBy(view, "Storeys");
            Assert.Equal(new[] { "5", "3", "4", "1", "2" }, Numbers(view));
            SortBy(view, "Parking");
            // Plots 4 and 5, which have no parking value, sort ahead of the rest.
            Assert.Equal(new[] { "5", "4", "3", "2", "1" }, Numbers(view));
        }

        /// <summary>
        /// Opens three plot details and checks their titles, subtitles, prices, floor plan button
        /// and dimensions, then checks that switching units in one detail changes it in every open
        /// detail.
        /// </summary>
        [Fact]
        public void PlotDetailShowsThePlotAndARowClickSwitchesUnitsForEveryPlot()
        {
            // The Linden and its plots have no pictures: their detail opens with an empty gallery.
            using var app = new TestApp(dir => Edit(dir, "plots.json", j => { j["plotTypes"][1]["assets"] = new JsonArray(); return j; }));
            var view = OpenAvailability(app);
            // Each detail opens over the list: the first two are moved to the corner before the next row's tap.
            foreach (int row in new[] { 2, 1, 0 })
            {
                TestApp.Tap(Rows(view)[row]);
                PlotDetailContainerView opened = null;
                // The last detail in the hierarchy is taken as the newest. The wait ends only once
                // it shows the filter's plot for that row, fully faded in, with its pivot at the
                // corner.
                Assert.True(TestApp.Run(() => (opened = app.Wall.GetComponentsInChildren<PlotDetailContainerView>().LastOrDefault()) != null &&
                                              opened.Plot == IoC.Resolve<FilterViewModel>().Plots[row] && opened.Opacity == 1f && opened.PivotPoint == Vector2.zero));
                // Moving a detail to the origin keeps it off the next row, which TestApp.Tap
                // requires to be topmost at its centre.
                if (row > 0)
                    opened.Position = Vector2.zero;
            }
            // Sorting by title gives plots 1, 2 and 3 in order, whatever order the windows were
            // created in.
            var details = app.Wall.GetComponentsInChildren<PlotDetailContainerView>().OrderBy(d => Text(d, "title")).ToArray();
            var (ashford, sold, linden) = (details[0], details[1], details[2]);
            Assert.Equal(new[] { "Plot 1", "Plot 2", "Plot 3" }, details.Select(d => Text(d, "title")));
            Assert.Equal($"Plot 1{S}Three bedroom detached house", Text(ashford, "subtitle"));
            Assert.Equal($"Apartment 3{S}Linden Court{S}First floor{S}Two bedroom apartment", Text(linden, "subtitle"));
            // The Linden detail, whose plot type lost its assets, has no floor plan button.
            Assert.Equal(new[] { true, false }, new[] { ashford, linden }.Select(d => d.GetComponentsInChildren<ContainerButton>().Any(b => b.type == Button.FloorPlan)));
            // Text also finds inactive texts, so these checks read content even from texts that
            // are not shown.
            Assert.Equal(new[] { "£425,000", "£85,000 - HELP TO BUY", "Dimensions are approximate." }, new[] { "price", "helpToBuyPrice", "disclaimer" }.Select(t => Text(ashford, t)));
            Assert.Equal("Sold", Text(sold, "price"));
            // A sold plot has no help-to-buy text object at all, not merely an empty one.
            Assert.Equal(new[] { true, false }, new[] { ashford, sold }.Select(d => d.GetComponentsInChildren<TMP_Text>().Any(t => t.name == "helpToBuyPrice")));
            // Dimension rows list each room's description and selected dimension, then a
            // total-area row.
            Assert.Equal(ashford.Plot.Type.Dimensions.Select(d => d.Description + " " + d.SelectedDimension).Append("Total Area 96.5"), Dimensions(ashford));

            // The rows lie one over another (no layout engine): the last is the one under the finger.
            Press(ashford, Button.Dimensions);
            // Tapping a dimension row switches the unit. After two frames the other open details
            // have switched as well, so the unit is shared.
            TestApp.Tap(ashford.GetComponentsInChildren<PlotDetailDimensionRow>().Last());
            TestApp.Frames(2);
            // The total area is converted along with the rooms, from 96.5 to 1039.
            Assert.Equal(new[] { "Living room 17'1\" x 12'10\"", "Total Area 1039" }, new[] { Dimensions(ashford)[0], Dimensions(ashford)[^1] });
            Assert.Equal("Living / Kitchen 20'0\" x 13'9\"", Dimensions(linden)[0]);
            // A second tap switches back, and the sold plot's detail, which was never tapped,
            // follows.
            TestApp.Tap(ashford.GetComponentsInChildren<PlotDetailDimensionRow>().Last());
            TestApp.Frames(2);
            Assert.Equal("Living room 5.20 x 3.90 m", Dimensions(sold)[0]);
        }

        /// <summary>
        /// Covers image loading after a detail is destroyed, the Dimensions and FloorPlan toggles,
        /// video play and stop, a missing video file, and the Favourite button with and without a
        /// customer e-mail.
        /// </summary>
        [Fact]
        public void PlotDetailToolbarAndGalleries()
        {
            using var app = new TestApp();
            // A detail gone before its pictures load leaves them unset.
            TestApp.Tap(Rows(OpenAvailability(app))[1]);
            // The images are captured before the detail is destroyed so they can still be
            // inspected afterwards.
            RawImage[] pictures = app.Wall.GetComponentInChildren<PlotDetailImage>().GetComponentsInChildren<RawImage>();
            Object.DestroyImmediate(app.Wall.GetComponentInChildren<PlotDetailContainerView>().gameObject);
            // Five frames let any pending loads finish; none of them may put a texture on the
            // orphaned images.
            TestApp.Frames(5);
            Assert.All(pictures, picture => Assert.Null(picture.texture));

            TestApp.Tap(Rows(app.Wall.GetComponentInChildren<AvailabilityContainerView>())[0]);
            PlotDetailContainerView detail = null;
            Assert.True(TestApp.Run(() => (detail = app.Wall.GetComponentInChildren<PlotDetailContainerView>()) != null && detail.Opacity == 1f));
            var left = detail.GetComponentsInChildren<CanvasGroup>().Single(g => g.name == "LeftPanel");
            // The Dimensions button toggles the left panel between shown and clickable, and hidden
            // and click-through.
            Press(detail, Button.Dimensions);
            Assert.True(left.alpha == 1f && left.blocksRaycasts);
            Press(detail, Button.Dimensions);
            Assert.True(left.alpha == 0f && !left.blocksRaycasts);

            var galleries = new[] { "imageGallery", "floorPlanGallery" }.Select(n => detail.GetComponentsInChildren<CanvasGroup>().Single(g => g.name == n)).ToArray();
            // The image gallery shows first; the FloorPlan button swaps which of the two galleries
            // is visible.
            Assert.Equal(new[] { 1f, 0f }, galleries.Select(g => g.alpha));
            Press(detail, Button.FloorPlan);
            Assert.Equal(new[] { 0f, 1f }, galleries.Select(g => g.alpha));

            // Knobs are ordered by page index, so index 2 is the third page.
            var knobs = galleries[1].GetComponentsInChildren<PlotDetailGalleryKnob>().OrderBy(k => k.pageIndex).ToArray();
            var video = galleries[1].GetComponentInChildren<PlotDetailVideo>();
            // The knobs lie one over another: the last, the video's, is the one under the finger.
            TestApp.Tap(knobs[2]);
            TestApp.Frames(2);
            // Tapping the knob starts the video; tapping the video itself stops it.
            Assert.True(video.IsPlaying);
            TestApp.Tap(video);
            TestApp.Frames(2);
            Assert.False(video.IsPlaying);
            // Loading a file that is not in the cache must still complete its task within five
            // seconds rather than hang.
            var missing = video.LoadMedia(new CachedAsset { CachedUrl = Path.Combine(app.CacheFolder, "missing.mp4") });
            Assert.True(TestApp.Run(() => missing.GetAwaiter().IsCompleted, 5f));

            // Without an e-mail the favourite button goes back off; with a customer's it saves the plot for them.
            var toolbar = detail.GetComponentInChildren<ContainerToolbar>();
            Press(detail, Button.Favourite);
            Assert.False(toolbar.GetButtonState(Button.Favourite));
            // A customer is created through the API first, so favourites can be stored against
            // that e-mail.
            Api(HttpMethod.Post, "v2/CreateCustomer", "{\"name\":\"Ann\",\"surname\":\"Lee\",\"email\":\"ann@example.com\"}");
            ServiceLocator.Instance.ApplicationViewModel.UserEmail = "ann@example.com";
            Press(detail, Button.Favourite);
            // Run polls the API every frame until the favourites response contains [1].
            Assert.True(TestApp.Run(() => Api(HttpMethod.Get, "v2/GetCustomerFavourites/ann@example.com").Contains("[1]")));
            Assert.True(toolbar.GetButtonState(Button.Favourite));
        }

        /// <summary>
        /// Checks that the filter narrows its plots, the site container and the list only while
        /// updating is on, and that Reset brings everything back into bounds.
        /// </summary>
        [Fact]
        public void FilterRefiltersPlotsContainersAndTheListOnceUpdating()
        {
            using var app = new TestApp();
            var view = OpenAvailability(app);
            var filter = IoC.Resolve<FilterViewModel>();
            // The price and bedroom bounds come from the loaded plots: prices 259 to 425 (in
            // thousands) and bedrooms 2 to 3.
            Assert.Equal(new[] { 259d, 425d, 2d, 3d }, new[] { filter.PriceMin, filter.PriceMax, filter.BedroomMin, filter.BedroomMax });
            Assert.Equal(new[] { "Available", "Reserved", "Sold" }, filter.StatusFilters.Select(f => f.FilterName));
            // Single also asserts that there is exactly one plot container.
            PlotContainer site = filter.PlotContainers.Single();
            var reserved = filter.StatusFilters[1];

            // Both price bounds are inclusive: plot 4 costs 259k, plot 3 265k.
            Refilter(filter, () => filter.SelectedPriceMax = 265);
            // The list view's own plots follow the filter, not only the view model's.
            Assert.Equal(new[] { "3", "4" }, view.Plots.Select(p => p.Number));
            // The site container stays in bounds while any plot under it passes.
            Assert.True(site.IsInFilterBoundary);
            SortBy(view, "Price");
            Assert.Equal(new[] { "4", "3" }, Numbers(view));
            // With Reserved turned off only plot 3 remains, so plot 4 is the reserved one.
            Refilter(filter, () => reserved.IsOn = false);
            Assert.Equal(new[] { "3" }, filter.Plots.Select(p => p.Number));
            Refilter(filter, () => filter.SelectedBedroomMin = 3);
            // With no plot left, the container falls outside the filter boundary.
            Assert.True(filter.Plots.Count == 0 && !site.IsInFilterBoundary);

            // Updating is stopped straight away, so the values set below are not applied: after 60
            // frames the list is still empty.
            filter.StartUpdating();
            filter.StopUpdating();
            (filter.SelectedPriceMax, filter.SelectedBedroomMin, reserved.IsOn) = (425, 2, true);
            TestApp.Frames(60);
            Assert.Empty(filter.Plots);
            // Restarting updating applies the earlier pending values together with this one, and
            // plots 1 to 4 pass again.
            Refilter(filter, () => filter.SelectedBedroomMin = 2);
            Assert.Equal(new[] { "1", "2", "3", "4" }, filter.Plots.Select(p => p.Number));
            Refilter(filter, () => filter.SelectedPriceMax = 0);
            // Reset brings the container and all of its sub-plots back in bounds, even after a
            // price maximum of 0 had filtered everything out.
            filter.Reset();
            Assert.True(site.IsInFilterBoundary && site.AllSubPlots.All(p => p.IsInFilterBoundary));

            // Updating goes on: a later change is applied without starting again.
            filter.SelectedPriceMax = 265;
            // No StartUpdating call is made before this change, so the 40 frames show that it is
            // applied anyway.
            TestApp.Frames(40);
            Assert.Equal(new[] { "3", "4" }, filter.Plots.Select(p => p.Number));
        }

        /// <summary>
        /// Turns updating on before making the change, then runs 31 frames so the refilter has been
        /// applied before the asserts.
        /// </summary>
        private static void Refilter(FilterViewModel filter, Action change)
        {
            filter.StartUpdating();
            change();
            TestApp.Frames(31);
        }

        /// <summary>
        /// Reaches the availability list through the floating menu. It taps the main button, then
        /// taps Explore and then Availability by their first text, waiting each time for the item
        /// to appear. It returns once the list has at least one row.
        /// </summary>
        private static AvailabilityContainerView OpenAvailability(TestApp app)
        {
            // RunToWall waits for the wall and its menu before any menu item is looked for.
            var menu = app.RunToWall().GetComponentInChildren<FloatingListNavigation>();
            Tap(menu.GetComponentInChildren<ListNavigationMainButton>());
            foreach (string name in new[] { "Explore", "Availability" })
            {
                FloatingListNavigationItem item = null;
                Assert.True(TestApp.Run(() => (item = menu.GetComponentsInChildren<FloatingListNavigationItem>().FirstOrDefault(i => Cells(i)[0] == name)) != null));
                Tap(item);
            }
            Assert.True(TestApp.Run(() => app.Wall.GetComponentInChildren<AvailabilityContainerView>() is { } v && Rows(v).Length > 0));
            return app.Wall.GetComponentInChildren<AvailabilityContainerView>();
        }

        /// <summary>
        /// Taps the header text whose content equals the column name; Single fails if no text, or
        /// more than one, matches.
        /// </summary>
        private static void SortBy(AvailabilityContainerView view, string column)
        {
            Tap(view.GetComponentInChildren<AvailabilityHeaderView>().GetComponentsInChildren<TextMeshProUGUI>().Single(t => t.text == column));
            TestApp.Frames(3);
        }

        /// <summary>
        /// Presses the single toolbar button of that type, then waits ten frames for its panel or
        /// gallery to change.
        /// </summary>
        private static void Press(Component view, Button type)
        {
            Tap(view.GetComponentsInChildren<ContainerButton>().Single(b => b.type == type));
            TestApp.Frames(10);
        }

        /// <summary>
        /// Rows are ordered by dataIndex, their position in the list, rather than by hierarchy
        /// order.
        /// </summary>
        private static AvailabilityItemView[] Rows(Component view) =>
            view.GetComponentsInChildren<AvailabilityItemView>().OrderBy(r => r.dataIndex).ToArray();

        private static string[] Numbers(Component view) => Rows(view).Select(r => Cells(r)[0]).ToArray();

        /// <summary>
        /// Only active texts are read, in hierarchy order.
        /// </summary>
        private static string[] Cells(Component row) => row.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).ToArray();

        /// <summary>
        /// Inactive texts are included; Single fails unless exactly one text has that name.
        /// </summary>
        private static string Text(Component view, string name) =>
            view.GetComponentsInChildren<TMP_Text>(true).Single(t => t.name == name).text;

        private static string[] Dimensions(Component detail) =>
            detail.GetComponentsInChildren<PlotDetailDimensionRow>().Select(r => r.key.text + " " + r.value.text).ToArray();

        /// <summary>
        /// Sends one request to the test server with the development's registration key and blocks
        /// until the body text arrives; the HTTP status is not checked.
        /// </summary>
        private static string Api(HttpMethod method, string route, string body = null)
        {
            var request = new HttpRequestMessage(method, AppSettings.ApiUrl + route) { Content = body == null ? null : new StringContent(body) };
            request.Headers.Add("Registration-Key", AppSettings.DevelopmentRegistrationKey);
            return Task.Run(() => new HttpClient().SendAsync(request).Result.Content.ReadAsStringAsync()).Result;
        }

        // The pointer events the event system sends for a tap, sent to the object itself: the menu items, the
        // header's columns and the toolbar's buttons lie one over another here (no layout engine).
        private static void Tap(Component target)
        {
            GameObject go = target.gameObject;
            var data = new PointerEventData(EventSystem.current) { pointerPress = go };
            // Each handler is looked up only on the object itself and called only if present, in
            // the order of a press: enter, down, up, click, exit.
            go.GetComponent<IPointerEnterHandler>()?.OnPointerEnter(data);
            go.GetComponent<IPointerDownHandler>()?.OnPointerDown(data);
            go.GetComponent<IPointerUpHandler>()?.OnPointerUp(data);
            go.GetComponent<IPointerClickHandler>()?.OnPointerClick(data);
            go.GetComponent<IPointerExitHandler>()?.OnPointerExit(data);
        }

        /// <summary>
        /// Rewrites one JSON file of development 46 in the copied data. TestApp calls this before
        /// the server starts, and the edit returns the node to write, which may be a new one.
        /// </summary>
        private static void Edit(string developments, string file, Func<JsonNode, JsonNode> edit)
        {
            string path = Path.Combine(developments, "46", file);
            File.WriteAllText(path, edit(JsonNode.Parse(File.ReadAllText(path))).ToJsonString());
        }
    }
}
