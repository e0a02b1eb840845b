/*
 * Wraps one Java ad object in C# and reads its name, description and flags through static calls on
 * a Java helper class when it is constructed. The constructor also tries to get the ad's thumbnail
 * collection. Every thumbnail member does nothing, or returns an empty or null result, when that
 * collection is missing. Thumbnail downloads are asynchronous: a Java proxy listener receives the
 * finish or fail callback, reads the image bytes, and queues the C# events on the game thread.
 * There the bytes are decoded into a Sprite.
 */
using System;
using UnityEngine;

namespace Britenia.AdObjects
{
    public sealed class Ad
    {
        /// <summary>
        /// Kept public so a list of fetched ads can be handed back to Java for playback; see
        /// Ads.LoadAd(Ad[]).
        /// </summary>
        public readonly AndroidJavaObject JavaAdObject;
        /// <summary>
        /// Stays null when the helper call throws, and every thumbnail method and the listener
        /// check it before use.
        /// </summary>
        private AndroidJavaObject _thumbnailCollection;

        public event Action<string, Sprite> OnThumbnailDownloadFinished;
        public event Action<string> OnThumbnailDownloadFailed;

        /// <summary>
        /// One listener per ad, built before anything else in the constructor and passed to every
        /// download this ad starts.
        /// </summary>
        private ThumbnailDownloadListener _thumbnailDownloadListener;

        internal Ad(AndroidJavaObject vastAd)
        {
            _thumbnailDownloadListener = new ThumbnailDownloadListener(this);
            JavaAdObject = vastAd;
            var adHelperClass = new AndroidJavaClass("co/britenia/ads/UnityAdHelper");
            Name = adHelperClass.CallStatic<string>("GetAdName", vastAd);
            Description = adHelperClass.CallStatic<string>("GetAdDescription", vastAd);
            // The flags are copied one by one from a Java list into a new C# array, so the array
            // keeps the list's size and contents as they were at construction.
            var flags = adHelperClass.CallStatic<AndroidJavaObject>("GetAdFlags", vastAd);
            var flagsSize = flags.Call<int>("size");
            Flags = new string[flagsSize];

            for (var i = 0; i < flagsSize; i++)
            {
                Flags[i] = flags.Call<string>("get", i);
            }

            // A thumbnail failure is only logged, so the ad is still usable for its name,
            // description and flags.
            try
            {
                _thumbnailCollection = adHelperClass.CallStatic<AndroidJavaObject>("GetAdThumbnails", vastAd);
            }
            catch(Exception e)
            {
                Debug.Log("Exception while getting thumbnail collection from ad: " + e.Message);
            }
        }

        public string[] GetThumbnailSizes()
        {
            if(_thumbnailCollection != null)
            {
                var thumbnailSizes = _thumbnailCollection.Call<AndroidJavaObject>("GetThumbnailSizes");
                // The array is sized from size() and filled from the set's iterator, so the order
                // is whatever the Java iterator yields.
                var totalmembers = thumbnailSizes.Call<int>("size");
                var sizes = new string[totalmembers];
                var iterator = thumbnailSizes.Call<AndroidJavaObject>("iterator");
                var i = 0;
                while(iterator.Call<bool>("hasNext"))
                {
                    sizes[i] = iterator.Call<string>("next");
                    ++i;
                }
                return sizes;
            }

            // Callers get an empty array rather than null when there are no thumbnails.
            return new string[0];
        }

        public Sprite PollForThumbnail(string size)
        {
            if(_thumbnailCollection != null)
            {
                var rawImageBytes = _thumbnailCollection.Call<AndroidJavaObject>("PollForThumbnail");

                // A null here means no bytes are ready yet; it gives the same null result as a
                // missing collection.
                if (rawImageBytes != null)
                {
                    return CreateSpriteFromIntPtr(rawImageBytes.GetRawObject());
                }
            }
            return null;
        }

        public void DownloadThumbnailAsync(string size)
        {
            if(_thumbnailCollection != null)
            {
                // The outcome arrives later through the listener's downloadFinished or
                // downloadFailed, not through a return value.
                _thumbnailCollection.Call("DownloadThumbnailAsync", size, _thumbnailDownloadListener);
            }
        }

        public string Name { get; private set; }
        public string Description { get; private set; }
        public string[] Flags { get; private set; }

        private Sprite CreateSpriteFromIntPtr(IntPtr imageBytesPtr)
        {
            Texture2D tex;
            try
            {
                // Copies the Java byte array into a managed byte[]; any exception during the copy
                // or decode is logged and turns into a null Sprite.
                var imageBytes = AndroidJNIHelper.ConvertFromJNIArray<byte[]>(imageBytesPtr);
                if (imageBytes != null)
                {
                    // The 2x2 size is only a placeholder, because LoadImage resizes the texture to
                    // the decoded image's width and height.
                    tex = new Texture2D(2, 2);
                    tex.LoadImage(imageBytes);
                    // Sprite.Create reads the pivot as a 0–1 fraction, so (0.5, 0.5) is the centre.
                    return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                }
            }
            catch(Exception e)
            {
                Debug.Log("Exception in CreateSpriteFromIntPtr: " + e.Message);
            }
            return null;            
        }

        /// <summary>
        /// Implements the named Java callback interface, and Java invokes the methods by name, so
        /// downloadFinished and downloadFailed must keep exactly those spellings.
        /// </summary>
        private sealed class ThumbnailDownloadListener : AndroidJavaProxy
        {
            private Ad _parentAd;

            public ThumbnailDownloadListener(Ad parentAd) : base("co/britenia/contentAppSupport/ThumbnailDownloadCallback")
            {
                _parentAd = parentAd;
            }

            public void downloadFinished(string thumbnailSize)
            {
                // The bytes are read here in the callback, but the Sprite is built and the event
                // raised only when the queued action runs on the game thread.
                if (_parentAd != null && _parentAd._thumbnailCollection != null)
                {
                    var imageBytesJavaObj = _parentAd._thumbnailCollection.Call<AndroidJavaObject>("GetThumbnail", thumbnailSize);
                    // If no handler is subscribed when the callback arrives, nothing is queued and
                    // the result is dropped.
                    if (_parentAd.OnThumbnailDownloadFinished != null && imageBytesJavaObj != null)
                    {
                        BriteniaSDK.GetGameThread().Enqueue(() =>
                        {
                            _parentAd.OnThumbnailDownloadFinished(thumbnailSize, _parentAd.CreateSpriteFromIntPtr(imageBytesJavaObj.GetRawObject()));
                        });
                    }
                }
            }

            public void downloadFailed(string thumbnailSize)
            {
                // As with success, nothing is queued unless a handler is subscribed at the moment
                // Java reports the failure.
                if(_parentAd.OnThumbnailDownloadFailed != null)
                {
                    BriteniaSDK.GetGameThread().Enqueue(() =>
                    {
                        _parentAd.OnThumbnailDownloadFailed(thumbnailSize);
                    });
                }
            }
        }
    }
}
