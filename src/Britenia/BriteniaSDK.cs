/*
 * Static entry point to the native SDK. On Android the static constructor binds the native classes
 * and creates the init callback listener. Init then creates a game-thread object once, calls the
 * native Init with the app ID, listener and current activity, and builds the pause and performance
 * trackers once. Native success or failure is queued onto the game thread. There success creates
 * Ads and Analytics and raises OnInitSuccess, and failure raises OnInitFailure with the error
 * text.
 */
using System;
using UnityEngine;
using Britenia.Utilities;
using Britenia.Analytics;


namespace Britenia
{
    public static class BriteniaSDK
    {
        private static GameThread _gameThread;

        private static AndroidJavaClass _sdkClass;

        
        static BriteniaSDK()
        {
            // On other platforms the Java class handles and the init listener stay null, so
            // members that use them need Android.
            if (Application.platform != RuntimePlatform.Android)
            {
                return;
            }

            _sdkClass = new AndroidJavaClass("co/britenia/sdk/BriteniaSDK");
            UnityInterfaceClass = new AndroidJavaClass("co/britenia/sdk/UnityInterface");
            _initCallbackListener = new SDKInitCallbackListener();
        }

        public static event Action OnInitSuccess;

        public static event Action<string> OnInitFailure;
        
        internal static AndroidJavaClass UnityInterfaceClass { get; private set; }

        public static bool IsInit
        {
            get
            {
                // The platform check short-circuits before _sdkClass is touched, so off Android
                // this returns false.
                return Application.platform == RuntimePlatform.Android 
                    && _sdkClass.CallStatic<bool>("GetIsInit");
            }
        }

        public static Britenia.Ads Ads { get; private set; }

        public static GameThread GetGameThread()
        {
            return _gameThread;
        }

        public static AnalyticsComponent Analytics { get; private set; }

        internal static AndroidJavaClass GetSDKClass()
        {
            return _sdkClass;
        }

        private sealed class SDKInitCallbackListener : AndroidJavaProxy
        {

            public SDKInitCallbackListener() : base("co/britenia/sdk/ISDKInitCallbacks")
            {
            }

            public void OnSuccess()
            {
                // Handlers are queued on the game thread rather than run inside the proxy
                // callback.
                _gameThread.Enqueue(OnInitOK);
            }

            public void OnFailure(string error)
            {
                _gameThread.Enqueue(() => OnInitError(error));
            }
        }

        public static void Init(string appID)
        {
            if (Application.platform != RuntimePlatform.Android)
                return;

            // IsInit asks the native side, so a second Init after success only logs a warning.
            if(IsInit)
            {
                Debug.LogWarning("SDK already initilized");
                return;
            }

            // A retry after a refused Init keeps the game thread and trackers of the first call.
            if (_gameThread == null)
            {
                _gameThread = GameObjectUtilties.CreateObjectWithBehaviour<GameThread>("BriteniaSDK");
            }

            // The app ID is lower-cased before it is passed along with the listener and the
            // current activity.
            _sdkClass.CallStatic("Init", appID.ToLowerInvariant(), _initCallbackListener, GetUnityActivity());

            // The trackers are created once Init first reaches the native call, so frame timing
            // starts before init succeeds.
            if (_hmdTracker == null)
            {
                _hmdTracker = new HMDRemoval(_gameThread);

                _performanceTracker = new PerformanceTracker(_gameThread);
            }
        }

        public static string GetAppSpecificConfig()
        {
            return UnityInterfaceClass.CallStatic<string>("GetAppSpecficConfig");
        }

        private static void OnInitOK()
        {
            // Ads and Analytics are created on the first success only; a later success keeps them
            // and still raises OnInitSuccess.
            if (Ads == null)
            {
                Ads = new Ads(_gameThread);
            }

            if(Analytics == null)
            {
                Analytics = new AnalyticsComponent();
            }

            if (OnInitSuccess != null)
                OnInitSuccess();
        }

        private static void OnInitError(string error)
        {
            if (OnInitFailure != null)
                OnInitFailure(error);
        }

        private static HMDRemoval _hmdTracker;
        private static PerformanceTracker _performanceTracker;
        private static SDKInitCallbackListener _initCallbackListener;

        public static string GetSDDir()
        {
            return UnityInterfaceClass.CallStatic<string>("GetBriteniaFolder", GetUnityActivity());
        }

        /// <summary>
        /// A new AndroidJavaClass for the player is made on each call, to read its static
        /// currentActivity.
        /// </summary>
        internal static AndroidJavaObject GetUnityActivity()
        {
            AndroidJavaClass playerClass = new AndroidJavaClass("com/unity3d/player/UnityPlayer");
            return playerClass.GetStatic<AndroidJavaObject>("currentActivity");
        }
    }
}
