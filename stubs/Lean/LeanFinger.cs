// Stand-in for Lean Touch's Lean.LeanFinger: one finger on the screen, added and lifted by the host through LeanTouch.
using UnityEngine;

namespace Lean
{
    public class LeanFinger
    {
        /// <summary>The finger's number: the lowest not used by another finger on the screen when it went down.</summary>
        public int Index;

        /// <summary>Where the finger is, in screen pixels; the host may move it.</summary>
        public Vector2 ScreenPosition;

        /// <summary>Time.frameCount of the frame the finger went down in.</summary>
        internal int downFrame;

        /// <summary>Time.frameCount of the frame the finger was lifted in, or -1 while it is held.</summary>
        internal int upFrame = -1;

        /// <summary>The finger went down this frame.</summary>
        public bool Down
        {
            get { return Time.frameCount == downFrame; }
        }

        /// <summary>The finger is held on the screen.</summary>
        public bool Set
        {
            get { return upFrame < 0; }
        }

        /// <summary>The finger was lifted this frame.</summary>
        public bool Up
        {
            get { return upFrame >= 0 && Time.frameCount == upFrame; }
        }
    }
}
