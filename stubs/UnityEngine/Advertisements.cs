// Stand-in for UnityEngine.Advertisements (Unity Ads, an ad service): an ad is ready from the frame after Initialize and showing it finishes on a later frame. Written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        // The SDK's state lives on a hidden object kept across scenes, so Host.Reset forgets it.
        sealed class Service : MonoBehaviour
        {
            internal int readyFrame = int.MaxValue;
            internal readonly List<(int frame, ShowOptions options, ShowResult result)> shows = new List<(int, ShowOptions, ShowResult)>();

            void Update()
            {
                foreach (var s in shows.ToArray())
                    if (s.frame <= Time.frameCount) { shows.Remove(s); s.options?.resultCallback?.Invoke(s.result); }
            }
        }

        static Service service;

        static Service Get()
        {
            if (!service)
            {
                var go = new GameObject("UnityAds");
                Object.DontDestroyOnLoad(go);
                service = go.AddComponent<Service>();
            }
            return service;
        }

        public static bool isInitialized => service && service.readyFrame != int.MaxValue;

        public static void Initialize(string gameId)
        {
            if (!isInitialized) Get().readyFrame = Time.frameCount + 1;
        }

        public static bool IsReady(string placementId) => isInitialized && Time.frameCount >= service.readyFrame;

        public static void Show(string placementId, ShowOptions showOptions)
        {
            var result = IsReady(placementId) ? ShowResult.Finished : ShowResult.Failed;
            Get().shows.Add((Time.frameCount + 1, showOptions, result));
        }
    }
}
