/*
 * Writes logged readings as a Schneider Citect CSV data file. Export(FileInfo) creates or
 * truncates the file and passes the stream to Export(Stream). Export(Stream) flattens each logging
 * function's readings through GetValues, orders them by time and sends them to WriteToStream. A
 * file that ends up empty is deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.IO;
using DalleRex.CommonData;

namespace Valmebex.Export.SchneiderCitectFormat
{
    public class SchneiderCitectFile
    {
        /// <summary>
        /// Keeps one reading together with its logging function, so merged rows still carry their
        /// own site name and type.
        /// </summary>
        private struct ValuePair
        {
            public DateTime Date;
            public double Value;
            public LoggingFunction LoggingFunction;
        }

        public Encoding Encoding { get; private set; }

        public static string GetFileName(string sitename)
        {
            // A second export to the same site within the same second reuses the name.
            return string.Format("{0} {1:yyyyMMdd HHmmss}.csv", sitename, DateTime.Now);
        }

        public SchneiderCitectFile(Encoding encoding)
        {
            Encoding = encoding;
        }

        public void Export(FileInfo file, IEnumerable<LoggingFunction> loggingFunctions)
        {
            using (FileStream stream = file.Open(FileMode.OpenOrCreate))
            {
                // OpenOrCreate keeps existing content, so the length is reset before writing.
                stream.SetLength(0);
                Export(stream, loggingFunctions);
            }
            // Refresh reloads the cached Length. When Export(Stream) wrote nothing because no
            // readings were kept, the empty file is removed.
            file.Refresh();
            if (file.Length == 0)
            {
                file.Delete();
            }
        }

        public void Export(Stream stream, IEnumerable<LoggingFunction> loggingFunctions)
        {
            // OrderBy is stable, so readings with equal times keep their logging-function order.
            // The query is deferred and runs again for Any, First and the foreach.
            var values = from p in loggingFunctions.SelectMany(GetValues)
                         orderby p.Date
                         select p;
            if(!values.Any())
            {
                return;
            }
            WriteToStream(stream, Encoding, values);
        }

        private static List<ValuePair> GetValues(LoggingFunction lf)
        {
            var list = new List<ValuePair>();
            DateTime date;
            double value;
            // The first reading is tested before any GetNextReading call, and every reading equal
            // to NO_VALUE is dropped.
            lf.GetFirstReading(out value, out date, true);
            do
            {
                if (value != LoggingFunction.NO_VALUE)
                {
                    list.Add(new ValuePair { Date = date, Value = value, LoggingFunction = lf });
                }
            } while (lf.GetNextReading(out value, out date));

            return list;
        }

        private static void WriteToStream(Stream stream, Encoding encoding, IEnumerable<ValuePair> values)
        {
            var dtformat = CultureInfo.InvariantCulture.DateTimeFormat;
            var nformat = CultureInfo.InvariantCulture.NumberFormat;

            // The writer is never disposed here, so the stream stays open for the caller, and the
            // Flush calls push the buffered text into it.
            var sw = new StreamWriter(stream, encoding);
            sw.WriteLine("[Data]");
            sw.WriteLine(string.Format("\"Tagname({0})\",TimeStamp, Value", values.First().LoggingFunction.SiteName));
            sw.Flush();
            foreach (var value in values)
            {
                // Invariant "g" gives month/day/year with hours and minutes and no seconds.
                // Numbers use a dot, so 12.5 is written as "12.5". The tag is the site name, a
                // hyphen and the lower-cased type description.
                sw.WriteLine(string.Format("\"{0}-{1}\",{2}, {3}",
                    value.LoggingFunction.SiteName, value.LoggingFunction.Type.Description.ToLower(), value.Date.ToString("g", dtformat), value.Value.ToString(nformat)));
                sw.Flush();
            }
            sw.Flush();
        }
    }
}
