using System;
using System.Collections.Generic;
using UnityEngine;

namespace Britenia.Utilities
{
    /// <summary>
    /// Runs work queued from any thread on the game thread, and passes the player's update and
    /// pause on to the SDK's parts.
    /// </summary>
    public sealed class GameThread : MonoBehaviour
    {
        private readonly object _queueLock = new object();
        private List<Action> _queue = new List<Action>();

        public event Action OnUpdate;
        public event Action<bool> OnPause;

        public void Enqueue(Action action)
        {
            lock (_queueLock)
            {
                _queue.Add(action);
            }
        }

        /// <summary>
        /// Runs the actions queued before this pass; those they queue wait for a later one.
        /// </summary>
        private void Update()
        {
            List<Action> actions;
            lock (_queueLock)
            {
                actions = _queue;
                _queue = new List<Action>();
            }
            foreach (var action in actions)
            {
                action();
            }
            if (OnUpdate != null)
            {
                OnUpdate();
            }
        }

        private void OnApplicationPause(bool pauseState)
        {
            if (OnPause != null)
            {
                OnPause(pauseState);
            }
        }
    }
}
