using System;
using System.Collections.Generic;
using UnityEngine;

namespace Britenia.Analytics
{
    public sealed class AnalyticsComponent
    {
        private IntPtr _submitGameStateMethodID;

        internal AnalyticsComponent()
        { }

        /// <summary>
        /// Each entry is submitted twice: once with a typed value, then again with the raw object.
        /// </summary>
        public void SetGameState(Dictionary<string, object> gameState)
        {
            foreach (var kv in gameState)
            {
                HandleGameStateKV(kv);
                BriteniaSDK.UnityInterfaceClass.CallStatic("SubmitGameState", kv.Key, kv.Value);
            }
        }

        private void HandleGameStateKV(KeyValuePair<string, object> kv)
        {
            // A null value throws here and stops the remaining entries.
            var t = kv.Value.GetType();

            if (t == typeof(string) || t == typeof(string))
            {
                BriteniaSDK.UnityInterfaceClass.CallStatic("SubmitGameState", kv.Key, (string)kv.Value);
                return;
            }
            if (t == typeof(float) || t == typeof(double))
            {
                // Doubles are narrowed to float, so precision beyond single is lost.
                BriteniaSDK.UnityInterfaceClass.CallStatic("SubmitGameState", kv.Key, Convert.ToSingle(kv.Value));
                return;
            }
            if (t == typeof(bool))
            {
                BriteniaSDK.UnityInterfaceClass.CallStatic("SubmitGameState", kv.Key, (bool)kv.Value);
                return;
            }
            // 64-bit and unsigned 32-bit types are not listed here, so long values go out as text;
            // a UInt32 above Int32.MaxValue makes Convert.ToInt32 throw OverflowException.
            if (t == typeof(byte) || t == typeof(Int16) || t == typeof(Int32) || t == typeof(sbyte) || t == typeof(UInt16) || t == typeof(UInt32))
            {
                BriteniaSDK.UnityInterfaceClass.CallStatic("SubmitGameState", kv.Key, Convert.ToInt32(kv.Value));
                return;
            }

            // Any other type falls back to its ToString text.
            BriteniaSDK.UnityInterfaceClass.CallStatic("SubmitGameState", kv.Key, kv.Value.ToString());
        }

    }
}
