/*
 * Assembles the scene's UI in code: an event system, a root canvas sized to the screen, and one
 * prefab of each view under an inactive holder, with every serialized field wired through Set by
 * reflection. The constructor builds shared pieces first (button icons, toolbar button, volume
 * track), then both navigation menus, then the wall-mode canvas that holds the chosen menu and
 * every container prefab. BuildCacheCanvas is the only step that puts an object into the live
 * canvas: it builds the cache canvas under the holder, wires the wall-mode prefab into it, and
 * moves it under Canvas last. Ui, Full, Place and Media fix anchors and sizes, so positions are in
 * pixels from a parent's centre or bottom-left corner.
 */
using System;
using System.Linq;
using System.Reflection;
using BraviLor.Scripts.ScriptableObjects;
using BraviLor.Scripts.Views;
using BraviLor.Scripts.Views.Container.Gallery;
using BraviLor.Scripts.Views.Navigation.Circular;
using BraviLor.Scripts.Views.Navigation.List;
using EnhancedUI.EnhancedScroller;
using RenderHeads.Media.AVProVideo;
using Shapes;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BraviLor.Scripts.Start
{
    // Builds in code what the Unity scene and the prefabs would hold: the event system, the root canvas
    // (world = screen pixels) with the cache canvas, and the prefabs under an inactive holder, so that
    // only their clones come to life. Art and fonts are blank placeholders.
    public class SceneBuilder
    {
        /// <summary>
        /// Read once when the class is first used, so a later change of screen size moves nothing
        /// built here.
        /// </summary>
        private static readonly Vector2 ScreenSize = new(Screen.width, Screen.height);

        /// <summary>
        /// Parent of every prefab; its children stay inactive in the hierarchy, so their Awake and
        /// OnEnable wait until a clone sits under an active parent.
        /// </summary>
        private readonly Transform _holder;
        /// <summary>
        /// One empty font asset shared by every label that Label makes.
        /// </summary>
        private readonly TMP_FontAsset _font = ScriptableObject.CreateInstance<TMP_FontAsset>();
        /// <summary>
        /// Built once and handed to every toolbar by WithToolbar, so all containers share this
        /// button prefab and the volume track below.
        /// </summary>
        private readonly RectTransform _buttonPrefab;
        private readonly ContainerVolumeTrack _volumeTrackPrefab;
        /// <summary>
        /// Shared by every toolbar; the constructor fills its icons with one blank sprite per name,
        /// in the listed order.
        /// </summary>
        private readonly ButtonIcons _buttonIcons = ScriptableObject.CreateInstance<ButtonIcons>();

        public EventSystem EventSystem { get; }
        public RectTransform Canvas { get; }
        /// <summary>
        /// Both menus are always built; only the one chosen in the constructor goes into the
        /// wall-mode canvas.
        /// </summary>
        public GameObject ListNavigationPrefab { get; }
        public GameObject CircularNavigationPrefab { get; }
        public WallModeCanvasView WallModeCanvasPrefab { get; }
        /// <summary>
        /// Null until BuildCacheCanvas has run.
        /// </summary>
        public CacheCanvasView CacheCanvas { get; private set; }

        // The wall takes the list navigation menu, or the circular one if asked.
        public SceneBuilder(bool circularMenu = false)
        {
            EventSystem = new GameObject("EventSystem", typeof(EventSystem)).GetComponent<EventSystem>();
            Canvas = (RectTransform)new GameObject("Canvas", typeof(RectTransform)).transform;
            // Size is the screen and position half of it, so with the default centred pivot the
            // canvas's centre is the screen's middle, e.g. 1920 by 1080 puts it at (960, 540).
            Canvas.sizeDelta = ScreenSize;
            Canvas.localPosition = ScreenSize * 0.5f;

            var holder = new GameObject("Prefabs");
            // Deactivated before anything is parented to it, so no prefab component wakes while it
            // is being wired.
            holder.SetActive(false);
            _holder = holder.transform;

            _buttonIcons.icons = new[]
            {
                "close", "fullscreen", "exit-fullscreen", "pause", "play", "volume", "mute", "floor-plan",
                "dimensions", "favourite", "favourite-on", "mail"
            }.Select(Sprite).ToList();
            // Must come before WallModeCanvas, whose containers get these through WithToolbar; the
            // menus likewise exist before the wall-mode canvas takes one.
            _buttonPrefab = ButtonPrefab();
            _volumeTrackPrefab = VolumeTrackPrefab();
            ListNavigationPrefab = ListNavigation();
            CircularNavigationPrefab = CircularNavigation();
            WallModeCanvasPrefab = WallModeCanvas(circularMenu ? CircularNavigationPrefab : ListNavigationPrefab);
        }

        // The cache canvas of the scene, which starts the caching on its first frame.
        public CacheCanvasView BuildCacheCanvas()
        {
            // Built under the inactive holder so CacheCanvasView wakes only once its fields are
            // set, when it is moved under the active Canvas at the end.
            RectTransform root = Full("CacheCanvas", _holder, typeof(Image), typeof(CanvasGroup), typeof(CacheCanvasView));
            var view = root.GetComponent<CacheCanvasView>();
            RectTransform bar = Ui("ProgressBar", root, new Vector2(800f, 8f), typeof(Image));
            RectTransform progress = Ui("Progress", bar, new Vector2(800f, 8f), typeof(Image));
            // Progress has the bar's full width but is pinned at its left-middle point, so a
            // change of its width or scale grows it rightward from the bar's left edge.
            progress.anchorMin = progress.anchorMax = progress.pivot = new Vector2(0f, 0.5f);
            // root is a RectTransform; Set swaps it for the component of the field's type on the
            // same object.
            Set(view, "canvasGroup", root);
            Set(view, "progressImage", progress);
            // The message sits 80 px above the centre and the description 60 px below it.
            Set(view, "statusMessage", Label("StatusMessage", root, new Vector2(1200f, 60f), new Vector2(0f, 80f)));
            Set(view, "statusDescription", Label("StatusDescription", root, new Vector2(1200f, 40f), new Vector2(0f, -60f)));
            Set(view, "wallModeCanvasPrefab", WallModeCanvasPrefab);
            root.SetParent(Canvas, false);
            return CacheCanvas = view;
        }

        // Sets a field, [SerializeField] private ones too; a component or GameObject given for a field of
        // another component type (or GameObject) is replaced by that one on the same object.
        public static void Set(object target, string field, object value)
        {
            FieldInfo info = null;
            // Climbs from the runtime type through its base classes with DeclaredOnly, because
            // GetField doesn't return a private field declared on a base class; the match nearest
            // the runtime type wins.
            for (Type type = target.GetType(); info == null && type != null; type = type.BaseType)
            {
                info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                            BindingFlags.DeclaredOnly);
            }
            // A wrong field name fails here at build time, naming the target's type and the field.
            if (info == null)
                throw new MissingFieldException(target.GetType().Name, field);
            // Null, or a value already of the field's type, is stored unchanged.
            if (value != null && !info.FieldType.IsInstanceOfType(value))
            {
                // A value that is neither a GameObject nor a Component throws InvalidCastException
                // on this cast.
                GameObject owner = value as GameObject ?? ((Component)value).gameObject;
                // A GameObject field gets the owner itself; any other field gets the owner's
                // component of that type, e.g. a RectTransform given for a RawImage field yields
                // the RawImage on the same object.
                value = info.FieldType == typeof(GameObject) ? owner : owner.GetComponent(info.FieldType);
                if (value == null)
                    throw new ArgumentException($"{owner.name} has no {info.FieldType.Name} for {field}");
            }
            info.SetValue(target, value);
        }

        private WallModeCanvasView WallModeCanvas(GameObject navigationMenu)
        {
            // Fills its parent; every part below is a stretched child of it.
            RectTransform root = Full("WallModeCanvas", _holder, typeof(WallModeCanvasView));
            var view = root.GetComponent<WallModeCanvasView>();
            var background = Full("Background", root, typeof(RawImage)).GetComponent<RawImage>();
            // The background image starts disabled.
            background.enabled = false;
            Set(view, "backgroundImage", background);
            // Both media players start inactive; Inactive hands back the Transform, which Set
            // resolves to the field's type on that object.
            Set(view, "backgroundVideoPlayer", Inactive(Full("BackgroundVideo", root, typeof(MediaPlayer))));
            Set(view, "containersParent", Full("Containers", root));
            Set(view, "navigationParent", Full("Navigation", root));
            Set(view, "idleVideoPlayer", Inactive(Full("IdleVideo", root, typeof(MediaPlayer))));
            Set(view, "navigationMenuPrefab", navigationMenu);
            // Each builder returns a GameObject under the holder, which Set resolves to the
            // component the field needs.
            Set(view, "imageContainerPrefab", ImageContainer());
            Set(view, "videoContainerPrefab", VideoContainer());
            Set(view, "galleryContainerPrefab", GalleryContainer());
            Set(view, "availabilityContainerPrefab", AvailabilityContainer());
            Set(view, "plotDetailContainerPrefab", PlotDetailContainer());
            return view;
        }

        private GameObject ListNavigation()
        {
            // A 400 by 60 image with a Name label over all of it.
            var item = Ui<FloatingListNavigationItem>("ListNavigationItem", _holder, new Vector2(400f, 60f), typeof(Image));
            Label("Name", item.transform, new Vector2(400f, 60f));

            var menu = Ui<FloatingListNavigation>("ListNavigation", _holder, new Vector2(464f, 64f), typeof(HorizontalLayoutGroup));
            // Pivot at its left middle, 40 px from the parent's left edge and half the screen
            // height up, e.g. y 540 on a 1080-pixel screen.
            Place(menu.transform, new Vector2(0f, 0.5f), new Vector2(40f, ScreenSize.y * 0.5f));
            var mainButton = Ui<ListNavigationMainButton>("MainButton", menu.transform, new Vector2(64f, 64f), typeof(Image));
            mainButton.RectTransform.anchoredPosition = new Vector2(-200f, 0f);
            // Given the button itself, so Set picks the Image added to it.
            Set(mainButton, "image", mainButton);
            Set(mainButton, "icon", Ui("Icon", mainButton.transform, new Vector2(40f, 40f), typeof(Image)));
            SetMenuIcons(mainButton);
            // Blank properties with default item properties; nothing in them is set here.
            menu.properties = ScriptableObject.CreateInstance<ListNavigationProperties>();
            menu.properties.ItemProperties = new ListNavigationProperties.NavigationItemProperties();
            menu.txtTitle = Label("Title", menu.transform, new Vector2(400f, 40f), new Vector2(32f, 52f));
            Set(menu, "prefab", item);
            Set(menu, "mainButton", mainButton);
            // Zero height at first; its VerticalLayoutGroup is what the menu's verticalLayoutGroup
            // field receives.
            RectTransform items = Ui("Items", menu.transform, new Vector2(400f, 0f), typeof(VerticalLayoutGroup));
            items.anchoredPosition = new Vector2(32f, 0f);
            Set(menu, "verticalLayoutGroup", items);
            return menu.gameObject;
        }

        private GameObject CircularNavigation()
        {
            // A 480 px square with a canvas group; the slice disc covers the same square and
            // Content, 120 by 60, holds the icon and the text.
            var item = Ui<CircularNavigationItem>("CircularNavigationItem", _holder, new Vector2(480f, 480f), typeof(CanvasGroup));
            RectTransform content = Ui("Content", item.transform, new Vector2(120f, 60f));
            Set(item, "slice", Ui("Slice", item.transform, new Vector2(480f, 480f), typeof(Disc)));
            Set(item, "content", content);
            Set(item, "sliceIcon", Ui("Icon", content, new Vector2(40f, 40f), typeof(Image)));
            Set(item, "text", Ui("Text", content, new Vector2(120f, 30f), typeof(Text)));
            // Given the item itself, so Set picks its CanvasGroup.
            Set(item, "canvasGroup", item);

            var menu = Ui<CircularFloatingNavigation>("CircularNavigation", _holder, new Vector2(480f, 480f), typeof(CircleCollider2D));
            // Centred at x 400 from the parent's left edge, so the 480 px square spans x 160 to
            // 640, vertically centred on the screen.
            Place(menu.transform, new Vector2(0.5f, 0.5f), new Vector2(400f, ScreenSize.y * 0.5f));
            var mainButton = Ui<CircularNavigationMainButton>("MainButton", menu.transform, new Vector2(140f, 140f), typeof(Disc));
            Set(mainButton, "icon", Ui("Icon", mainButton.transform, new Vector2(40f, 40f), typeof(Image)));
            Set(mainButton, "disc", mainButton);
            SetMenuIcons(mainButton);
            // These public fields are assigned directly, without Set's type resolution.
            menu.prefab = item;
            menu.parent = Ui("Items", menu.transform, new Vector2(480f, 480f));
            menu.mainButton = mainButton;
            // The line prefab lives under the holder with zero size.
            menu.linePrefab = Ui<Line>("Line", _holder, Vector2.zero);
            menu.lineParent = Ui("Lines", menu.transform, new Vector2(480f, 480f));
            // The outer radius of 240 is half the 480 px square, so the ring reaches its edges and
            // is 160 px wide.
            menu.innerRadius = 80f;
            menu.outerRadius = 240f;
            menu.iconDistance = 1f;
            return menu.gameObject;
        }

        /// <summary>
        /// Gives imgNext, imgBack and imgClose each a blank sprite named after the field; a button
        /// type lacking one of them makes Set throw MissingFieldException.
        /// </summary>
        private static void SetMenuIcons(Component mainButton)
        {
            foreach (string icon in new[] { "imgNext", "imgBack", "imgClose" })
                Set(mainButton, icon, Sprite(icon));
        }

        private GameObject ImageContainer()
        {
            // 600 by 400, centred on the screen by Container.
            var view = Container<ImageContainerView>("ImageContainer", new Vector2(600f, 400f));
            RectTransform image = Media("Image", view.transform, typeof(RawImage), AspectRatioFitter.AspectMode.FitInParent);
            // Not a raycast target: a touch on the picture finds the window itself (UITouchManager).
            image.GetComponent<RawImage>().raycastTarget = false;
            // The same object fills three fields, each resolved by Set to its type: the
            // GameObject, its RawImage and its AspectRatioFitter.
            Set(view, "imageGameObject", image);
            Set(view, "rawImage", image);
            Set(view, "aspectRatioFitter", image);
            return WithToolbar(view);
        }

        private GameObject VideoContainer()
        {
            var view = Container<VideoContainerView>("VideoContainer", new Vector2(640f, 360f));
            // The player fills the container; the field receives its MediaPlayer.
            Set(view, "mediaPlayer", Full("Video", view.transform, typeof(MediaPlayer)));
            return WithToolbar(view);
        }

        private GameObject GalleryContainer()
        {
            var view = Container<GalleryContainerView>("GalleryContainer", new Vector2(600f, 400f));
            // With pivot and position zero the 837 by 618 content has its bottom-left at the
            // container's, so it overhangs the 600 by 400 container by 237 px to the right and 218
            // px above.
            RectTransform content = Place(Ui("Content", view.transform, new Vector2(837f, 618f)), Vector2.zero, Vector2.zero);
            Set(view, "content", content);
            // At y 279, half the content's 618 less half the title's 60, the title's top meets the
            // content's top.
            Set(view, "galleryTitleText", Label("Title", content, new Vector2(837f, 60f), new Vector2(0f, 279f)));
            // The 558 px scroller centred 30 px low spans y -309 to 249, from the content's bottom
            // up to the title's lower edge.
            Set(view, "enhancedScroller", Scroller(content, new Vector2(837f, 558f)));

            // A 270 px square; its title at y -115, half of 270 less half of 40, meets the bottom
            // edge.
            var thumbnail = Ui<GalleryThumbnailView>("GalleryThumbnail", _holder, new Vector2(270f, 270f), typeof(Image));
            RectTransform image = Media("Image", thumbnail.transform, typeof(RawImage), AspectRatioFitter.AspectMode.FitInParent);
            Set(thumbnail, "rawImage", image);
            Set(thumbnail, "aspectRatioFitter", image);
            Set(thumbnail, "title", Label("Title", thumbnail.transform, new Vector2(270f, 40f), new Vector2(0f, -115f)));
            // A page is the size of the scroller's area, and thumbnails are cloned from the prefab
            // set on it.
            var page = Ui<GalleryPage>("GalleryPage", _holder, new Vector2(837f, 558f));
            Set(page, "thumbnailViewPrefab", thumbnail);
            Set(view, "pagePrefab", page);
            return WithToolbar(view);
        }

        private GameObject AvailabilityContainer()
        {
            var view = Container<AvailabilityContainerView>("AvailabilityContainer", new Vector2(900f, 600f));
            // The same size as the container and placed at its bottom-left, so it covers it
            // exactly.
            RectTransform content = Place(Ui("Content", view.transform, new Vector2(900f, 600f)), Vector2.zero, Vector2.zero);
            // 40 px high at y 280, half of 600 less half of 40, so it meets the content's top.
            var header = Ui<AvailabilityHeaderView>("Header", content, new Vector2(900f, 40f), typeof(HorizontalLayoutGroup));
            ((RectTransform)header.transform).anchoredPosition = new Vector2(0f, 280f);
            // A header column is a 150 by 40 label that also carries a LayoutElement and a Button.
            Set(header, "prefab", Label("HeaderColumn", _holder, new Vector2(150f, 40f), Vector2.zero, typeof(LayoutElement), typeof(Button)));

            // A 900 by 30 row whose background image fills it; its columns are 150 by 30 labels
            // with a LayoutElement.
            var item = Ui<AvailabilityItemView>("AvailabilityItem", _holder, new Vector2(900f, 30f), typeof(HorizontalLayoutGroup));
            Set(item, "background", Full("Background", item.transform, typeof(Image)));
            Set(item, "prefab", Label("Column", _holder, new Vector2(150f, 30f), Vector2.zero, typeof(LayoutElement)));
            Set(view, "itemPrefab", item);
            Set(view, "header", header);
            // The 560 px scroller centred 30 px low spans y -310 to 250 around the content's
            // centre.
            Set(view, "enhancedScroller", Scroller(content, new Vector2(900f, 560f)));
            Set(view, "content", content);
            return WithToolbar(view);
        }

        private GameObject PlotDetailContainer()
        {
            var view = Container<PlotDetailContainerView>("PlotDetailContainer", new Vector2(1000f, 600f));
            RectTransform content = Place(Ui("Content", view.transform, new Vector2(1000f, 600f)), Vector2.zero, Vector2.zero);
            Set(view, "contentContainer", content);
            // Each name is both a field of the view and the label's name, so renaming a view field
            // means changing the string too.
            string[] texts = { "title", "subtitle", "price", "helpToBuyPrice", "disclaimer" };
            for (int i = 0; i < texts.Length; i++)
            {
                // Labels stack 50 px apart at x -300: title at y 260, subtitle 210, price 160,
                // help-to-buy price 110, disclaimer 60.
                TextMeshProUGUI text = Label(texts[i], content, new Vector2(400f, 40f), new Vector2(-300f, 260f - 50f * i));
                // Only the help-to-buy price label starts inactive.
                text.gameObject.SetActive(texts[i] != "helpToBuyPrice");
                Set(view, texts[i], text);
            }

            RectTransform leftPanel = Ui("LeftPanel", content, new Vector2(400f, 340f), typeof(CanvasGroup));
            // 340 px high centred at y -130, it spans -300 to 40, from the content's bottom up to
            // the disclaimer's lower edge.
            leftPanel.anchoredPosition = new Vector2(-300f, -130f);
            var dimensions = Full("Dimensions", leftPanel, typeof(ScrollRect)).GetComponent<ScrollRect>();
            dimensions.content = Ui("Rows", dimensions.transform, new Vector2(400f, 0f), typeof(VerticalLayoutGroup));
            // The scroll rect's own transform is its viewport, and Rows starts with zero height.
            dimensions.viewport = (RectTransform)dimensions.transform;
            Set(view, "leftPanel", leftPanel);
            Set(view, "dimensionsContainer", dimensions.content);
            Set(view, "dimensionsScrollRect", dimensions);
            // Both row prefabs are built the same way and differ only by name.
            Set(view, "dimensionRowPrefab", DimensionRow("DimensionRow"));
            Set(view, "dimensionTotalRowPrefab", DimensionRow("DimensionTotalRow"));

            PlotDetailImage imagePage = ImagePage();
            PlotDetailVideo videoPage = VideoPage();
            var knob = Ui<PlotDetailGalleryKnob>("GalleryKnob", _holder, new Vector2(20f, 20f), typeof(Image));
            Set(knob, "image", knob);
            Set(knob, "rectTransform", knob);
            // 40 is twice the knob's built width of 20.
            Set(knob, "selectedWidth", 40f);
            foreach (string gallery in new[] { "imageGallery", "floorPlanGallery" })
                Set(view, gallery, PlotGallery(gallery, content, imagePage, videoPage, knob));
            return WithToolbar(view);
        }

        private PlotDetailDimensionRow DimensionRow(string name)
        {
            // Key and value are 200 px halves, centred at -100 and 100 so they meet at the row's
            // middle.
            var row = Ui<PlotDetailDimensionRow>(name, _holder, new Vector2(400f, 40f), typeof(Image));
            row.background = row.GetComponent<Image>();
            row.key = Label("Key", row.transform, new Vector2(200f, 40f), new Vector2(-100f, 0f));
            row.value = Label("Value", row.transform, new Vector2(200f, 40f), new Vector2(100f, 0f));
            return row;
        }

        private PlotDetailGallery PlotGallery(string name, Transform parent, PlotDetailImage imagePage,
            PlotDetailVideo videoPage, PlotDetailGalleryKnob knob)
        {
            RectTransform root = Ui(name, parent, new Vector2(600f, 600f), typeof(CanvasGroup), typeof(PlotDetailGallery));
            // 600 px square, 200 px right of the content's centre: in the 1000 by 600 content it
            // spans x -100 to 500, meeting the right, top and bottom edges.
            root.anchoredPosition = new Vector2(200f, 0f);
            // The pages are instantiated under the scroll rect itself, so it is its own content.
            var scrollRect = Full("Pages", root, typeof(HorizontalLayoutGroup), typeof(PlotDetailGalleryScrollRect))
                .GetComponent<PlotDetailGalleryScrollRect>();
            scrollRect.content = (RectTransform)scrollRect.transform;
            // The gallery's root clips the pages.
            scrollRect.viewport = root;
            scrollRect.horizontal = true;
            scrollRect.vertical = false;
            Set(scrollRect, "imagePagePrefab", imagePage);
            Set(scrollRect, "videoPagePrefab", videoPage);
            Set(scrollRect, "knobPrefab", knob);
            RectTransform knobs = Ui("Knobs", root, new Vector2(600f, 20f), typeof(HorizontalLayoutGroup));
            // A 20 px strip centred at y -280 spans -290 to -270 near the gallery's bottom.
            knobs.anchoredPosition = new Vector2(0f, -280f);
            Set(scrollRect, "knobContainer", knobs);
            var gallery = root.GetComponent<PlotDetailGallery>();
            Set(gallery, "scrollRect", scrollRect);
            Set(gallery, "canvasGroup", root);
            return gallery;
        }

        private PlotDetailImage ImagePage()
        {
            var page = Ui<PlotDetailImage>("ImagePage", _holder, new Vector2(600f, 600f), typeof(Image));
            // The enveloping blur is added before the fitted image, so as the earlier sibling it
            // draws beneath it.
            RectTransform blur = Media("Blur", page.transform, typeof(RawImage), AspectRatioFitter.AspectMode.EnvelopeParent);
            RectTransform image = Media("Image", page.transform, typeof(RawImage), AspectRatioFitter.AspectMode.FitInParent);
            page.rectTransform = (RectTransform)page.transform;
            Set(page, "imageRectTransform", image);
            Set(page, "image", image);
            Set(page, "aspectRatioFitter", image);
            Set(page, "bgImage", blur);
            Set(page, "bgAspectRatioFitter", blur);
            // Given the page itself, so Set picks its Image.
            Set(page, "mediaContainerBackground", page);
            return page;
        }

        private PlotDetailVideo VideoPage()
        {
            var page = Ui<PlotDetailVideo>("VideoPage", _holder, new Vector2(600f, 600f), typeof(Image));
            RectTransform blur = Media("Blur", page.transform, typeof(RawImage), AspectRatioFitter.AspectMode.EnvelopeParent);
            // The video object carries the MediaPlayer and the fitter, and fills three fields
            // below.
            RectTransform video = Media("Video", page.transform, typeof(MediaPlayer), AspectRatioFitter.AspectMode.FitInParent);
            page.rectTransform = (RectTransform)page.transform;
            Set(page, "mediaPlayer", video);
            Set(page, "videoRectTransform", video);
            Set(page, "aspectRatioFitter", video);
            Set(page, "bgAspectRatioFitter", blur);
            foreach (string button in new[] { "playButton", "pauseButton" })
            {
                var group = Ui<CanvasGroup>(button, page.transform, new Vector2(80f, 80f), typeof(Image));
                // Each 80 px button starts fully transparent.
                group.alpha = 0f;
                Set(page, button, group);
            }
            return page;
        }

        // A container prefab: screen-placed by its bottom-left corner, background image, canvas group.
        private T Container<T>(string name, Vector2 size) where T : ContainerView
        {
            // T is added last, after the Image and CanvasGroup it sits beside.
            var view = Ui<T>(name, _holder, size, typeof(Image), typeof(CanvasGroup));
            // Pivot at bottom-left and position half the spare space, e.g. a 1920 by 1080 screen
            // and a 600 by 400 container give (660, 340), centred.
            Place(view.transform, Vector2.zero, (ScreenSize - size) * 0.5f);
            return view;
        }

        // The toolbar goes last, above the container's content, along its right edge.
        private GameObject WithToolbar(ContainerView view)
        {
            // Width 60 with anchors spanning the full height, so its height always equals the
            // container's.
            var toolbar = Ui<ContainerToolbar>("Toolbar", view.transform, new Vector2(60f, 0f), typeof(VerticalLayoutGroup));
            var rect = (RectTransform)toolbar.transform;
            rect.anchorMin = new Vector2(1f, 0f);
            rect.anchorMax = Vector2.one;
            // Pivot and anchors at the right edge keep the 60 px strip inside the container.
            rect.pivot = new Vector2(1f, 0.5f);
            var layout = toolbar.GetComponent<VerticalLayoutGroup>();
            // Buttons stack up from the toolbar's bottom.
            layout.childAlignment = TextAnchor.LowerCenter;
            Set(toolbar, "buttonPrefab", _buttonPrefab);
            Set(toolbar, "buttonIcons", _buttonIcons);
            Set(toolbar, "toolbarLayoutGroup", layout);
            Set(toolbar, "containerVolumeTrack", _volumeTrackPrefab);
            Set(view, "toolbar", toolbar);
            return view.gameObject;
        }

        private RectTransform ButtonPrefab()
        {
            // 60 px square, the toolbar's width.
            var button = Ui<ContainerButton>("ContainerButton", _holder, new Vector2(60f, 60f));
            RectTransform background = Full("Background", button.transform, typeof(Image));
            Set(button, "background", background);
            // The same child fills both fields, as a RectTransform and as its Image.
            Set(button, "backgroundImage", background);
            Set(button, "iconImage", Ui("Icon", button.transform, new Vector2(40f, 40f), typeof(Image)));
            return (RectTransform)button.transform;
        }

        // Hidden until the volume button shows it, beside that button.
        private ContainerVolumeTrack VolumeTrackPrefab()
        {
            var track = Ui<ContainerVolumeTrack>("VolumeTrack", _holder, new Vector2(40f, 200f), typeof(CanvasGroup));
            // Pivot at bottom-right and 10 px to the left of the parent's bottom-left corner, so
            // its right edge sits 10 px outside the parent's left edge.
            Place(track.transform, new Vector2(1f, 0f), new Vector2(-10f, 0f));
            // Both transparent and inactive when built.
            track.GetComponent<CanvasGroup>().alpha = 0f;
            RectTransform background = Ui("Background", track.transform, new Vector2(40f, 200f), typeof(Image));
            RectTransform foreground = Ui("Foreground", track.transform, new Vector2(40f, 20f), typeof(Image));
            // The 20 px foreground is pinned at bottom-centre, so a change of its height grows it
            // up from the track's bottom.
            foreground.anchorMin = foreground.anchorMax = foreground.pivot = new Vector2(0.5f, 0f);
            Set(track, "background", background);
            Set(track, "backgroundImage", background);
            Set(track, "foreground", foreground);
            Set(track, "foregroundImage", foreground);
            Set(track, "canvasGroup", track);
            // Deactivated only after every field is set.
            Inactive(track.transform);
            return track;
        }

        private EnhancedScroller Scroller(Transform parent, Vector2 size)
        {
            // The scroller is added after its ScrollRect, which its ScrollRect property finds on
            // the same object.
            var scroller = Ui<EnhancedScroller>("Scroller", parent, size, typeof(ScrollRect));
            ((RectTransform)scroller.transform).anchoredPosition = new Vector2(0f, -30f);
            // Only vertical scrolling.
            scroller.ScrollRect.horizontal = false;
            return scroller;
        }

        // A text with the placeholder font, placed from its parent's centre.
        private TextMeshProUGUI Label(string name, Transform parent, Vector2 size, Vector2 position = default,
            params Type[] others)
        {
            // Any extra components come before the text.
            var text = Ui<TextMeshProUGUI>(name, parent, size, others);
            text.font = _font;
            text.rectTransform.anchoredPosition = position;
            return text;
        }

        private static T Ui<T>(string name, Transform parent, Vector2 size, params Type[] others) where T : Component =>
            Ui(name, parent, size, others.Append(typeof(T)).ToArray()).GetComponent<T>();

        // A UI object parented first, then given its components.
        private static RectTransform Ui(string name, Transform parent, Vector2 size, params Type[] components)
        {
            // Parented before components are added, so under the holder they join an inactive
            // object and their Awake waits; worldPositionStays false keeps the default centred
            // anchors.
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rect.SetParent(parent, false);
            rect.sizeDelta = size;
            foreach (Type type in components)
                rect.gameObject.AddComponent(type);
            return rect;
        }

        // Media sized by its aspect ratio: fitted in its parent, or enveloping it (a blurred backdrop).
        private static RectTransform Media(string name, Transform parent, Type media, AspectRatioFitter.AspectMode mode)
        {
            // The media component and the fitter share one stretched object.
            RectTransform rect = Full(name, parent, media, typeof(AspectRatioFitter));
            rect.GetComponent<AspectRatioFitter>().aspectMode = mode;
            return rect;
        }

        // A UI object stretched over its parent.
        private static RectTransform Full(string name, Transform parent, params Type[] components)
        {
            // Zero size with anchors 0 to 1 makes it exactly the parent's size.
            RectTransform rect = Ui(name, parent, Vector2.zero, components);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            return rect;
        }

        // Anchored at the parent's bottom-left corner, so that its anchored position is in screen pixels.
        private static RectTransform Place(Transform transform, Vector2 pivot, Vector2 position)
        {
            var rect = (RectTransform)transform;
            // Both anchors at the parent's bottom-left, so the anchored position is the pivot's
            // offset in pixels from that corner.
            rect.anchorMin = rect.anchorMax = Vector2.zero;
            rect.pivot = pivot;
            rect.anchoredPosition = position;
            return rect;
        }

        /// <summary>
        /// Returns the Transform as a Component so Set can resolve it to the field's type.
        /// </summary>
        private static Component Inactive(Transform transform)
        {
            transform.gameObject.SetActive(false);
            return transform;
        }

        /// <summary>
        /// A blank sprite that carries only its name.
        /// </summary>
        private static Sprite Sprite(string name) => new() { name = name };
    }
}
