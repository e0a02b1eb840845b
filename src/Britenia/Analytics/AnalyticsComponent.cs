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
        /// Each entry is submitted once, with a typed value.
        /// </summary>
        public void SetGameState(Dictionary<string, object> gameState)
        {
            foreach (var kv in gameState)
            {
                HandleGameStateKV(kv);
            }
        }

        private void HandleGameStateKV(KeyValuePair<string, object> kv)
        {
            // A null value has no type to submit, so that entry is skipped.
            if (kv.Value == null)
            {
                return;
            }
            var t = kv.Value.GetType();

            if (t == typeof(string))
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
            // 64-bit types are not listed here, so long values go out as text, as does a UInt32
            // above Int32.MaxValue.
            if (t == typeof(byte) || t == typeof(Int16) || t == typeof(Int32) || t == typeof(sbyte) || t == typeof(UInt16) || (t == typeof(UInt32) && (UInt32)kv.Value <= Int32.MaxValue))
            {
                BriteniaSDK.UnityInterfaceClass.CallStatic("SubmitGameState", kv.Key, Convert.ToInt32(kv.Value));
                return;
            }

            // Any other type falls back to its ToString text.
            BriteniaSDK.UnityInterfaceClass.CallStatic("SubmitGameState", kv.Key, kv.Value.ToString());
        }

    }
}
