/*
 * Static helpers that split text into lines on CRLF, LF or CR and count those lines or the commas
 * in them. The three methods are private, and only GetMaxFieldCount and GetLineCount call
 * GetLines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace TelbeNo
{
    public class CSVTools
    {
        /// <summary>
        /// Gives the widest line's field count as its commas plus one, so "a,b,c" gives 3. Empty
        /// source gives one empty line and so 1.
        /// </summary>
        private static int GetMaxFieldCount(string source)
        {
            int maxCount = 0;
            foreach (string line in CSVTools.GetLines(source))
            {
                int count = 1;
                foreach (char current in line)
                {
                    if (current == ',')
                    {
                        count++;
                    }
                    if (current == '\r' || current == '\n')
                    {
                        break;
                    }
                }
                if (count > maxCount)
                {
                    maxCount = count;
                }
            }
            return maxCount;
        }
        private static IEnumerable<string> GetLines(string source)
        {
            return System.Text.RegularExpressions.Regex.Split(source, "\\r?\\n|\\r");
        }
        private static int GetLineCount(string source)
        {
            return CSVTools.GetLines(source).Count<string>();
        }
    }
}
