// The example: plays the game and the Unity player on the stand-ins in stubs/. It makes a camera,
// reads one command a line from standard input, calls the SDK, runs a frame, and prints the events
// that the SDK raises; the native stand-in prints what it receives.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Britenia;
using Britenia.AdObjects;
using UnityEngine;

static class Program
{
    /// <summary>
    /// Each frame passes 1/60 of a second to Player.Frame, so "wait 0.5" runs Math.Round(0.5 * 60)
    /// = 30 frames.
    /// </summary>
    private const int FRAMES_PER_SECOND = 60;
    private static Camera _camera;
    /// <summary>
    /// Starts empty, so "sizes 0" before any fetch throws IndexOutOfRangeException, which Main
    /// catches and prints as an error.
    /// </summary>
    private static Ad[] _fetched = new Ad[0];
    /// <summary>
    /// Whether a ComfortWidget was found after the previous frame, so the closing is reported once,
    /// on the frame it disappears.
    /// </summary>
    private static bool _widgetOpen;

    static void Main()
    {
        // The invariant culture makes float.Parse and double.Parse read "1.5" with a dot, and
        // makes printed numbers use dots, whatever the machine's locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        _camera = new GameObject("Main Camera").AddComponent<Camera>();
        // The ad event handlers are attached inside the success handler, so they exist only after
        // an init has succeeded.
        BriteniaSDK.OnInitSuccess += () =>
        {
            Print("init succeeded");
            BriteniaSDK.Ads.OnAdReady += () => Print("ad ready");
            BriteniaSDK.Ads.OnAdError += error => Print("ad error: " + error);
            BriteniaSDK.Ads.OnAdComplete += result => Print("ad complete, viewed: " + result.Viewed);
        };
        BriteniaSDK.OnInitFailure += error => Print("init failed: " + error);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Dropping empty entries lets repeated spaces pass; a blank line gives no words and is
            // skipped with no echo and no frame.
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            Console.WriteLine("> " + line);
            // Stays 1 when Run throws, so even a failed command advances one frame.
            var frames = 1;
            try
            {
                frames = Run(words[0], words.Skip(1).ToArray());
            }
            catch (Exception e)
            {
                // A NullReferenceException is taken to mean the SDK is not initialised; any other
                // exception prints its message.
                Print(e is NullReferenceException ? "init the SDK first" : "error: " + e.Message);
            }
            for (var i = 0; i < frames; i++)
            {
                Player.Frame(1f / FRAMES_PER_SECOND);
                // True while at least one ComfortWidget is found among the active scene objects
                // after this frame.
                var open = UnityEngine.Object.FindObjectsOfType<ComfortWidget>().Length > 0;
                if (_widgetOpen && !open)
                {
                    Print("comfort widget closed and destroyed");
                }
                _widgetOpen = open;
            }
            // Only turning the camera or letting time pass can change the widget's angle, so only
            // these two commands report it.
            if (words[0] == "turn" || words[0] == "wait")
            {
                PrintWidgetAngle();
            }
        }
    }

    /// <summary>
    /// Runs one command; gives the number of frames to run after it.
    /// </summary>
    static int Run(string command, string[] args)
    {
        switch (command)
        {
            // With no argument, an empty app ID is passed.
            case "init": BriteniaSDK.Init(args.FirstOrDefault() ?? ""); break;
            case "config": Print("config: " + BriteniaSDK.GetAppSpecificConfig()); break;
            case "folder": Print("folder: " + BriteniaSDK.GetSDDir()); break;
            case "load": BriteniaSDK.Ads.LoadAd(args.FirstOrDefault() ?? ""); break;
            case "start": BriteniaSDK.Ads.StartAd(); break;
            // With two or more arguments the first is the placement and the last the count: "fetch
            // menu 3" gives "menu" and 3, while "fetch 3" gives "" and 3. With no arguments,
            // Last() throws InvalidOperationException.
            case "fetch": BriteniaSDK.Ads.FetchAds(args.Length > 1 ? args[0] : "", int.Parse(args.Last()), OnFetched); break;
            case "playlist": BriteniaSDK.Ads.LoadAd(_fetched); break;
            case "sizes": Print("sizes: " + string.Join(", ", _fetched[int.Parse(args[0])].GetThumbnailSizes())); break;
            case "download": _fetched[int.Parse(args[0])].DownloadThumbnailAsync(args[1]); break;
            case "poll": Print("polled: " + Describe(_fetched[int.Parse(args[0])].PollForThumbnail(args[1]))); break;
            case "clear":
                if (args.Length == 0)
                {
                    BriteniaSDK.Ads.ClearPlacementHistory();
                }
                else
                {
                    BriteniaSDK.Ads.ClearPlacementHistory(args[0]);
                }
                break;
            // Each argument is split at its first '=': "level=3 name=a=b" gives level 3 and name
            // "a=b". An argument without '=' or a repeated key throws.
            case "state": BriteniaSDK.Analytics.SetGameState(args.Select(a => a.Split('=', 2)).ToDictionary(kv => kv[0], kv => ParseValue(kv[1]))); break;
            case "pause": Player.Pause(); break;
            case "resume": Player.Resume(); break;
            case "comfort": ComfortWidget.ShowWidget(float.Parse(args[0]), 1f, _camera); break;
            case "look": Look(string.Join(" ", args)); break;
            // Multiplying on the left turns the camera about the world's vertical axis, adding the
            // yaw to whatever rotation it already has.
            case "turn": _camera.transform.rotation = Quaternion.Euler(0, float.Parse(args[0]), 0) * _camera.transform.rotation; break;
            case "tap": Player.Tap(); break;
            // Seconds become frames, rounded: "wait 2" gives 120 frames and "wait 0.01" gives
            // Math.Round(0.6) = 1.
            case "wait": return (int)Math.Round(float.Parse(args[0]) * FRAMES_PER_SECOND);
            default: Print("unknown command: " + command); break;
        }
        // Every other command runs a single frame.
        return 1;
    }

    static void OnFetched(Ad[] ads, string placement)
    {
        // Replaces the previous fetch, so later indexes refer to these ads.
        _fetched = ads;
        Print("fetched " + ads.Length + " ads for " + placement);
        for (var i = 0; i < ads.Length; i++)
        {
            var ad = ads[i];
            Print("  " + i + ": " + ad.Name + " | " + ad.Description + " | flags: " + string.Join(", ", ad.Flags));
            // ad is declared inside the loop, so each handler names its own ad.
            ad.OnThumbnailDownloadFinished += (size, sprite) => Print("thumbnail " + size + " of " + ad.Name + " downloaded: " + Describe(sprite));
            ad.OnThumbnailDownloadFailed += size => Print("thumbnail " + size + " of " + ad.Name + " failed");
        }
    }

    static object ParseValue(string text)
    {
        // Tried in this order: "3" gives an int, "3.5" or "3000000000" a double, "true" a bool,
        // and anything else stays a string.
        if (int.TryParse(text, out var whole))
        {
            return whole;
        }
        if (double.TryParse(text, out var number))
        {
            return number;
        }
        return bool.TryParse(text, out var flag) ? flag : text;
    }

    static string Describe(Sprite sprite)
    {
        // Sprite's == counts a destroyed sprite as null, so such a sprite also reads "no sprite".
        return sprite == null ? "no sprite" : "sprite " + sprite.rect.width + "x" + sprite.rect.height + ", pivot " + sprite.pivot;
    }

    /// <summary>
    /// Turns the camera to the smily of that score, or to the reason box of that text.
    /// </summary>
    static void Look(string target)
    {
        // A whole-number target picks the first ComfortSmily with that Score; any other text picks
        // the first ComfortReason with exactly that Reason.
        Component found = int.TryParse(target, out var score)
            ? UnityEngine.Object.FindObjectsOfType<ComfortSmily>().FirstOrDefault(s => s.Score == score)
            : UnityEngine.Object.FindObjectsOfType<ComfortReason>().FirstOrDefault(r => r.Reason == target);
        if (found == null)
        {
            Print("nothing to look at: " + target);
            return;
        }
        // Setting forward aims the camera from its own position straight at the object's world
        // position.
        _camera.transform.forward = found.transform.position - _camera.transform.position;
        Print("looking at " + found.name);
    }

    static void PrintWidgetAngle()
    {
        var widget = UnityEngine.Object.FindObjectsOfType<ComfortWidget>().FirstOrDefault();
        if (widget != null)
        {
            var toWidget = (widget.transform.position - _camera.transform.position).normalized;
            // Both vectors are unit length, so the dot product is the cosine of the angle; a dot
            // of 0.5 prints 60. The clamp keeps rounding past ±1 from making Acos return NaN.
            var degrees = Math.Acos(Math.Clamp(Vector3.Dot(toWidget, _camera.transform.forward), -1f, 1f)) * 180 / Math.PI;
            Print("widget is " + degrees.ToString("0") + " degrees from the view");
        }
    }

    static void Print(string text)
    {
        // The indent sets the SDK's output apart from echoed commands ("> ") and native lines
        // ("[native]").
        Console.WriteLine("  " + text);
    }
}
