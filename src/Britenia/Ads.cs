/*
 * Drives the ad lifecycle against the SDK's Java Ads object. It loads an ad by placement or from
 * fetched Ad wrappers, plays it by fading every enabled camera out and then launching an activity,
 * and fades those cameras back in when the ad scene ends so it can report the result. Java ready
 * and error events come in through a listener and are queued on the game thread before the C#
 * events fire. IsLeavingForAd and the stored camera list link StartAd to OnAdSceneFinished, so the
 * finish handler needs StartAd to have run first. Fetching wraps each Java result in an Ad through
 * a proxy listener.
 */
using UnityEngine;
using System;
using System.Linq;
using Britenia.AdObjects;
using Britenia.Utilities;

namespace Britenia
{
    public sealed class Ads
    {
        private BriteniaAdEventListener _eventListener;
        private Camera _currentGameCamera;
        private GameThread _gameThread;
        private AndroidJavaClass _sdkClass;
        private AndroidJavaClass _adsClass;
        private AndroidJavaObject _adsObject;
        /// <summary>
        /// Holds the cameras that were enabled when StartAd ran; OnAdSceneFinished fades the same
        /// cameras back in.
        /// </summary>
        private Camera[] _lastEyes;

        public event Action OnAdReady;
        public event Action<string> OnAdError;
        public event Action<AdViewResult> OnAdComplete;

        public bool IsLeavingForAd { get; private set; }
        /// <summary>
        /// Always false off Android, which makes LoadAd(string) and StartAd return early in the
        /// editor.
        /// </summary>
        public bool IsAdReady { get {
                if (Application.platform != RuntimePlatform.Android)
                { return false; }

                    return _adsObject.Call<bool>("GetIsAdReady");
            } }

        internal Ads(GameThread thread)
        {
            _gameThread = thread;
            _sdkClass = new AndroidJavaClass("co/britenia/sdk/BriteniaSDK");
            _adsClass = new AndroidJavaClass("co/britenia/ads/AdComponent");
            _adsObject = _sdkClass.GetStatic<AndroidJavaObject>("Ads");
            _eventListener = new BriteniaAdEventListener();
            // Java ready and error notifications go to private handlers that queue the public
            // events on the game thread.
            _eventListener.AdReady += OnSceneLoaded;
            _eventListener.AdError += AdError;
        }

        public void LoadAd(string placementID)
        {
            if (Application.platform != RuntimePlatform.Android)
            { return; }

            if(!BriteniaSDK.IsInit)
            {
                Debug.LogWarning("You must call init first");
                return;
            }

            // A ready ad is not reloaded; load requests are refused until it has been played.
            if(IsAdReady)
            {
                Debug.LogWarning("Ad is already ready");
                return;
            }

            _adsObject.Call("LoadAd", placementID);
        }

        public void LoadAd(Ad[] playlist)
        {
            // Each Ad's Java object is added in playlist order to a java.util.ArrayList passed to
            // the same Java LoadAd method.
            var adsList = new AndroidJavaObject("java/util/ArrayList");

            foreach (var ad in playlist)
            {
                adsList.Call<bool>("add", ad.JavaAdObject);
            }

            _adsObject.Call("LoadAd", adsList);
        }

        public void StartAd()
        {
            StartAd(EAdDisplayMode.VR);
        }

        public void StartAd(EAdDisplayMode adDisplayMode)
        {
            if(Application.platform != RuntimePlatform.Android)
            { return; }

            if(IsLeavingForAd)
            { return; }

            if(!BriteniaSDK.IsInit)
            {
                Debug.LogWarning("You must call init first");
                return;
            }

            if(!IsAdReady)
            {
                Debug.LogWarning("Ad is not ready for playback");
                return;
            }

            // Captures the enabled cameras before any fading starts, so the finish handler can
            // find them again.
            _lastEyes = GameObject.FindObjectsOfType<Camera>().Where(c => c.enabled == true).ToArray();

            for(var i = 0; i < _lastEyes.Length; i++)
            {
                var c = _lastEyes[i];
                if (c == null)
                { continue; }
                // Only the last camera gets the callback, so the activity starts when that
                // camera's fade-out finishes. For example, with three cameras, indices 0 and 1
                // fade plainly and index 2 launches the ad.
                if (i == _lastEyes.Length-1)
                {
                    FadeSceneOut(c, () =>
                    {
                        // IsLeavingForAd becomes true only here, so a second StartAd during the
                        // fade passes the top guard and adds another callback; this inner check
                        // keeps the launch to one.
                        if (!IsLeavingForAd)
                        {
                            IsLeavingForAd = true;
                            BriteniaActivity.StartActivity(adDisplayMode);
                        }
                    });
                }
                else
                {
                    FadeSceneOut(c);
                }
            }
        }

        private void OnSceneLoaded()
        {
            _gameThread.Enqueue(() => {
                if (OnAdReady != null)
                {
                    OnAdReady();
                }
            });
        }

