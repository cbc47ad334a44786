/*
 * Quotes each argument and joins the arguments with spaces into one command-line string, following
 * the Windows convention in which backslashes are literal unless they come before a quote.
 * Embedded quotes and backslash runs are escaped as that convention needs.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DesktopDictation.Config
{
    public class CommandLine
    {
        public static string ArgvToCommandLine(List<string> args)
        {
            StringBuilder commandLine = new StringBuilder ();

            foreach(var arg in args)
            {
                commandLine.Append ('"');

                int start = 0;
                while (true)
                {
                    if (start >= arg.Length)
                        break;

                    int index = arg.IndexOf ('"', start);
                    if (index < 0)
                        break;

                    commandLine.Append (arg, start, index - start);
                    // A backslash run just before a quote is doubled, and then \" adds the escaped
                    // quote; for example, a\"b becomes "a\\\"b".
                    EscapeBackslashes (commandLine, arg, index - 1);

                    commandLine.Append ('\\');
                    commandLine.Append ('"');

                    start = index + 1;
                }
                commandLine.Append (arg, start, arg.Length - start);
                // Trailing backslashes are doubled so they don't escape the closing quote; for
                // example, C:\dir\ becomes "C:\dir\\".
                EscapeBackslashes (commandLine, arg, arg.Length - 1);

                commandLine.Append ("\" ");
            }

            // Drops the final trailing space; an empty list gives an empty string.
            return commandLine.ToString(0, Math.Max(0, commandLine.Length - 1));
        }

        /// <summary>
        /// Walks back from lastSearchIndex and appends one extra backslash for each backslash in
        /// that run, which doubles the run already copied.
        /// </summary>
        private static void EscapeBackslashes(StringBuilder sb, string s, int lastSearchIndex)
        {
            for (int i = lastSearchIndex; i >= 0; i--)
            {
                if (s[i] != '\\')
                {
                    break;
                }

                sb.Append ('\\');
            }
        }
    }
}
