using System.Collections.Generic;
using Britenia;
using UnityEngine;
using Xunit;

/// <summary>
/// The SDK and the player are static, so every test runs in this one collection, in turn.
/// </summary>
[CollectionDefinition("Player", DisableParallelization = true)]
public class PlayerCollection
{
}

/// <summary>
/// Plays the game for the tests: one camera, frames at 60 fps, and the SDK's Init, done once: first
/// refused for an empty app ID, then accepted.
/// </summary>
static class Game
{
    public static readonly List<string> Native = co.britenia.sdk.UnityInterface.Received;
    public static readonly Camera Camera = new GameObject("Main Camera").AddComponent<Camera>();
    public static string InitFailure;
    public static int InitSuccesses;
    public static bool QuitBeforeInit;
    public static List<string> InitCalls;
    private static bool _initDone;

    public static void Seconds(float seconds)
    {
        for (var i = 0; i < seconds * 60; i++)
        {
            Player.Frame(1f / 60f);
        }
    }

    public static void Init()
    {
        if (_initDone)
        {
            return;
        }
        _initDone = true;
        BriteniaSDK.OnInitFailure += error => InitFailure = error;
        BriteniaSDK.OnInitSuccess += () => InitSuccesses++;
        BriteniaSDK.Init("");
        Seconds(0.1f);
        Player.Pause();
        QuitBeforeInit = Native.Contains("OnQuit()");
        Player.Resume();
        BriteniaSDK.Init("MyGame");
        Seconds(0.1f);
        InitCalls = Native.FindAll(c => c.StartsWith("Init("));
    }

    /// <summary>
    /// Inits, and plays an ad that an earlier test left ready, so that none is.
    /// </summary>
    public static void InitWithNoAdReady()
    {
        Init();
        if (BriteniaSDK.Ads.IsAdReady)
        {
            BriteniaSDK.Ads.StartAd();
            Seconds(2);
        }
        Native.Clear();
    }
}
