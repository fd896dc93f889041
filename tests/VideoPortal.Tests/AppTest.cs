using Microsoft.AspNetCore.Builder;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Starts the replacement server on the sample catalogue and the app as the example joins it,
/// both fresh for each test, and drives it by the example's typed commands.
/// </summary>
public abstract class AppTest : IDisposable
{
    protected const string List = "Canvas/Menu/ViewPort/Content/List";
    protected const string Details = "Canvas/Details/ViewPort/Content/Tab";
    protected readonly WebApplication server;
    protected readonly string url;
    protected volatile bool holdVideos;
    protected readonly string data = Directory.CreateTempSubdirectory("portal").FullName;

    protected AppTest()
    {
        server = PortalServer.Create(new[] { "--urls", "http://127.0.0.1:0", Path.Combine(AppContext.BaseDirectory, "sample/catalog.json") });
        // While holdVideos is set, a video file's reply waits, so that a download can be caught midway.
        server.Use(async (context, next) =>
        {
            if (holdVideos && context.Request.Path.Value.EndsWith("get_video_url"))
                await Task.Delay(5000, context.RequestAborted).ContinueWith(_ => { });
            await next(context);
        });
        Task.Run(() => server.StartAsync()).Wait();
        url = server.Urls.First();
        SystemInfo.deviceUniqueIdentifier = "test-device";
    }

    protected void StartApp()
    {
        Engine.Reset();
        Example.Start(url, data);
    }

    /// <summary>Starts the app and pairs it, then waits for the catalogue.</summary>
    protected void StartPaired()
    {
        StartApp();
        Until(() => Shown("Canvas/Login/Check"));
        Engine.RunFor(1f);
        Click("Canvas/Login/Check");
        Until(MenuLoaded);
    }

    public void Dispose()
    {
        Engine.Reset();
        Task.Run(() => server.StopAsync()).Wait();
        Directory.Delete(data, true);
    }

    /// <summary>The menu is shown and its list has finished loading.</summary>
    protected static bool MenuLoaded() => Shown("Canvas/Menu") && !Shown("Canvas/Preloader");

    protected static GameObject Find(string path) => Scene.Find(path);
    protected static bool Shown(string path) => Find(path)?.activeInHierarchy == true;
    protected static string TextOf(string path) => Find(path).GetComponent<Text>().text;
    protected static void Until(Func<bool> condition, float seconds = 15f) => Assert.True(Engine.RunUntil(condition, seconds));
    protected static void Do(string command) => Example.Execute(command);
    protected static void Click(string path) => Assert.StartsWith("clicked", Example.Execute("click " + path));

    /// <summary>Clicks and waits until the preloader that the click showed is gone.</summary>
    protected static void Load(string path)
    {
        Click(path);
        Until(() => !Shown("Canvas/Preloader"));
    }

    protected static string[] Titles() => Find(List).transform.Cast<Transform>()
        .SelectMany(row => row.Cast<Transform>()).Select(item => item.Find("Text").GetComponent<Text>().text).ToArray();

    /// <summary>Opens the details of the tile with that title on the open list.</summary>
    protected static void OpenTile(string title)
    {
        var tile = Find(List).GetComponentsInChildren<Button>(true).First(b => b.transform.Find("Text").GetComponent<Text>().text == title);
        tile.onClick.Invoke();
        Until(() => !Shown("Canvas/Preloader") && TextOf(Details + "/Right/Title") == title);
    }

    protected static string[] ButtonsShown() => new[] { "Play", "Add", "Remove", "RentInfo" }.Where(b => Shown(Details + "/Right/" + b)).ToArray();

    /// <summary>Opens the player from the details and waits until the video is prepared.</summary>
    protected static void Play()
    {
        Click(Details + "/Right/Play");
        Until(() => Shown("Player/Pause"));
    }

    protected static UnityEngine.Video.VideoPlayer Sphere => Find("Player/Sphere").GetComponent<UnityEngine.Video.VideoPlayer>();
}
