/*
 * These xUnit tests drive the Britenia SDK through the static Game helper, which steps the player
 * in frames of 1/60 s. They check both the SDK's C# events and the call strings collected in
 * Game.Native from the native-side interface. All tests share one collection, so they run in turn
 * against the same static SDK state. Each test starts with Game.Init or Game.InitWithNoAdReady;
 * the latter empties Native, so later asserts can compare exact call lists. Most waits are 0.1 s,
 * which is six frames, enough for callbacks to arrive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Britenia;
using Britenia.AdObjects;
using Britenia.Utilities;
using UnityEngine;
using Xunit;

[Collection("Player")]
public class SdkTests
{
    /// <summary>
    /// The shared list of call strings the native side received; after InitWithNoAdReady it holds
    /// only the calls made by the current test.
    /// </summary>
    private static List<string> Native { get { return Game.Native; } }

    private static Ad[] Fetch(string placement, int count)
    {
        Ad[] fetched = null;
        // Ads are kept only when the reply's placement matches the one asked for, so a reply for
        // another placement gives null. If no reply comes within the six frames, the result also
        // stays null.
        BriteniaSDK.Ads.FetchAds(placement, count, (ads, p) => fetched = p == placement ? ads : null);
        Game.Seconds(0.1f);
        return fetched;
    }

    [Fact]
    public void Init_IsRefusedForAnEmptyAppId_ThenSucceedsLowerCased_AndASecondInitOnlyWarns()
    {
        Game.Init();
        Assert.Equal("An app ID is required", Game.InitFailure);
        // The empty app ID still reaches the native side, as "Init()", while "MyGame" arrives
        // lower-cased as "Init(mygame)".
        Assert.Equal(new[] { "Init()", "Init(mygame)" }, Game.InitCalls);
        Assert.Equal(1, Game.InitSuccesses);
        Assert.True(BriteniaSDK.IsInit);
        Assert.NotNull(BriteniaSDK.Analytics);
        var ads = BriteniaSDK.Ads;
        // Cleared so the next asserts see only what the second Init sends.
        Native.Clear();

        BriteniaSDK.Init("Other");
        Game.Seconds(0.1f);
        Assert.DoesNotContain("Init(other)", Native);
        Assert.Same(ads, BriteniaSDK.Ads);
        Assert.Equal(1, Game.InitSuccesses);
    }

    [Fact]
    public void AppConfigAndFolder_ComeFromTheNativeSide()
    {
        Game.Init();
        Assert.Contains("mygame", BriteniaSDK.GetAppSpecificConfig());
        Assert.True(Directory.Exists(BriteniaSDK.GetSDDir()));
    }

    [Fact]
    public void LoadAd_RaisesReady_RefusesAnEmptyPlacement_AndSendsNoSecondLoadWhileReady()
    {
        Game.InitWithNoAdReady();
        var events = new List<string>();
        Action ready = () => events.Add("ready");
        Action<string> error = e => events.Add("error: " + e);
        BriteniaSDK.Ads.OnAdReady += ready;
        BriteniaSDK.Ads.OnAdError += error;

        BriteniaSDK.Ads.LoadAd("");
        Game.Seconds(0.1f);
        BriteniaSDK.Ads.LoadAd("lobby");
        Game.Seconds(0.1f);
        BriteniaSDK.Ads.LoadAd("arena");
        Game.Seconds(0.1f);
        BriteniaSDK.Ads.OnAdReady -= ready;
        BriteniaSDK.Ads.OnAdError -= error;

        // The empty placement fails straight away with an error, and lobby raises ready. Arena
        // raises nothing and, per the assert below, is never forwarded, because an ad is already
        // ready.
        Assert.Equal(new[] { "error: No placement given", "ready" }, events);
        Assert.True(BriteniaSDK.Ads.IsAdReady);
        Assert.DoesNotContain("LoadAd(arena)", Native);
    }

    [Fact]
    public void StartAd_FadesOutShowsTheAdAndFadesIn_CompletingOnceAnAd_AndWarnsWhenNoneIsReady()
    {
        Game.InitWithNoAdReady();
        var fade = ScreenFade.GetCameraFadeObjects(Game.Camera);
        var results = new List<AdViewResult>();
        Action<AdViewResult> complete = r => results.Add(r);
        BriteniaSDK.Ads.OnAdComplete += complete;
        // Two rounds of load and start check that OnAdComplete fires once for each ad shown, with
        // Viewed set.
        for (var n = 1; n <= 2; n++)
        {
            BriteniaSDK.Ads.LoadAd("lobby");
            Game.Seconds(0.1f);
            BriteniaSDK.Ads.StartAd();
            Game.Seconds(0.25f);
            // At 0.25 s (15 frames) the fade is part way. After two more seconds it has faded back
            // in to an alpha of 0.
            Assert.InRange(fade.Alpha, 0.1f, 0.9f);
            Game.Seconds(2);
            Assert.Equal(0f, fade.Alpha);
            Assert.Equal(n, results.Count);
            Assert.True(results[n - 1].Viewed);
        }
        // No ad is ready here, so this start must neither show an ad nor add a third result.
        BriteniaSDK.Ads.StartAd();
        Game.Seconds(2);
        BriteniaSDK.Ads.OnAdComplete -= complete;

        // Each round loads lobby afresh, so the native side shows "lobby ad 1" exactly twice.
        Assert.Equal(2, Native.FindAll(c => c == "ShowAd(0) playing lobby ad 1").Count);
        Assert.DoesNotContain("OnQuit()", Native);
        Assert.Equal(2, results.Count);
    }

    [Fact]
    public void FetchAds_GivesTheAdsWithTheirDetails_OrAnEmptyArrayForANullList()
    {
        Game.Init();
        var ads = Fetch("lobby", 2);

        Assert.Equal(2, ads.Length);
        Assert.Equal("lobby ad 2", ads[1].Name);
        Assert.Equal("Ad 2 for the lobby placement", ads[1].Description);
        Assert.Equal(new[] { "placement:lobby", "more" }, ads[1].Flags);
        // For an empty placement the callback still delivers an array, which has no ads.
        Assert.Empty(Fetch("", 2));
    }

    [Fact]
    public void APlaylistOfFetchedAds_LoadsAndPlays()
    {
        Game.InitWithNoAdReady();
        var completed = 0;
        Action<AdViewResult> complete = r => completed++;
        BriteniaSDK.Ads.OnAdComplete += complete;

        BriteniaSDK.Ads.LoadAd(Fetch("hall", 2));
        Game.Seconds(0.1f);
        Assert.True(BriteniaSDK.Ads.IsAdReady);
        BriteniaSDK.Ads.StartAd();
        Game.Seconds(2);
        BriteniaSDK.Ads.OnAdComplete -= complete;

        // Both fetched ads go out in one ShowAd call, their names joined by a comma, and
        // completion fires only once.
        Assert.Contains("ShowAd(0) playing hall ad 1, hall ad 2", Native);
        Assert.Equal(1, completed);
    }

    [Fact]
    public void Thumbnails_DownloadToCentredSpritesOfTheirSize_FailForAnUnknownSize_AndPoll()
    {
        Game.Init();
        var ad = Fetch("shop", 1)[0];
        var events = new List<string>();
        Sprite downloaded = null;
        ad.OnThumbnailDownloadFinished += (size, sprite) => downloaded = sprite;
        ad.OnThumbnailDownloadFailed += size => events.Add("failed " + size);

        Assert.Contains("128x96", ad.GetThumbnailSizes());
        // Polling before any download gives null.
        Assert.Null(ad.PollForThumbnail("128x96"));
        ad.DownloadThumbnailAsync("128x96");
        // "huge" is not among the listed sizes, so only this download should fail.
        ad.DownloadThumbnailAsync("huge");
        Game.Seconds(0.1f);

        Assert.Equal(new Rect(0, 0, 128, 96), downloaded.rect);
        Assert.Equal(new Vector2(0.5f, 0.5f), downloaded.pivot);
        Assert.Equal(new[] { "failed huge" }, events);
        Assert.Equal(96, ad.PollForThumbnail("128x96").rect.height);
    }

    [Fact]
    public void ClearPlacementHistory_ReachesTheNativeSide()
    {
        Game.InitWithNoAdReady();
        BriteniaSDK.Ads.ClearPlacementHistory();
        BriteniaSDK.Ads.ClearPlacementHistory("lobby");
        Assert.Equal(new[] { "ClearPlacementHistory()", "ClearPlacementHistory(lobby)" }, Native);
    }

    [Fact]
    public void SetGameState_SubmitsEachEntryOnceTyped_SkippingANullValue()
    {
        Game.InitWithNoAdReady();
        BriteniaSDK.Analytics.SetGameState(new Dictionary<string, object>
        {
            { "speed", 2.5 },
            { "level", null },
            { "lives", (short)3 },
            { "score", 10L },
            { "won", true },
        });
        // A double is sent as Single, a short as Int32, a long as String, and the null entry is
        // skipped. Each other entry is sent once, in the dictionary's order.
        Assert.Equal(new[]
        {
            "SubmitGameState(speed, 2.5: Single)",
            "SubmitGameState(lives, 3: Int32)",
            "SubmitGameState(score, 10: String)",
            "SubmitGameState(won, True: Boolean)",
        }, Native);
    }

    [Fact]
    public void FrameTimes_AreSubmittedEverySixtyFrames()
    {
        Game.InitWithNoAdReady();
        Game.Seconds(1);
        // One second is 60 frames, which yields a single submission of 60 frame times.
        Assert.Equal(new[] { "SubmitPerformanceData(float[60], 60)" }, Native);
    }

    [Fact]
    public void Pausing_ReportsAQuit_OnlyOnceInitHasSucceeded()
    {
        Game.InitWithNoAdReady();
        Player.Pause();
        Player.Resume();
        // Pausing after a successful Init sends OnQuit. QuitBeforeInit, captured during Game.Init,
        // shows that a pause before that success sent none.
        Assert.Equal(new[] { "OnQuit()" }, Native);
        Assert.False(Game.QuitBeforeInit);
    }
}
