/*
 * Drives the app through each user task from start to finish. Every test brings the app up with
 * StartApp or StartPaired. It then acts on scene objects addressed by slash-separated paths,
 * either by clicking or loading them or by sending input commands through Do. It waits with Until
 * or Engine.RunFor, then asserts on what is shown, on text, on PlayerPrefs and on files under
 * data. Later steps rely on earlier ones, such as pairing before the menu or Play before the pause
 * controls, so the steps inside a test must keep their order.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>One test for each job of the app, run from the start as a user would.</summary>
public class JobTests : AppTest
{
    [Fact]
    public void PairingShowsACodeAndOpensTheMenuOnceTheKeyIsStored()
    {
        StartApp();
        // The code is read only after Check is shown, so the login screen has finished coming up.
        Until(() => Shown("Canvas/Login/Check"));
        // The pairing code must be exactly four digits, for example "0427", with nothing around
        // it.
        Assert.Matches("^[0-9]{4}$", TextOf("Canvas/Login/Code"));
        Engine.RunFor(2f);
        Click("Canvas/Login/Check");
        Until(() => Shown("Canvas/Menu"));
        Assert.False(Shown("Canvas/Login"));
        // An empty string means no key is stored, so this proves pairing saved a real key.
        Assert.NotEqual("", PlayerPrefs.GetString("apiKey"));
    }

    [Fact]
    public void ReturningStartWithAValidKeyOpensTheMenu()
    {
        // StartPaired stores a key first, so this second start must skip login and go straight to
        // the menu.
        StartPaired();
        StartApp();
        Until(MenuLoaded);
        Assert.False(Shown("Canvas/Login"));
    }

    [Fact]
    public void OpeningTheMenuDeletesFilesOfNoLibraryVideo()
    {
        Directory.CreateDirectory(data + "/.data");
        // Of these four files only video 6 is in the library: 1.mp4 belongs to no library video
        // and 6.txt is not a video file.
        foreach (string name in new[] { "6.mp4", "6_hq.mp4", "1.mp4", "6.txt" }) File.WriteAllText(data + "/.data/" + name, "x");
        StartPaired();
        // Both 6.mp4 and 6_hq.mp4 survive, so both qualities of a library video are kept. Ordinal
        // ordering makes the check independent of the order the directory lists its files.
        Assert.Equal(new[] { "6.mp4", "6_hq.mp4" }, Directory.GetFiles(data + "/.data").Select(Path.GetFileName).Order(StringComparer.Ordinal));
    }

    [Fact]
    public void CatalogueTabsListTheirVideosFourARow()
    {
        StartPaired();
        // The first video, Alpine Lake, sits in the Featured slot, so Titles lists only the other
        // five.
        Assert.Equal("Alpine Lake", TextOf("Canvas/Menu/ViewPort/Content/Featured/MainTab/Title"));
        Assert.Equal(new[] { "Forest Walk", "Desert Run", "City Lights", "Ocean Deep", "Night Sky" }, Titles());
        // Five tiles at four per row give rows of 4 and 1.
        Assert.Equal(new[] { 4, 1 }, Find(List).transform.Cast<Transform>().Select(row => row.childCount));
        Assert.Equal("Eva Frost", TextOf(List + "/Row#1/Item#2/Artist"));
        // A width of 48 shows that the tile's real image was loaded into its sprite.
        Assert.Equal(48, Find(List + "/Row#1/Item#2/Image").GetComponent<Image>().sprite.texture.width);

        // Type1 holds four of the six videos, leaving out Alpine Lake and Ocean Deep.
        var type1 = new[] { "Forest Walk", "Desert Run", "City Lights", "Night Sky" };
        Load("Canvas/Tabs/Type1");
        Assert.Equal(type1, Titles());
        // Once a tab is picked, Featured is hidden. The picked tab shows its Image marker and gray
        // text, and All loses its marker.
        Assert.False(Shown("Canvas/Menu/ViewPort/Content/Featured"));
        Assert.True(Shown("Canvas/Tabs/Type1/Image"));
        Assert.False(Shown("Canvas/Tabs/All/Image"));
        Assert.Equal(Color.gray, Find("Canvas/Tabs/Type1/Text").GetComponent<Text>().color);

        // In this catalogue the Library tab holds only Night Sky.
        Load("Canvas/Tabs/Library");
        Assert.Equal(new[] { "Night Sky" }, Titles());

        // A tab chosen while another tab's list still loads shows its own list alone.
        Click("Canvas/Tabs/All");
        // All is clicked without waiting, so its list is still loading when Type1 is chosen. The
        // extra second lets any late All result arrive before the check.
        Load("Canvas/Tabs/Type1");
        Engine.RunFor(1f);
        Assert.Equal(type1, Titles());
    }

    [Fact]
    public void SortButtonsFlipTheirArrowsAndOrderTheList()
    {
        StartPaired();
        // The first NAME click sorts A to Z across all six videos, Featured included, and only the
        // Up arrow stays shown.
        Load("Canvas/Menu/Sort/NAME");
        Assert.Equal(new[] { "Alpine Lake", "City Lights", "Desert Run", "Forest Walk", "Night Sky", "Ocean Deep" }, Titles());
        Assert.False(Shown("Canvas/Menu/Sort/NAME/Down"));
        Assert.True(Shown("Canvas/Menu/Sort/NAME/Up"));

        // A second click on the same button reverses the order and swaps the arrows.
        Load("Canvas/Menu/Sort/NAME");
        Assert.Equal(new[] { "Ocean Deep", "Night Sky", "Forest Walk", "Desert Run", "City Lights", "Alpine Lake" }, Titles());
        Assert.False(Shown("Canvas/Menu/Sort/NAME/Up"));
        Assert.True(Shown("Canvas/Menu/Sort/NAME/Down"));

        // Switching to PRICE shows both NAME arrows again, marking NAME as no longer the active
        // sort.
        Load("Canvas/Menu/Sort/PRICE");
        Assert.Equal(new[] { "Alpine Lake", "Night Sky", "Ocean Deep", "City Lights", "Forest Walk", "Desert Run" }, Titles());
        Assert.True(Shown("Canvas/Menu/Sort/NAME/Up") && Shown("Canvas/Menu/Sort/NAME/Down"));
    }

    [Fact]
    public void CollectionsListTheirVideosUnderTheirTitle()
    {
        StartPaired();
        Load("Canvas/Tabs/Collections");
        // The second collection is titled Night, and its count is written as "2 Videos".
        Assert.Equal("Night", TextOf("Canvas/Collections/List/Row/CollectionItem#2/Title"));
        Assert.Equal("2 Videos", TextOf("Canvas/Collections/List/Row/CollectionItem#2/Total"));

        // Opening the collection puts its title over the menu list and lists only its two videos.
        Load("Canvas/Collections/List/Row/CollectionItem#2");
        Assert.Equal("Night", TextOf("Canvas/Menu/ViewPort/Content/ListTitle/ListTitle/Title"));
        Assert.Equal(new[] { "City Lights", "Night Sky" }, Titles());
    }

    [Fact]
    public void DetailsShowTheVideoAndStepThroughTheList()
    {
        StartPaired();
        Load("Canvas/Menu/ViewPort/Content/Featured/MainTab/ButtonDetails");
        // Details fill in after a load, so the test waits for the title rather than reading it at
        // once.
        Until(() => TextOf(Details + "/Right/Title") == "Alpine Lake");
        Assert.Equal("A still morning on the water.", TextOf(Details + "/Right/Description"));
        Assert.Equal("Artist: Anna Berg", TextOf(Details + "/Right/Author"));
        Assert.Equal("Camera: Tom Vale", TextOf(Details + "/Right/Credits"));
        // Thumbnails 1 to 3 are shown and 4 is hidden, so Alpine Lake has three pictures.
        Assert.Equal(new[] { true, true, true, false }, Enumerable.Range(1, 4).Select(i => Shown(Details + "/Left/Thumbs/" + i)));
        Assert.Equal(16, Find(Details + "/Left/Image").GetComponent<Image>().sprite.texture.width);
        Assert.Equal(new[] { "Add" }, ButtonsShown());

        Click(Details + "/Left/Thumbs/3");
        // The main image goes from width 16 to 48, proving that clicking a thumbnail swaps in that
        // picture.
        Assert.Equal(48, Find(Details + "/Left/Image").GetComponent<Image>().sprite.texture.width);

        // Next follows the default oldest-first list (Forest Walk, Desert Run, Alpine Lake, City
        // Lights, …), so after Alpine Lake comes City Lights.
        Load(Details + "/Right/Next");
        Until(() => TextOf(Details + "/Right/Title") == "City Lights");
        // City Lights has no credits, so both the text and its heading are hidden.
        Assert.False(Shown(Details + "/Right/Credits"));
        Assert.False(Shown(Details + "/Right/Credits Title"));
        Load(Details + "/Right/Prev");
        Until(() => TextOf(Details + "/Right/Title") == "Alpine Lake");

        // Details that can't be had leave for the menu.
        Task.Run(() => server.StopAsync()).Wait();
        // With the server stopped, this Next cannot load and must land on the menu with Details
        // closed.
        Load(Details + "/Right/Next");
        Assert.True(Shown("Canvas/Menu"));
        Assert.False(Shown("Canvas/Details"));
    }

    [Fact]
    public void AddAndRemoveSwitchTheDetailsButtons()
    {
        StartPaired();
        OpenTile("City Lights");
        Assert.Equal(new[] { "Add" }, ButtonsShown());
        // Adding the video to the library makes Play appear and turns Add into Remove.
        Click(Details + "/Right/Add");
        Until(() => Shown(Details + "/Right/Remove"));
        Assert.Equal(new[] { "Play", "Remove" }, ButtonsShown());

        Load(Details + "/Right/Remove");
        Until(() => Shown(Details + "/Right/Add"));
        Assert.Equal(new[] { "Add" }, ButtonsShown());
    }

    [Fact]
    public void PlayPreparesTheStreamOnTheSphere()
    {
        StartPaired();
        OpenTile("Night Sky");
        Play();
        Assert.False(Shown("Canvas/Details"));
        // The stream address joins the server url, the stored key as token and the video id, which
        // is 6 for Night Sky. A normal-quality stream uses the UNDER material.
        Assert.Equal(url + "/api/get_video_url?token=" + PlayerPrefs.GetString("apiKey") + "&video=6", Sphere.url);
        Assert.Equal("UNDER", Find("Player/Sphere").GetComponent<Renderer>().material.name);
        // The sample clip lasts three seconds: the end time reads 00:03 and the slider maximum is
        // 3 to one decimal place.
        Assert.Equal("00:03", TextOf("Player/Pause/TimeEnd"));
        Assert.Equal("00:00", TextOf("Player/Pause/TimeStart"));
        Assert.Equal(3f, Find("Player/Pause/Slider").GetComponent<Slider>().maxValue, 1);
        Assert.True(Shown("Player/Pause/PlayStream"));
        Assert.True(Shown("Player/Pause/Download"));
    }

    [Fact]
    public void PlaybackPausesSeeksEndsAndReturns()
    {
        StartPaired();
        OpenTile("Night Sky");
        Play();
        Click("Player/Pause/PlayStream");
        // While playing, the OVR object is scaled to zero on x, and it returns to 1 once paused.
        Until(() => Sphere.time > .2);
        Assert.Equal(0f, Find("OVR").transform.localScale.x);

        Do("trigger on");
        Until(() => Shown("Player/Pause"));
        Do("trigger off");
        Assert.Equal(1f, Find("OVR").transform.localScale.x);
        // Time standing still over 0.3 seconds proves playback is really paused.
        double paused = Sphere.time;
        Engine.RunFor(.3f);
        Assert.Equal(paused, Sphere.time);

        // Releasing the slider at 2 seeks the video to exactly 2.0 seconds and updates the start
        // label to 00:02.
        Do("release Player/Pause/Slider 2");
        Assert.Equal(2.0, Sphere.time);
        Assert.Equal("00:02", TextOf("Player/Pause/TimeStart"));
        Click("Player/Pause/PlayStream");
        Until(() => !Shown("Player/Pause"));
        // The p key pauses as well as the trigger does.
        Do("key p");
        Until(() => Shown("Player/Pause"));
        Click("Player/Pause/PlayStream");
        // Resuming from 2 seconds runs the three-second clip to its end, which brings up EndVideo.
        Until(() => Shown("Player/EndVideo"));

        Click("Player/EndVideo/Close");
        // Closing waits for the preloader to finish, then Details is back and the player is
        // hidden.
        Until(() => Shown("Canvas/Details") && !Shown("Canvas/Preloader"));
        Assert.False(Shown("Player"));
        Assert.False(Shown("Player/EndVideo"));
        Play();
        // Menu from the pause screen returns to the catalogue with the Background shown.
        Load("Player/Pause/Menu");
        Assert.True(Shown("Canvas/Menu"));
        Assert.True(Shown("Background"));
    }

    [Fact]
    public void HqTogglesQualityAndIsKeptForTheVideo()
    {
        StartPaired();
        OpenTile("Night Sky");
        Play();
        Assert.Equal("UNDER", Find("Player/Sphere").GetComponent<Renderer>().material.name);
        // HQ reloads the stream with &hq=true and switches the sphere to the VR material. The
        // pause screen shows again afterwards.
        Click("Player/Pause/HQ");
        Until(() => Shown("Player/Pause"));
        Assert.EndsWith("&video=6&hq=true", Sphere.url);
        Assert.Equal("VR", Find("Player/Sphere").GetComponent<Renderer>().material.name);

        Click("Player/Pause/Close");
        Until(() => Shown(Details + "/Right/Play"));
        // Replaying the same video keeps the HQ choice, both in the address and in the material.
        Play();
        Assert.EndsWith("&video=6&hq=true", Sphere.url);
        Assert.Equal("VR", Find("Player/Sphere").GetComponent<Renderer>().material.name);

        Load("Player/Pause/Menu");
        OpenTile("City Lights");
        Click(Details + "/Right/Add");
        Until(() => Shown(Details + "/Right/Play"));
        Play();
        // City Lights, just added, offers no HQ: the button is disabled and a click command is
        // refused.
        Assert.False(Find("Player/Pause/HQ").GetComponent<Button>().enabled);
        Assert.StartsWith("not clickable", Example.Execute("click Player/Pause/HQ"));
    }

    [Fact]
    public void DownloadSavesThePlayableFileAndDeleteGoesBackToStreaming()
    {
        StartPaired();
        OpenTile("Night Sky");
        Play();
        Click("Player/Pause/Download");
        Until(() => Shown("Player/Pause/Delete"));
        string file = data + "/.data/6.mp4";
        // A file the same size as the sample clip shows the whole video was saved. The sphere then
        // plays that local path, and Play replaces PlayStream.
        Assert.Equal(new FileInfo(Path.Combine(AppContext.BaseDirectory, "sample/videos/clip.mp4")).Length, new FileInfo(file).Length);
        Assert.Equal(file, Sphere.url);
        Assert.True(Shown("Player/Pause/Play"));
        Click("Player/Pause/Play");
        Until(() => Sphere.time > .2);

        Do("key p");
        Until(() => Shown("Player/Pause"));
        // Delete removes the local file and switches back to the stream, restoring PlayStream and
        // Download.
        Click("Player/Pause/Delete");
        Assert.False(File.Exists(file));
        Assert.EndsWith("&video=6", Sphere.url);
        Assert.True(Shown("Player/Pause/PlayStream"));
        Assert.True(Shown("Player/Pause/Download"));
    }

    [Fact]
    public void SettingsShowTheVersionLogOutDropsTheKeyAndQuitEnds()
    {
        StartPaired();
        Click("Canvas/Tabs/Settings");
        // The version label reads "APP VERSION: 1.4", and Quit only raises Engine.QuitRequested.
        Until(() => TextOf("Canvas/Settings/Version") == "APP VERSION: 1.4");
        Click("Canvas/Settings/Quit");
        Assert.True(Engine.QuitRequested);

        // A restart keeps the stored key, so Logout can be tested from the menu. Logout empties
        // apiKey and returns to Login.
        StartApp();
        Until(MenuLoaded);
        Click("Canvas/Tabs/Settings");
        Click("Canvas/Settings/Logout");
        Until(() => Shown("Canvas/Login"));
        Assert.False(Shown("Canvas/Settings"));
        Assert.Equal("", PlayerPrefs.GetString("apiKey"));
    }

    [Fact]
    public void SticksAndPointerDragScrollTheListsAndTileClicksWaitForTheDrag()
    {
        StartPaired();
        var scroll = Find("Canvas/Menu").GetComponent<ScrollRect>();
        // Holding the stick at -1 for 0.2 seconds moves the menu list off both ends, to somewhere
        // between 0.01 and 0.99.
        Do("stick -1");
        Engine.RunFor(.2f);
        Do("stick 0");
        float afterStick = scroll.verticalNormalizedPosition;
        Assert.InRange(afterStick, 0.01f, 0.99f);

        // With the trigger held, moving the pointer from 0 to 0.5 drags the list, which lowers its
        // position.
        Do("point 0");
        Do("trigger on");
        Engine.Frame();
        Do("point 0.5");
        Engine.RunFor(.2f);
        Assert.True(scroll.verticalNormalizedPosition < afterStick);
        // A tile click during the drag opens nothing, even half a second later.
        Click(List + "/Row#1/Item#1");
        Engine.RunFor(.5f);
        Assert.True(Shown("Canvas/Menu"));

        Do("trigger off");
        Engine.Frame();
        // Once the trigger is released, the same click opens Details.
        Click(List + "/Row#1/Item#1");
        Until(() => Shown("Canvas/Details"));
    }
}
