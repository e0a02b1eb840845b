/*
 * Hooks the game thread's update and pause notifications. On a pause, if the ads component exists
 * and is not leaving for an ad, it calls OnQuit on the native interface class.
 */
using UnityEngine;
using Britenia.Utilities;

namespace Britenia.Analytics
{
    public class HMDRemoval {

        public event System.Action OnHeadsetMounted;
        public event System.Action OnHeadsetUnmounted;

        private bool _isMounted = false;

        public HMDRemoval(GameThread thread)
        {
            thread.OnUpdate += Update;
            thread.OnPause += OnApplicationPause;
        }

        void Start() {

        }

        // Update is called once per frame
        void Update() {

        }

        void OnRemoval()
        {
        }

        void OnApplicationPause(bool pauseState)
        {
            if (pauseState) // pause
            {
                if (BriteniaSDK.Ads == null)
                    return;

                // Pauses taken while IsLeavingForAd is set are not reported as a quit.
                if (!BriteniaSDK.Ads.IsLeavingForAd)
                    BriteniaSDK.UnityInterfaceClass.CallStatic("OnQuit");
            }
        }
    }
}
