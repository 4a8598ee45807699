// Stand-in for the Tastybits NativeGallery asset's NativeGalleryController (no device gallery here: instance stays null).
using System;
using UnityEngine;

namespace Tastybits.NativeGallery
{
    public class NativeGalleryController : MonoBehaviour
    {
        private static NativeGalleryController current = null;

        /// <summary>The controller of the device gallery; always null, as there is none here.</summary>
        public static NativeGalleryController instance
        {
            get { return current; }
        }

        public bool isVideoAllowed;

        /// <summary>
        /// Calls back at once with nothing picked: (null texture, null video download, orientation 0).
        /// The third argument is the picked image's orientation (an int here; the game ignores it).
        /// </summary>
        public static void OpenGallery(Action<Texture2D, WWW, int> callback)
        {
            if (callback != null)
            {
                callback(null, null, 0);
            }
        }
    }
}
