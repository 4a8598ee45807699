// Stand-in for Lean Touch's Lean.LeanTouch: the list of fingers on the screen, which the host fills (AddFinger, LiftFinger).
using System.Collections.Generic;
using UnityEngine;

namespace Lean
{
    public class LeanTouch : MonoBehaviour
    {
        private static List<LeanFinger> fingers = new List<LeanFinger>();

        /// <summary>
        /// The fingers on the screen, and those lifted this frame (Up). A finger lifted in an earlier
        /// frame is dropped from the list when it is next read. Flags follow Time.frameCount, which stays
        /// the same for a whole frame and between one Engine.Frame and the next, so no per-frame call is
        /// needed from the host.
        /// </summary>
        public static List<LeanFinger> Fingers
        {
            get
            {
                fingers.RemoveAll(f => f.upFrame >= 0 && f.upFrame < Time.frameCount);
                return fingers;
            }
        }

        /// <summary>
        /// Host hook: puts a finger down at pos (screen pixels). Down is true for the rest of the current
        /// frame when called inside a frame, or for the next frame when called between frames.
        /// </summary>
        public static LeanFinger AddFinger(Vector2 pos)
        {
            List<LeanFinger> list = Fingers;
            int index = 0;
            while (list.Exists(f => f.Index == index))
            {
                index++;
            }

            LeanFinger finger = new LeanFinger();
            finger.Index = index;
            finger.ScreenPosition = pos;
            finger.downFrame = Time.frameCount;
            list.Add(finger);
            return finger;
        }

        /// <summary>
        /// Host hook: lifts the finger. Up is true (and Set false) for the rest of the current frame, or
        /// the next frame when called between frames; after that frame the finger leaves Fingers.
        /// </summary>
        public static void LiftFinger(LeanFinger finger)
        {
            if (finger == null || finger.upFrame >= 0)
            {
                return;
            }
            finger.upFrame = Time.frameCount;
        }
    }
}
