/*
 * Collects the delta time of each frame on the game thread. Each time 60 have gathered, it hands
 * them to a static native method through raw JNI as one float array plus its length, then empties
 * the buffer. The static flush sends whatever partial bundle is pending, through the most recently
 * constructed tracker.
 */
using UnityEngine;
using System.Collections.Generic;
using Britenia.Utilities;
using System;

namespace Britenia.Analytics
{
    class PerformanceTracker
    {
        const int BUNDLE_SIZE = 60;

        List<float> _frameTimes;
        int _currentFrame;
        public static PerformanceTracker Instance { get; private set; }
        IntPtr _submitDataMethodID;

        public PerformanceTracker(GameThread thread)
        {
            thread.OnUpdate += Update;
            _frameTimes = new List<float>();
            Instance = this;
            // The JNI signature ([FI)V names a static method that takes a float array and an int
            // and returns void. The ID is looked up once here and reused for every bundle.
            _submitDataMethodID = AndroidJNIHelper.GetMethodID(BriteniaSDK.UnityInterfaceClass.GetRawClass(), "SubmitPerformanceData", "([FI)V", true);
        }

        void Update()
        {
            _frameTimes.Add(Time.deltaTime);
            if (_frameTimes.Count >= BUNDLE_SIZE)
            {
                _currentFrame = 0;
                CommitPerformaceData();
            }
        }

        private void CommitPerformaceData()
        {
            float[] frames = _frameTimes.ToArray();
            jvalue[] parameters = new jvalue[2];
            parameters[0] = new jvalue(){ l = AndroidJNI.ToFloatArray(frames)};
            parameters[1] = new jvalue() { i = frames.Length };
            AndroidJNI.CallStaticVoidMethod(BriteniaSDK.UnityInterfaceClass.GetRawClass(), _submitDataMethodID, parameters);
            AndroidJNI.DeleteLocalRef(parameters[0].l);
            _frameTimes.Clear();
        }

        public static void FlushPerformanceData()
        {
            Instance.CommitPerformaceData();
        }
    }
}
