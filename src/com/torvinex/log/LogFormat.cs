/*
 * Turns a level, an optional channel and parts into one log line. Line writes the level tag, then
 * the channel tag only when the channel is non-empty, then Join's output.
 */
using System.Text;
using TorviNex.Logger;

namespace com.torvinex.log
{
    /// <summary>
    /// Builds Logger's lines: "[LEVEL] [channel] part part ...", the parts joined by single spaces.
    /// </summary>
    public static class LogFormat
    {
        public static string Join(object[] parts)
        {
            // A null array gives the text "null"; an empty one gives an empty string.
            if (parts == null)
            {
                return "null";
            }

            var builder = new StringBuilder();
            for (int i = 0; i < parts.Length; i++)
            {
                if (i > 0)
                {
                    builder.Append(' ');
                }
                // A null part is written as "null": {"a", null, 5} joins to "a null 5".
                builder.Append(parts[i] == null ? "null" : parts[i].ToString());
            }
            return builder.ToString();
        }

        public static string Line(LogLevel level, string channel, object[] parts)
        {
            var builder = new StringBuilder();
            builder.Append('[').Append(LevelName(level)).Append("] ");
            // Info, "coroutine" and {"x", 3} give "[INFO] [coroutine] x 3"; with no channel they
            // give "[INFO] x 3".
            if (!string.IsNullOrEmpty(channel))
            {
                builder.Append('[').Append(channel).Append("] ");
            }
            builder.Append(Join(parts));
            return builder.ToString();
        }

        private static string LevelName(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Debug:
                    return "DEBUG";
                case LogLevel.Info:
                    return "INFO";
                case LogLevel.Warn:
                    return "WARN";
                // Error, and any value outside the enum, both print ERROR.
                default:
                    return "ERROR";
            }
        }
    }
}
