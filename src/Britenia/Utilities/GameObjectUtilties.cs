using UnityEngine;

namespace Britenia.Utilities
{
    public static class GameObjectUtilties
    {
        /// <summary>
        /// A new game object of that name holding a new T.
        /// </summary>
        public static T CreateObjectWithBehaviour<T>(string name) where T : MonoBehaviour
        {
            return new GameObject(name).AddComponent<T>();
        }
    }
}
