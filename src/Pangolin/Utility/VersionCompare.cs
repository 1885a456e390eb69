using System.Collections.Generic;
using System.Globalization;

namespace Pangolin.Utility
{
    public static class VersionCompare
    {
        /// <summary>
        /// The numbers of a dotted version: "1.14.0.3540" gives 1, 14, 0, 3540. A part that is
        /// not a number gives 0; a null or empty version gives nothing.
        /// </summary>
        public static IEnumerable<int> ParseVersion(string version)
        {
            var numbers = new List<int>();
            if (string.IsNullOrEmpty(version))
            {
                return numbers;
            }
            foreach (var part in version.Split('.'))
            {
                int number;
                numbers.Add(int.TryParse(part, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? number : 0);
            }
            return numbers;
        }
    }
}
