/*
 * Checks the edge cases and error paths behind the user tasks. These cover failed pairing, a
 * refused stored key, which detail buttons each video gets, the arrows at the list ends and the
 * first DATE sort. They also cover partial and per-quality downloads, a cancelled download and the
 * kept start position. Like the job tests, each test starts the app, acts on scene paths and
 * asserts on what is shown, on PlayerPrefs, on the sphere's address and on files under data.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests : AppTest
{
    [Fact]
    public void AnUnpairedCodeKeepsTheDeviceOnTheLoginScreen()
    {
        StartApp();
        Until(() => Shown("Canvas/Login/Check"));
        Engine.RunFor(1f);
        // The device id changes after the code is shown, so Check asks about a device that
        // registered no code. The app must stay on Login with no key stored.
        SystemInfo.deviceUniqueIdentifier = "a device that registered no code";
        Click("Canvas/Login/Check");
        Engine.RunFor(1f);
        Assert.True(Shown("Canvas/Login"));
        Assert.False(Shown("Canvas/Menu"));
        Assert.Equal("", PlayerPrefs.GetString("apiKey"));
    }

    [Fact]
    public void ARefusedKeyIsDeletedAndPairingStartsAgain()
    {
        Application.persistentDataPath = data;
        // A stored key the server rejects is cleared to "", and a fresh four-digit code is shown
        // instead of the menu.
        PlayerPrefs.SetString("apiKey", "a key the server never issued");
        StartApp();
        Until(() => Shown("Canvas/Login/Check"));
        Assert.Matches("^[0-9]{4}$", TextOf("Canvas/Login/Code"));
        Assert.Equal("", PlayerPrefs.GetString("apiKey"));
        Assert.False(Shown("Canvas/Menu"));
    }

    [Fact]
    public void DetailsButtonsFollowPurchaseStatusTypeUserTypeAndUnlock()
    {
        StartPaired();
        // The expected detail buttons per title; for example, Forest Walk gets Remove and RentInfo
        // but no Play.
        var expected = new Dictionary<string, string[]>
        {
            ["Desert Run"] = new[] { "RentInfo" },
            ["Forest Walk"] = new[] { "Remove", "RentInfo" },
            ["Ocean Deep"] = new[] { "Play", "Remove" },
            ["Night Sky"] = new[] { "Play", "Remove" },
            ["City Lights"] = new[] { "Add" },
        };
        foreach (var (title, buttons) in expected)
        {
            // The All tab is reloaded before each title so that OpenTile always starts from the
            // full list.
            Load("Canvas/Tabs/All");
            OpenTile(title);
            Assert.Equal(buttons, ButtonsShown());
        }
    }

    [Fact]
    public void TheArrowsHideAtTheEndsOfTheList()
    {
        StartPaired();
        // Forest Walk is first and Night Sky last in the default list, so Prev is hidden on the
        // first and Next on the last.
        OpenTile("Forest Walk");
        Assert.False(Shown(Details + "/Right/Prev"));
        Assert.True(Shown(Details + "/Right/Next"));
        Load("Canvas/Tabs/All");
        OpenTile("Night Sky");
        Assert.True(Shown(Details + "/Right/Prev"));
        Assert.False(Shown(Details + "/Right/Next"));
    }

    [Fact]
    public void TheFirstDateClickSortsNewestFirstSinceDateIsTheCurrentSort()
    {
        StartPaired();
        // The list is already sorted by date oldest first, so the first DATE click reverses it to
        // newest first and hides the Up arrow.
        Load("Canvas/Menu/Sort/DATE");
        Assert.Equal(new[] { "Night Sky", "Ocean Deep", "City Lights", "Alpine Lake", "Desert Run", "Forest Walk" }, Titles());
        Assert.False(Shown("Canvas/Menu/Sort/DATE/Up"));
    }

    [Fact]
    public void APartialFileCountsAsNotDownloaded()
    {
        Directory.CreateDirectory(data + "/.data");
        // A 6.mp4 holding only a few bytes does not match the full video, so the app still offers
        // streaming and Download.
        File.WriteAllText(data + "/.data/6.mp4", "partial");
        StartPaired();
        OpenTile("Night Sky");
        Play();
        Assert.True(Shown("Player/Pause/PlayStream"));
        Assert.True(Shown("Player/Pause/Download"));
        Assert.EndsWith("&video=6", Sphere.url);
    }

    [Fact]
    public void EachQualityIsCheckedForItsOwnFile()
    {
        StartPaired();
        OpenTile("Night Sky");
        Play();
        // With 6.mp4 saved, switching to HQ shows Download again because 6_hq.mp4 does not exist
        // yet.
        Click("Player/Pause/Download");
        Until(() => Shown("Player/Pause/Delete"));
        Click("Player/Pause/HQ");
        Until(() => Shown("Player/Pause/Download"));
        Assert.EndsWith("&video=6&hq=true", Sphere.url);

        Click("Player/Pause/Download");
        Until(() => Shown("Player/Pause/Delete"));
        Assert.Equal(data + "/.data/6_hq.mp4", Sphere.url);
        // Deleting the HQ file leaves 6.mp4 in place, so switching HQ off plays the local
        // normal-quality file.
        Click("Player/Pause/Delete");
        Assert.False(File.Exists(data + "/.data/6_hq.mp4"));
        Click("Player/Pause/HQ");
        Until(() => Shown("Player/Pause/Delete"));
        Assert.Equal(data + "/.data/6.mp4", Sphere.url);
    }

    [Fact]
    public void AVideoReopenedInHqDownloadsAndDeletesItsHqFile()
    {
        StartPaired();
        OpenTile("Night Sky");
        Play();
        Click("Player/Pause/HQ");
        Until(() => Shown("Player/Pause"));
        Click("Player/Pause/Close");
        Until(() => Shown(Details + "/Right/Play"));
        // The replay keeps HQ, so Download writes 6_hq.mp4.
        Play();
        Click("Player/Pause/Download");
        Until(() => Shown("Player/Pause/Delete"));
        Assert.True(File.Exists(data + "/.data/6_hq.mp4"));

        Click("Player/Pause/Close");
        Until(() => Shown(Details + "/Right/Play"));
        Play();
        Assert.Equal(data + "/.data/6_hq.mp4", Sphere.url);
        Click("Player/Pause/Delete");
        Assert.False(File.Exists(data + "/.data/6_hq.mp4"));
        Click("Player/Pause/Download");
        Until(() => Shown("Player/Pause/Delete"));
        // After delete and re-download, only 6_hq.mp4 exists, so no normal-quality file was
        // written along the way.
        Assert.Equal(new[] { "6_hq.mp4" }, Directory.GetFiles(data + "/.data").Select(Path.GetFileName));
    }

    [Fact]
    public void ACancelledDownloadGoesBackToThePauseMenuAndStaysStreamed()
    {
        StartPaired();
        OpenTile("Night Sky");
        Play();
        // holdVideos keeps the download at 0%, so Cancel lands while it is still in progress.
        holdVideos = true;
        Click("Player/Pause/Download");
        Until(() => Shown("Player/DownloadMenu") && TextOf("Player/DownloadMenu/Progress") == "0%");
        Assert.False(Shown("Player/Pause"));
        Click("Player/DownloadMenu/Cancel");
        Until(() => Shown("Player/Pause"));
        Assert.False(Shown("Player/DownloadMenu"));
        Assert.True(Shown("Player/Pause/Download"));
        Assert.True(Shown("Player/Pause/PlayStream"));
        // Cancelling restores the pause menu with streaming controls and leaves no 6.mp4 behind.
        Assert.False(File.Exists(data + "/.data/6.mp4"));
    }

    [Fact]
    public void TheStartPositionIsKeptOnlyForTheSameVideo()
    {
        StartPaired();
        OpenTile("Night Sky");
        Play();
        Click("Player/Pause/PlayStream");
        Until(() => Sphere.time > 1);
        Do("key p");
        Until(() => Shown("Player/Pause"));
        // The slider value at the pause is taken as the position to resume from.
        float stopped = Find("Player/Pause/Slider").GetComponent<Slider>().value;

        Click("Player/Pause/Close");
        Until(() => Shown(Details + "/Right/Play"));
        Play();
        // Replaying the same video starts at that position, matching the sphere time to three
        // decimal places.
        Assert.Equal(stopped, Find("Player/Pause/Slider").GetComponent<Slider>().value);
        Assert.Equal(stopped, Sphere.time, 3);

        Load("Player/Pause/Menu");
        OpenTile("Ocean Deep");
        Play();
        // A different video starts from zero.
        Assert.Equal(0f, Find("Player/Pause/Slider").GetComponent<Slider>().value);
    }
}
