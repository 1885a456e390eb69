using System.Collections;
using System.Diagnostics;

namespace TorviNex.UnityCommon
{
    /// <summary>
    /// Wraps a coroutine so that each of its steps is timed under the coroutine's name. A step that
    /// holds the frame longer than SlowStepMs is reported at Debug level on the "coroutine"
    /// channel. Nested coroutines it yields run as their own steps and are timed only if they are
    /// profiled too.
    /// </summary>
    public static class ProfiledCoroutine
    {
        public const long SlowStepMs = 100;

        public static IEnumerator Wrap(string name, IEnumerator routine)
        {
            var stopwatch = new Stopwatch();
            while (true)
            {
                stopwatch.Restart();
                bool more = routine.MoveNext();
                stopwatch.Stop();
                if (stopwatch.ElapsedMilliseconds > SlowStepMs)
                {
                    global::Logger.DebugCh("coroutine", name, "step took", stopwatch.ElapsedMilliseconds, "ms");
                }
                if (!more)
                {
                    yield break;
                }
                yield return routine.Current;
            }
        }
    }
}
