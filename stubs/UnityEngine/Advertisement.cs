// Stand-in for Unity Ads (UnityEngine.Advertisements): every placement is ready; a shown ad ends 3 frames later with Finished. Tests can change both.
using System;

namespace UnityEngine.Advertisements
{
    // The order matters: default(ShowResult), a result never set, is Failed.
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        /// <summary>Frames an ad stays on screen before its result.</summary>
        public const int AdFrames = 3;

        /// <summary>Test switch: false = no placement is ready (Show then ends at once with Failed).</summary>
        public static bool testReady = true;

        /// <summary>Test switch: how the next shown ad ends (null = Finished); used up by that Show.</summary>
        public static ShowResult? testNextResult = null;

        /// <summary>Host side: how many ads were shown, and the last placement shown.</summary>
        public static int testShowCount = 0;
        public static string testLastPlacement = null;

        static bool showing = false;

        public static bool IsReady(string placementId)
        {
            return testReady && !showing;
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            Action<ShowResult> callback = showOptions != null ? showOptions.resultCallback : null;
            if (!IsReady(placementId))
            {
                if (callback != null)
                    callback(ShowResult.Failed);
                return;
            }
            ShowResult result = testNextResult ?? ShowResult.Finished;
            testNextResult = null;
            testShowCount++;
            testLastPlacement = placementId;
            showing = true;
            Engine.AfterFrames(AdFrames, () =>
            {
                showing = false;
                if (callback != null)
                    callback(result);
            });
        }
    }
}
