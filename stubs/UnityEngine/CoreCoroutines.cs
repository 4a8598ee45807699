// Stand-in for Unity's coroutine types (YieldInstruction, WaitForSeconds, CustomYieldInstruction, Coroutine) and Time, on a frame clock.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal int resumeFrame;
        internal float resumeTime;
        internal Coroutine waitingOn;
    }

    /// <summary>A fixed frame clock: every frame lasts FrameSeconds of real time, scaled by timeScale for the game's time.</summary>
    public static class Time
    {
        public const float FrameSeconds = 1f / 60f;
        internal static float gameTime = 0;
        internal static float realTime = 0;
        internal static int frames = 0;
        public static float timeScale = 1;

        public static float deltaTime { get { return FrameSeconds * timeScale; } }
        public static float unscaledDeltaTime { get { return FrameSeconds; } }
        public static float time { get { return gameTime; } }
        public static float realtimeSinceStartup { get { return realTime; } }
        public static int frameCount { get { return frames; } }
    }
}
