using UnityEngine;

namespace pangolin.Utility
{
    public static class UnityStringUtils
    {
        /// <summary>
        /// The colour as "RRGGBB" in upper-case hex, for rich-text colour tags; alpha is left out.
        /// </summary>
        public static string GetHexFromColor(Color color)
        {
            return ToByte(color.r).ToString("X2") + ToByte(color.g).ToString("X2") + ToByte(color.b).ToString("X2");
        }

        private static byte ToByte(float channel)
        {
            return (byte)Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f);
        }
    }
}
