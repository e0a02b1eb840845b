/*
 * Keeps one shared host object while the native side shows an ad. A start request reuses that
 * object or creates it, and either way asks the native interface to show the ad in the given mode
 * with the current activity.
 */
using UnityEngine;
using UnityEngine.UI;
using Britenia.Utilities;
using Britenia.Analytics;

namespace Britenia
{
    sealed class BriteniaActivity : MonoBehaviour
    {
        static BriteniaActivity _currentActivity = null;

        internal static BriteniaActivity StartActivity(EAdDisplayMode mode)
        {
            if (_currentActivity != null)
            {
                _currentActivity.Launch(mode);
                return _currentActivity;
            }

            _currentActivity = GameObjectUtilties.CreateObjectWithBehaviour<BriteniaActivity>("BriteniaActivity");
            _currentActivity.Launch(mode);

            return _currentActivity;
        }

        void Launch(EAdDisplayMode mode)
        {
            AndroidJNI.AttachCurrentThread();
            BriteniaSDK.UnityInterfaceClass.CallStatic("ShowAd", (int)mode, BriteniaSDK.GetUnityActivity());
        }

        void OnApplicationPause(bool pauseState)
        {
            // On resume after leaving for an ad, the object is destroyed and the static cleared,
            // so the next StartActivity builds a fresh one. The ads component is then told the ad
            // scene ended.
            if (!pauseState) // unpause
            {
                if (BriteniaSDK.Ads.IsLeavingForAd)
                {
                    Destroy(this.gameObject);
                    _currentActivity = null;

                    BriteniaSDK.Ads.OnAdSceneFinished();
                }
            }
        }
    }
}
