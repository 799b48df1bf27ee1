/*
 * Splits text into lines after turning CRLF pairs into LF, so both line-ending styles give the
 * same pieces. By default, empty lines, including one left by a trailing newline, are dropped.
 */
using System.Linq;

namespace run
{
    static class GameString
    {
        public static string[] SplitLines(string str)
        {
            return SplitLines(str, true);
        }

        public static string[] SplitLines(string str, bool removeEmpty)
        {
            string buf = str.Replace("\r\n", "\n");

            var split = buf.Split('\n');

            if (!removeEmpty)
                return split;

            return split.Where(s => !string.IsNullOrEmpty(s)).ToArray();
        }
    }
}
