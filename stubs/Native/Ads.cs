// Stand-in for the SDK's native Android side (an ad service, not rebuilt): the ad component, the ad
// helper and an ad's thumbnails, as plain C# classes named after their Java packages. Ads are made
// from the request; thumbnails are blank PNGs of their size.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using UnityEngine;
using co.britenia.contentAppSupport;
using co.britenia.sdk;
using java.util;

namespace co.britenia.ads
{
    public class AdComponent
    {
        private ArrayList _ready = new ArrayList();
        private byte[] _lastViewResult;

        public bool GetIsAdReady()
        {
            return _ready.size() > 0;
        }

        /// <summary>
        /// Makes an ad for the placement ready; an empty placement is refused.
        /// </summary>
        public void LoadAd(string placement)
        {
            UnityInterface.Receive("LoadAd(" + placement + ")");
            if (string.IsNullOrEmpty(placement))
            {
                UnityInterface.Raise("OnAdError", "No placement given");
                return;
            }
            _ready = new ArrayList();
            _ready.add(new VastAd(placement, 1));
            UnityInterface.Raise("OnAdReady");
        }

        public void LoadAd(ArrayList ads)
        {
            UnityInterface.Receive("LoadAd(a playlist of " + ads.size() + ")");
            _ready = ads;
            UnityInterface.Raise("OnAdReady");
        }

        /// <summary>
        /// Plays the ready ads, which are then gone, and keeps the outcome: viewed.
        /// </summary>
        internal string Play()
        {
            var names = string.Join(", ", Enumerable.Range(0, _ready.size()).Select(i => ((VastAd)_ready.get(i)).Name));
            _ready = new ArrayList();
            _lastViewResult = new byte[] { 1 };
            return names;
        }

        /// <summary>
        /// One byte, 1 for viewed; null once it has been read.
        /// </summary>
        public byte[] ConsumeLastAdViewResultAsBinary()
        {
            var result = _lastViewResult;
            _lastViewResult = null;
            return result;
        }

        /// <summary>
        /// Hands the listener count ads made for the placement, or null for an empty placement.
        /// </summary>
        public void FetchAd(string placement, int count, AndroidJavaProxy listener)
        {
            UnityInterface.Receive("FetchAd(" + placement + ", " + count + ")");
            ArrayList ads = null;
            if (!string.IsNullOrEmpty(placement))
            {
                ads = new ArrayList();
                for (var i = 1; i <= count; i++)
                {
                    ads.add(new VastAd(placement, i));
                }
            }
            listener.Invoke("OnFetchAdsComplete", ads);
        }

        public void ClearPlacementHistory()
        {
            UnityInterface.Receive("ClearPlacementHistory()");
        }

        public void ClearPlacementHistory(string placement)
        {
            UnityInterface.Receive("ClearPlacementHistory(" + placement + ")");
        }
    }

    public class VastAd
    {
        internal readonly string Name;
        internal readonly string Description;
        internal readonly ArrayList Flags = new ArrayList();
        internal readonly ThumbnailCollection Thumbnails = new ThumbnailCollection();

        internal VastAd(string placement, int number)
        {
            Name = placement + " ad " + number;
            Description = "Ad " + number + " for the " + placement + " placement";
            Flags.add("placement:" + placement);
            Flags.add(number == 1 ? "first" : "more");
        }
    }

    public static class UnityAdHelper
    {
        public static string GetAdName(VastAd ad)
        {
            return ad.Name;
        }

        public static string GetAdDescription(VastAd ad)
        {
            return ad.Description;
        }

        public static ArrayList GetAdFlags(VastAd ad)
        {
            return ad.Flags;
        }

        public static ThumbnailCollection GetAdThumbnails(VastAd ad)
        {
            return ad.Thumbnails;
        }
    }
}

namespace co.britenia.contentAppSupport
{
    public class ThumbnailCollection
    {
        private static readonly string[] Sizes = { "64x64", "128x96", "320x180" };
        private byte[] _lastDownloaded;

        public ArrayList GetThumbnailSizes()
        {
            var sizes = new ArrayList();
            foreach (var size in Sizes)
            {
                sizes.add(size);
            }
            return sizes;
        }

        /// <summary>
        /// Calls downloadFinished(size), or downloadFailed(size) for a size the ad does not have.
        /// </summary>
        public void DownloadThumbnailAsync(string size, AndroidJavaProxy callback)
        {
            UnityInterface.Receive("DownloadThumbnailAsync(" + size + ")");
            var image = GetThumbnail(size);
            if (image == null)
            {
                callback.Invoke("downloadFailed", size);
                return;
            }
            _lastDownloaded = image;
            callback.Invoke("downloadFinished", size);
        }

        public byte[] GetThumbnail(string size)
        {
            if (!Sizes.Contains(size))
            {
                return null;
            }
            var wh = size.Split('x').Select(int.Parse).ToArray();
            return BlankPng(wh[0], wh[1]);
        }

        public byte[] PollForThumbnail()
        {
            return _lastDownloaded;
        }

        /// <summary>
        /// A black greyscale PNG of that size.
        /// </summary>
        private static byte[] BlankPng(int width, int height)
        {
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, width);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            header[8] = 8;
            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal))
            {
                // Each row is a filter byte then one byte a pixel, all 0.
                zlib.Write(new byte[(width + 1) * height]);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", pixels.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            var crc = 0xFFFFFFFFu;
            foreach (var b in body)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
                }
            }
            var number = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
            png.Write(number);
            png.Write(body);
            BinaryPrimitives.WriteUInt32BigEndian(number, ~crc);
            png.Write(number);
        }
    }
}
