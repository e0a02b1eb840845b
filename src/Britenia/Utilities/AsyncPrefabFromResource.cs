using System;
using System.Collections;
using UnityEngine;

namespace Britenia.Utilities
{
    /// <summary>
    /// Loads a prefab from Resources without blocking the frame, then instantiates it.
    /// </summary>
    public sealed class AsyncPrefabFromResource : MonoBehaviour
    {
        /// <summary>
        /// Instantiates the resource at that position and rotation, and hands the new object to the
        /// callback.
        /// </summary>
        public static void Instantiate(string path, Vector3 position, Quaternion rotation, Action<GameObject> callback)
        {
            var loader = GameObjectUtilties.CreateObjectWithBehaviour<AsyncPrefabFromResource>("AsyncPrefabFromResource");
            loader.StartCoroutine(loader.Load(path, position, rotation, callback));
        }

        IEnumerator Load(string path, Vector3 position, Quaternion rotation, Action<GameObject> callback)
        {
            var request = Resources.LoadAsync<GameObject>(path);
            yield return request;

            var obj = (GameObject)UnityEngine.Object.Instantiate(request.asset, position, rotation);
            Destroy(gameObject);
            callback(obj);
        }
    }
}
