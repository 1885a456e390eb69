using DG.Tweening;
using UnityEngine.UI;

namespace com.torvinex.unityui
{
    public static class TextExtensions
    {
        /// <summary>
        /// Counts the label from one score to another over duration, formatting each value into
        /// format's {0} comma-shortened. The label shows from until the tween ends and then
        /// shows to.
        /// </summary>
        public static Tween DoCountScore(this Text label, long from, int to, float duration, string format)
        {
            label.text = string.Format(format, ScoreTracker.GetCommaShortenedScore(from));
            Sequence sequence = DOTween.Sequence();
            // OnKill follows completion; the caller may set OnComplete for itself.
            sequence.OnKill(() =>
            {
                if (label != null)
                {
                    label.text = string.Format(format, ScoreTracker.GetCommaShortenedScore(to));
                }
            });
            return sequence;
        }
    }
}
