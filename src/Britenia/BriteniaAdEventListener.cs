/*
 * Java proxy for the native callbacks interface. Construction registers it with the native
 * UnityInterface, and each native callback raises the matching C# event when it has subscribers.
 */
using System;

namespace Britenia
{
    public sealed class BriteniaAdEventListener : UnityEngine.AndroidJavaProxy
    {
        public BriteniaAdEventListener() : base("co/britenia/sdk/IUnityCallbacks")
        {
            var unityInterface = new UnityEngine.AndroidJavaClass("co/britenia/sdk/UnityInterface");
            // Registration happens in the constructor, so callbacks can arrive as soon as the
            // object exists.
            unityInterface.CallStatic("SetUnityCallbacks", this);
        }

        public event Action AdReady;

        public event Action AdFinished;

        public event Action<string> AdError;

        public void OnAdReady()
        {
            if (AdReady != null) AdReady();
        }

        public void OnAdFinished()
        {
            if (AdFinished != null)
            {
                AdFinished();
            }
        }

        public void OnAdError(string error)
        {
            if (AdError != null) AdError(error);
        }
    }
}
