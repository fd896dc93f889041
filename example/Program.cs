// The start: does Unity's part on the stand-in engine. It points the app at the server, builds the
// scene, then runs the frame loop until the app quits, reading typed commands, one a line.
// Usage: dotnet run --project example -- SERVER_URL DATA_FOLDER
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

public static class Example
{
    public static void Main(string[] args)
    {
        // args[0] is the server and args[1] the data folder. Start runs before the first Frame, so
        // every script has its fields wired by the time Awake and Start are sent.
        Start(args[0], args[1]);
        var lines = new BlockingCollection<string>();
        // Console.ReadLine blocks, so lines are read on their own thread and passed through the
        // collection while the loop keeps running frames. When input ends, a "quit" line is
        // queued. IsBackground lets the process exit while the reader still waits.
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;) lines.Add(line);
            lines.Add("quit");
        }) { IsBackground = true }.Start();

        while (!Engine.QuitRequested)
        {
            Engine.Frame();
            // TryTake waits up to 10 ms, which also paces the loop. At most one command runs per
            // frame.
            if (lines.TryTake(out string line, 10)) Console.Write(Execute(line));
        }
    }

    public static void Start(string server, string dataFolder)
    {
        ActionController.urlFiles = server;
        ActionController.urlApi = server + "/api/";
        DownloadManager.urlVideos = server;
        Application.persistentDataPath = Path.GetFullPath(dataFolder);
        Scene.Build();
    }

    /// <summary>Runs one typed command and tells what it did.</summary>
    public static string Execute(string line)
    {
        // Only the first space splits. "release Player/Pause/Slider 12.5" gives the command
        // "release" and the argument "Player/Pause/Slider 12.5". An empty line gives the command
        // "" and falls through to the usage text.
        string[] words = line.Trim().Split(' ', 2);
        string argument = words.Length > 1 ? words[1] : "";
        // Invariant culture makes "0.5" parse the same under any locale.
        float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
        switch (words[0])
        {
            case "click":
                var button = Scene.Find(argument)?.GetComponent<Button>();
                if (button == null || !button.enabled || !button.gameObject.activeInHierarchy) return "not clickable: " + argument + "\n";
                button.onClick.Invoke();
                return "clicked " + argument + "\n";
            case "release":
                // The last space separates path from value, so a path whose names hold spaces
                // still splits correctly.
                int space = argument.LastIndexOf(' ');
                var slider = Scene.Find(argument.Substring(0, space)).GetComponent<Slider>();
                slider.value = Number(argument.Substring(space + 1));
                // The value is set first. A pointer-up then goes to the first component that
                // handles it, as when a drag ends.
                slider.GetComponent<IPointerUpHandler>()?.OnPointerUp(new PointerEventData());
                return "released " + argument + "\n";
            case "key":
                Input.PressKey(argument);
                return "key " + argument + "\n";
            case "trigger":
                OVRInput.Set(OVRInput.Axis1D.PrimaryIndexTrigger, argument == "on" ? 1f : 0f);
                return "trigger " + argument + "\n";
            case "stick":
                OVRInput.Set(OVRInput.Axis2D.PrimaryThumbstick, new Vector2(0, Number(argument)));
                return "stick " + argument + "\n";
            case "point":
                Scene.Find("OVR/PointerDot").transform.position = new Vector3(0, Number(argument), 0);
                return "pointer dot at " + argument + "\n";
            case "wait":
                Engine.RunFor(Number(argument));
                return "waited " + argument + " s\n";
            case "show":
                // Only live, active roots are shown. Objects that keep the default name of the
                // parameterless constructor are left out.
                return string.Concat(Engine.Objects.Where(o => o.transform.parent == null && o.activeSelf && o.name != "New Game Object").Select(o => Show(o, o.name)));
            case "quit":
                Application.Quit();
                return "quit\n";
            default:
                return "commands: click PATH, release PATH VALUE, key K, trigger on|off, stick Y, point Y, wait SECONDS, show, quit\n";
        }
    }

    /// <summary>Each active object's path with what it shows, then its active children.</summary>
    private static string Show(GameObject gameObject, string path)
    {
        string parts = "";
        if (gameObject.GetComponent<Text>() is Text text) parts += " text \"" + text.text + "\"";
        if (gameObject.GetComponent<Image>() is Image image && image.sprite) parts += $" image {image.sprite.rect.width}x{image.sprite.rect.height} alpha {image.color.a}";
        if (gameObject.GetComponent<Button>() is Button button) parts += button.enabled ? " button" : " button disabled";
        if (gameObject.GetComponent<Slider>() is Slider slider) parts += $" slider {slider.value:0.0}/{slider.maxValue:0.0}";
        if (gameObject.GetComponent<ScrollRect>() is ScrollRect scroll) parts += $" scroll {scroll.verticalNormalizedPosition:0.000}";
        if (gameObject.GetComponent<Renderer>() is Renderer renderer && renderer.material) parts += " material " + renderer.material.name;
        if (gameObject.GetComponent<VideoPlayer>() is VideoPlayer player) parts += $" video {player.url} {player.time:0.0}/{player.length:0.0}";
        // A zero x scale marks an object that is active but scaled away.
        if (gameObject.transform.localScale.x == 0) parts += " hidden";
        // An object gets a line when it shows something or has no children. Canvas/Tabs has no
        // part and has children, so it gets no line of its own, while Canvas/Tabs/All, which holds
        // a Button, does.
        string shown = parts != "" || gameObject.transform.childCount == 0 ? path + parts + "\n" : "";
        foreach (Transform child in gameObject.transform)
            if (child.gameObject.activeSelf) shown += Show(child.gameObject, path + "/" + Scene.NameOf(child.gameObject));
        return shown;
    }
}