        internal void OnAdSceneFinished()
        {
            // Cleared first so StartAd is accepted again. The result is read before the fades
            // begin, and the Java side consumes it.
            IsLeavingForAd = false;
            var adResult = GetLastAdViewResult();
            // Relies on _lastEyes having been set by StartAd; the cameras are faded in with the
            // last one carrying the completion callback.
            for (var i = 0; i < _lastEyes.Length; i++)
            {
                var c = _lastEyes[i];
                if (c == null)
                { continue; }

                if (i == _lastEyes.Length - 1)
                {
                    FadeSceneIn(c, () =>
                    {
                        if (OnAdComplete != null)
                        {
                            OnAdComplete(adResult);
                        }
                    });
                }
                else
                {
                    FadeSceneIn(c);
                }
            }
        }

        private AdViewResult GetLastAdViewResult()
        {
            try
            {
                var ajo = _adsObject.Call<AndroidJavaObject>("ConsumeLastAdViewResultAsBinary");
                // A null Java array means there is no result, which is reported as a failed view.
                if(ajo.GetRawObject() == IntPtr.Zero)
                {
                    return new AdViewResult(false);
                }
                var bytes = AndroidJNIHelper.ConvertFromJNIArray<byte[]>(ajo.GetRawObject());
                // Only the first byte is read. For example, {1} gives true, and {0} or any other
                // value gives false.
                var result = new AdViewResult(bytes[0] == 1);
                ajo.Dispose();
                return result;
            }
            catch(Exception e)
            {
                Debug.Log("Exception in GetLastAdViewResult(): " + e.Message);
                return new AdViewResult(false);
            }
        }

        private void AdError(string error)
        {
            _gameThread.Enqueue(() => {
                if(OnAdError != null)
                {
                    OnAdError(error);
                }
            });
        }

        private void FadeSceneOut(Camera camera, Action callback = null)
        {
            ScreenFade fade = ScreenFade.GetCameraFadeObjects(camera);

            // The handler is subscribed before FadeOut starts, so a fade that finishes quickly
            // still runs it.
            if (callback != null)
            {
                fade.OnFadeOutFinished += callback;
            }

            fade.FadeOut();
        }

        private void FadeSceneIn(Camera camera, Action callback = null)
        {
            ScreenFade fade = ScreenFade.GetCameraFadeObjects(camera);

            if (callback != null)
            {
                fade.OnFadeInFinished += callback;
            }

            fade.FadeIn();
        }

        /// <summary>
        /// The listener carries the placement ID so that one callback can tell apart results from
        /// several placements.
        /// </summary>
        public void FetchAds(string placementID, int count, Action<Ad[], string> callback = null)
        {
            var listener = new OnFetchAdFinishedListener(callback, placementID);
            _adsObject.Call("FetchAd", placementID, count, listener);
        }

        public void ClearPlacementHistory()
        {
            _adsObject.Call("ClearPlacementHistory");
        }

        public void ClearPlacementHistory(string placementID)
        {
            _adsObject.Call("ClearPlacementHistory", placementID);
        }
    }

    /// <summary>
    /// Implements the Java fetch-complete interface, and Java calls OnFetchAdsComplete by name.
    /// </summary>
    class OnFetchAdFinishedListener : AndroidJavaProxy
    {
        private Action<Ad[], string> _callback;
        private string _placementID;

        public OnFetchAdFinishedListener(Action<Ad[], string> callback, string placementID) : base("co/britenia/ads/IOnFetchAdsCompleteListener")
        {
            _callback = callback;
            _placementID = placementID;
        }

        public void OnFetchAdsComplete(AndroidJavaObject arrayObject)
        {
            // Java calls this method; building the Ad wrappers is deferred to the game thread
            // queue.
            BriteniaSDK.GetGameThread().Enqueue(() =>
            {
                InternalOnFetchAdComplete(arrayObject);
            });            
        }

        private void InternalOnFetchAdComplete(AndroidJavaObject arrayObject)
        {
            // A null Java list gives the callback an empty array rather than null.
            if(arrayObject.GetRawObject() == IntPtr.Zero)
            {
                if (_callback != null)
                {
                    _callback(new Ad[0], _placementID);
                }
                return;
            }

            
            var size = arrayObject.Call<int>("size");
            Debug.Log("Got responses:" + size);
            var ads = new Ad[size];
            for(var i = 0; i<size; i++)
            {
                // Each element is wrapped in an Ad, whose constructor makes its own Java helper
                // calls for name, description, flags and thumbnails.
                ads[i] = new Ad(arrayObject.Call<AndroidJavaObject>("get", i));
            }
            if (_callback != null)
            {
                BriteniaSDK.GetGameThread().Enqueue(() =>
                {
                    _callback(ads, _placementID);
                });
            }
        }
    }
}
