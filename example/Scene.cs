// Does the part of Unity's scene: builds the objects that the scripts hold or look up, under the
// names the code finds them by, sets each script's fields and wires the buttons. Sprites and
// materials are blank placeholders.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public static class Scene
{
    /// <summary>
    /// Makes the last name of the path and hangs it under the object that Find returns for the
    /// rest, so a parent must exist before its children. A path with no slash makes a root.
    /// </summary>
    public static GameObject Make(string path, params Type[] components)
    {
        int slash = path.LastIndexOf('/');
        var gameObject = new GameObject(path.Substring(slash + 1));
        if (slash > 0) gameObject.transform.SetParent(Find(path.Substring(0, slash)).transform);
        foreach (var type in components) gameObject.AddComponent(type);
        // Every Image gets its own blank 64x64 sprite, so the sprite test in Show passes and a
        // size is reported.
        if (gameObject.GetComponent<Image>() is Image image) image.sprite = Blank(64, 64);
        return gameObject;
    }

    /// <summary>
    /// The object at a path of names from a root, inactive ones included; "Item#2" is the second
    /// child of that name.
    /// </summary>
    public static GameObject Find(string path)
    {
        // The search starts at live roots in creation order. Each step then looks only among the
        // children of the previous match, inactive ones included.
        var found = Engine.Objects.Where(o => o.transform.parent == null);
        GameObject current = null;
        foreach (string part in path.Split('/'))
        {
            string[] name = part.Split('#');
            // The number after # counts from 1. "Item#2" takes index 1 among same-named siblings,
            // a plain name takes the first, and a count beyond them gives null.
            current = found.Where(o => o.name == name[0]).ElementAtOrDefault(name.Length > 1 ? int.Parse(name[1]) - 1 : 0);
            if (current == null) return null;
            found = current.transform.Cast<Transform>().Select(t => t.gameObject);
        }
        return current;
    }

    /// <summary>The name that Find takes for this object among its siblings.</summary>
    public static string NameOf(GameObject gameObject)
    {
        // Needs a parent, so Show uses it only below the roots. Among three siblings named Row,
        // the second is "Row#2". A name used once gets no suffix.
        var siblings = gameObject.transform.parent.Cast<Transform>().Where(t => t.gameObject.name == gameObject.name).ToList();
        return siblings.Count > 1 ? gameObject.name + "#" + (siblings.IndexOf(gameObject.transform) + 1) : gameObject.name;
    }

    /// <summary>
    /// Covers the whole texture, with the pivot at the center and 100 pixels per unit.
    /// </summary>
    private static Sprite Blank(int width, int height)
        => Sprite.Create(new Texture2D(width, height), new Rect(0, 0, width, height), new Vector2(.5f, .5f), 100, 0, SpriteMeshType.FullRect);

    /// <summary>
    /// Returns its argument so it can wrap Make.
    /// </summary>
    private static GameObject Hidden(GameObject gameObject)
    {
        gameObject.SetActive(false);
        return gameObject;
    }

    private static void OnClick(string path, params UnityEngine.Events.UnityAction[] actions)
    {
        // Each action becomes its own listener, added in the order given. The path must hold a
        // Button.
        foreach (var action in actions) Find(path).GetComponent<Button>().onClick.AddListener(action);
    }

    /// <summary>
    /// Builds a hidden scroll list: a ViewPort with a Content child whose rect is fixed at 1000 by
    /// 1000. Its ScrollingInteraction is given the pointer dot, so OVR/PointerDot must already
    /// exist when this is called.
    /// </summary>
    private static GameObject ScrollList(string path)
    {
        var list = Hidden(Make(path, typeof(ScrollRect), typeof(ScrollingInteraction)));
        Make(path + "/ViewPort");
        ((RectTransform)Make(path + "/ViewPort/Content", typeof(ContentSizeFitter)).transform).rect = new Rect(0, 0, 1000, 1000);
        list.GetComponent<ScrollingInteraction>().PointerDot = Find("OVR/PointerDot");
        return list;
    }

    /// <summary>
    /// Order matters throughout. Make and Find need each parent in place, and the wiring below
    /// looks up objects made above. Build runs before any frame, so no script gets Awake or Start
    /// until every field set here is in place.
    /// </summary>
    public static void Build()
    {
        Make("OVR");
        // A starting height that the point command moves.
        Make("OVR/PointerDot").transform.position = new Vector3(0, 5, 0);
        Make("OVR/Left");
        Make("OVR/Right");
        Make("Background");
        Make("Arrows");

        // The prefabs that ActionController copies, kept under an inactive holder.
        Hidden(Make("Prefabs"));
        // Frame sends Awake, Start and Update only to behaviours active in hierarchy, so the
        // ReplacableImage on these prefabs stays idle. Instantiate copies activeSelf, which is
        // true on each child here, so copies placed under an active parent do run.
        Make("Prefabs/Row");
        Make("Prefabs/Item", typeof(Button));
        Make("Prefabs/Item/Text", typeof(Text));
        Make("Prefabs/Item/Artist", typeof(Text));
        Make("Prefabs/Item/Image", typeof(Image), typeof(ReplacableImage));
        Make("Prefabs/MainTab");
        foreach (string name in new[] { "Title", "Artist", "Description" }) Make("Prefabs/MainTab/" + name, typeof(Text));
        Make("Prefabs/MainTab/ButtonDetails", typeof(Button));
        Make("Prefabs/MainTab/Image", typeof(Image), typeof(ReplacableImage));
        Make("Prefabs/CollectionItem", typeof(Button));
        Make("Prefabs/CollectionItem/Title", typeof(Text));
        Make("Prefabs/CollectionItem/Total", typeof(Text));
        Make("Prefabs/ListTitle");
        Make("Prefabs/ListTitle/Title", typeof(Text));

        Make("Canvas");
        Make("Canvas/Tabs");
        // The order is used twice. The first four tabs call menuControll with their index, and
        // menuButtons holds all six in this order.
        string[] tabs = { "All", "Type1", "Type2", "Library", "Collections", "Settings" };
        foreach (string tab in tabs)
        {
            Make("Canvas/Tabs/" + tab, typeof(Button));
            Make("Canvas/Tabs/" + tab + "/Image", typeof(Image));
            // The label repeats the tab name, so show lists it.
            Make("Canvas/Tabs/" + tab + "/Text", typeof(Text)).GetComponent<Text>().text = tab;
        }
        Make("Canvas/Login");
        Make("Canvas/Login/Code", typeof(Text));
        Make("Canvas/Login/Check", typeof(Button));

        // Starts hidden, because ScrollList hides it. Login and the tabs are the screens left
        // visible at first.
        var menu = ScrollList("Canvas/Menu");
        // Sort is a direct child of Canvas/Menu, outside ViewPort/Content.
        Make("Canvas/Menu/Sort");
        foreach (string sort in new[] { "DATE", "NAME", "PRICE" })
        {
            Make("Canvas/Menu/Sort/" + sort, typeof(Button));
            Make("Canvas/Menu/Sort/" + sort + "/Up");
            Make("Canvas/Menu/Sort/" + sort + "/Down");
        }
        Make("Canvas/Menu/ViewPort/Content/Featured");
        Make("Canvas/Menu/ViewPort/Content/ListTitle");
        Make("Canvas/Menu/ViewPort/Content/List", typeof(LayoutElement));
        Hidden(Make("Canvas/Collections"));
        Make("Canvas/Collections/List", typeof(LayoutElement));
        Hidden(Make("Canvas/Settings"));
        Make("Canvas/Settings/Version", typeof(Text), typeof(SetAppVersion));
        Make("Canvas/Settings/Logout", typeof(Button));
        Make("Canvas/Settings/Quit", typeof(Button));

        var details = ScrollList("Canvas/Details");
        string tab0 = "Canvas/Details/ViewPort/Content/Tab";
        Make(tab0, typeof(ContentSizeFitter));
        Make(tab0 + "/Left");
        Make(tab0 + "/Left/Image", typeof(Image));
        Make(tab0 + "/Left/Thumbs");
        // The thumbnails are named 1 to 4, and detailsImagesList below reads them in that order.
        for (int i = 1; i <= 4; i++) Make(tab0 + "/Left/Thumbs/" + i, typeof(Image), typeof(Button));
        Make(tab0 + "/Right", typeof(ContentSizeFitter));
        // "Credits Title" holds a space. click takes its argument whole, and release splits at the
        // last space.
        foreach (string name in new[] { "Title", "Description", "Author", "Credits Title", "Credits" }) Make(tab0 + "/Right/" + name, typeof(Text));
        foreach (string name in new[] { "Play", "Add", "Remove", "Next", "Prev" }) Make(tab0 + "/Right/" + name, typeof(Button));
        Find(tab0 + "/Right/Credits Title").GetComponent<Text>().text = "Credits";
        Make(tab0 + "/Right/RentInfo", typeof(Text)).GetComponent<Text>().text = "Rent this video on the portal";
        Hidden(Make("Canvas/Preloader"));

        // VideoControl and DownloadManager share the hidden Player object, so neither gets Awake
        // until Player is shown.
        var player = Hidden(Make("Player", typeof(VideoControl), typeof(DownloadManager)));
        Make("Player/Sphere", typeof(VideoPlayer), typeof(Renderer));
        Hidden(Make("Player/Pause"));
        foreach (string name in new[] { "Play", "PlayStream", "Download", "Delete", "Close", "Menu" }) Make("Player/Pause/" + name, typeof(Button));
        Make("Player/Pause/HQ", typeof(Button), typeof(Image));
        Make("Player/Pause/Slider", typeof(Slider), typeof(SliderOnPointerUp));
        Make("Player/Pause/TimeStart", typeof(Text));
        Make("Player/Pause/TimeEnd", typeof(Text));
        Hidden(Make("Player/Loading"));
        Hidden(Make("Player/EndVideo"));
        foreach (string name in new[] { "Replay", "Close", "Menu" }) Make("Player/EndVideo/" + name, typeof(Button));
        Hidden(Make("Player/DownloadMenu"));
        Make("Player/DownloadMenu/Progress", typeof(Text));
        Make("Player/DownloadMenu/Cancel", typeof(Button));

        // App is an active root, so its two scripts are awoken on the first frame, after all the
        // fields below are set.
        var app = Make("App", typeof(ActionController), typeof(ControllerHelper));
        var controller = app.GetComponent<ActionController>();
        controller.Background = Find("Background");
        controller.Arrows = Find("Arrows");
        controller.OVR = Find("OVR");
        controller.LeftController = Find("OVR/Left");
        controller.RightController = Find("OVR/Right");
        controller.LoginScreen = Find("Canvas/Login");
        controller.codeField = Find("Canvas/Login/Code").GetComponent<Text>();
        controller.MenuScreen = menu;
        controller.CollectionsScreen = Find("Canvas/Collections");
        controller.SettingsScreen = Find("Canvas/Settings");
        controller.DetailsScreen = details;
        controller.VideoScreen = player;
        // Each material carries a distinct name, so show reports which one a renderer holds.
        controller.VideoMatNone = new Material("None");
        controller.VideoMatSide = new Material("Side");
        controller.VideoMatOver = new Material("Over");
        controller.content = Find("Canvas/Menu/ViewPort/Content/List");
        controller.featuredVideoContainer = Find("Canvas/Menu/ViewPort/Content/Featured");
        controller.listTitleContainer = Find("Canvas/Menu/ViewPort/Content/ListTitle");
        controller.collectionContent = Find("Canvas/Collections/List");
        controller.detailsTabContainer = Find(tab0);
        controller.NextVideoButton = Find(tab0 + "/Right/Next").GetComponent<Button>();
        controller.PrevVideoButton = Find(tab0 + "/Right/Prev").GetComponent<Button>();
        controller.playVideoButton = Find(tab0 + "/Right/Play");
        controller.addAndPlayButton = Find(tab0 + "/Right/Add");
        controller.removeFromLibraryButton = Find(tab0 + "/Right/Remove");
        controller.RentInfo = Find(tab0 + "/Right/RentInfo");
        // Range(1, 4) yields 1, 2, 3 and 4, the four thumbnails in order.
        controller.detailsImagesList = Enumerable.Range(1, 4).Select(i => Find(tab0 + "/Left/Thumbs/" + i).GetComponent<Image>()).ToList();
        controller.DetailsScrollingInteraction = details.GetComponent<ScrollingInteraction>();
        controller.ListScrollinginteraction = menu.GetComponent<ScrollingInteraction>();
        controller.noImage = Blank(64, 64);
        // Same order as tabs: index 0 is All and index 5 is Settings.
        controller.menuButtons = tabs.Select(tab => Find("Canvas/Tabs/" + tab)).ToArray();
        controller.preloader = Find("Canvas/Preloader");
        controller.row = Find("Prefabs/Row");
        controller.item = Find("Prefabs/Item");
        controller.main_tab = Find("Prefabs/MainTab");
        controller.collectionItem = Find("Prefabs/CollectionItem");
        controller.listTitleObject = Find("Prefabs/ListTitle");
        app.GetComponent<ControllerHelper>().MenuContainer = menu;
        app.GetComponent<ControllerHelper>().DetailsContainer = details;

        foreach (var sort in new[] { SortControll.typeSort.DATE, SortControll.typeSort.NAME, SortControll.typeSort.PRICE })
        {
            // The enum value's name matches the button's name, since DATE, NAME and PRICE were
            // made above. SortControll is added here rather than by Make.
            var button = Find("Canvas/Menu/Sort/" + sort).AddComponent<SortControll>();
            button.actionController = controller;
            button.thisSort = sort;
            button.arrowTop = Find("Canvas/Menu/Sort/" + sort + "/Up");
            button.arrowDown = Find("Canvas/Menu/Sort/" + sort + "/Down");
            // Collects every Up and Down under Sort, six in all, inactive ones included. The Sort
            // holder's own Transform fails the name test. Each sort button gets its own array of
            // the same six objects.
            button.allArrows = Find("Canvas/Menu/Sort").GetComponentsInChildren<Transform>(true).Where(t => t.gameObject.name is "Up" or "Down").Select(t => t.gameObject).ToArray();
        }

        var video = player.GetComponent<VideoControl>();
        var download = player.GetComponent<DownloadManager>();
        video.slider = Find("Player/Pause/Slider").GetComponent<Slider>();
        video.actionController = controller;
        video.HQButton = Find("Player/Pause/HQ");
        // Chained assignments give VideoControl and DownloadManager the same four button objects.
        video.PlayButton = download.PlayButton = Find("Player/Pause/Play");
        video.PlayButtonStream = download.PlayButtonStream = Find("Player/Pause/PlayStream");
        video.downloadButton = download.downloadButton = Find("Player/Pause/Download");
        video.deleteButton = download.deleteButton = Find("Player/Pause/Delete");
        video.hqSprite = Blank(32, 32);
        video.hq_off = Blank(32, 32);
        video.TimeStart = Find("Player/Pause/TimeStart").GetComponent<Text>();
        video.TimeEnd = Find("Player/Pause/TimeEnd").GetComponent<Text>();
        video.VR = new Material("VR");
        video.SIDE = new Material("SIDE");
        video.UNDER = new Material("UNDER");
        video.Loading = Find("Player/Loading");
        video.EndVideo = Find("Player/EndVideo");
        // The two scripts refer to each other, and both references are set before the first frame.
        video.downloadManager = download;
        download.videoControl = video;
        download.downloadProgress = Find("Player/DownloadMenu/Progress").GetComponent<Text>();
        download.pauseMenu = Find("Player/Pause");
        download.downloadMenu = Find("Player/DownloadMenu");
        download.sphere = Find("Player/Sphere").GetComponent<VideoPlayer>();
        Find("Player/Pause/Slider").GetComponent<SliderOnPointerUp>().videoControl = video;

        // The buttons as the scene wires them.
        for (int i = 0; i < 4; i++)
        {
            // Takes a copy on each pass. Otherwise the lambdas would all share i, which ends at 4.
            int menuIndex = i;
            OnClick("Canvas/Tabs/" + tabs[i], () => controller.menuControll(menuIndex));
        }
        // The last two tabs skip menuControll and call their own handlers.
        OnClick("Canvas/Tabs/Collections", controller.ShowCollections);
        OnClick("Canvas/Tabs/Settings", controller.OpenSettings);
        OnClick("Canvas/Login/Check", controller.InitToken);
        OnClick("Canvas/Settings/Logout", controller.Logout);
        OnClick("Canvas/Settings/Quit", controller.QuitApplication);
        OnClick("Player/Pause/Play", video.PlayVideo);
        OnClick("Player/Pause/PlayStream", video.ResumeVideoTask);
        OnClick("Player/Pause/HQ", video.ChangeQualityTask);
        OnClick("Player/Pause/Close", controller.CloseVideoAsync);
        OnClick("Player/Pause/Menu", controller.ReturnMenu);
        OnClick("Player/DownloadMenu/Cancel", download.CancelDownload);
        // Hides the end panel. It is added first on each EndVideo button, ahead of that button's
        // own action.
        UnityEngine.Events.UnityAction hideEnd = () => video.EndVideo.SetActive(false);
        OnClick("Player/EndVideo/Replay", hideEnd, video.PlayVideo);
        OnClick("Player/EndVideo/Close", hideEnd, controller.CloseVideoAsync);
        OnClick("Player/EndVideo/Menu", hideEnd, controller.ReturnMenu);
    }
}
