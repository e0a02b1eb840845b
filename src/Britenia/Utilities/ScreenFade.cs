using System;
using System.Collections;
using UnityEngine;

namespace Britenia.Utilities
{
    /// <summary>
    /// A camera's fade to black and back. Each finished event lets go of its handlers once raised,
    /// since callers add one for every fade.
    /// </summary>
    public sealed class ScreenFade : MonoBehaviour
    {
        private const float FADE_SECONDS = 0.5f;

        public event Action OnFadeOutFinished;
        public event Action OnFadeInFinished;

        /// <summary>
        /// 0 shows the scene, 1 covers it.
        /// </summary>
        public float Alpha { get; private set; }

        /// <summary>
        /// The one fade of that camera, made on first use.
        /// </summary>
        public static ScreenFade GetCameraFadeObjects(Camera camera)
        {
            var fade = camera.GetComponent<ScreenFade>();
            return fade != null ? fade : camera.gameObject.AddComponent<ScreenFade>();
        }

        public void FadeOut()
        {
            StartCoroutine(Fade(1f));
        }

        public void FadeIn()
        {
            StartCoroutine(Fade(0f));
        }

        IEnumerator Fade(float target)
        {
            while (Alpha != target)
            {
                yield return null;
                var step = Time.deltaTime / FADE_SECONDS;
                Alpha = target > Alpha ? Mathf.Clamp01(Alpha + step) : Mathf.Clamp01(Alpha - step);
            }

            Action finished;
            if (target > 0f)
            {
                finished = OnFadeOutFinished;
                OnFadeOutFinished = null;
            }
            else
            {
                finished = OnFadeInFinished;
                OnFadeInFinished = null;
            }
            if (finished != null)
            {
                finished();
            }
        }
    }
}
