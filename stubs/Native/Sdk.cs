// Stand-in for the SDK's native Android side (an ad and analytics service, not rebuilt): the Java
// classes co/britenia/sdk/BriteniaSDK and UnityInterface as plain C# classes. What they receive is
// printed and kept in UnityInterface.Received.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using co.britenia.ads;

namespace co.britenia.sdk
{
    public static class BriteniaSDK
    {
        public static readonly AdComponent Ads = new AdComponent();

        internal static string AppId { get; private set; }

        /// <summary>
        /// Refuses an empty app ID; otherwise remembers it.
        /// </summary>
        public static void Init(string appId, AndroidJavaProxy callbacks, object activity)
        {
            UnityInterface.Receive("Init(" + appId + ")");
            if (string.IsNullOrEmpty(appId))
            {
                callbacks.Invoke("OnFailure", "An app ID is required");
                return;
            }
            AppId = appId;
            callbacks.Invoke("OnSuccess");
        }

        public static bool GetIsInit()
        {
            return AppId != null;
        }
    }

    public static class UnityInterface
    {
        /// <summary>
        /// Every call the native side received, in order, as text.
        /// </summary>
        public static readonly List<string> Received = new List<string>();

        private static AndroidJavaProxy _callbacks;

        internal static void Receive(string call)
        {
            Received.Add(call);
            Console.WriteLine("[native] " + call);
        }

        internal static void Raise(string callback, params object[] args)
        {
            _callbacks.Invoke(callback, args);
        }

        public static void SetUnityCallbacks(AndroidJavaProxy callbacks)
        {
            _callbacks = callbacks;
        }

        /// <summary>
        /// Plays the ready ads in front of the player: the player pauses now and resumes on the next
        /// frame, as it does when an ad activity comes and goes.
        /// </summary>
        public static void ShowAd(int mode, object activity)
        {
            Receive("ShowAd(" + mode + ") playing " + BriteniaSDK.Ads.Play());
            Player.Pause();
            Player.Later(Player.Resume);
        }

        public static void SubmitGameState(string key, object value)
        {
            Receive("SubmitGameState(" + key + ", " + value + ": " + value.GetType().Name + ")");
        }

        public static void SubmitComfortRating(int score, string reason)
        {
            Receive("SubmitComfortRating(" + score + ", " + reason + ")");
        }

        public static void SubmitPerformanceData(float[] frameTimes, int count)
        {
            Receive("SubmitPerformanceData(float[" + frameTimes.Length + "], " + count + ")");
        }

        public static void OnQuit()
        {
            Receive("OnQuit()");
        }

        public static string GetAppSpecficConfig()
        {
            return "{\"appId\":\"" + BriteniaSDK.AppId + "\",\"adsEnabled\":true}";
        }

        public static string GetBriteniaFolder(object activity)
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "britenia")).FullName;
        }
    }
}
