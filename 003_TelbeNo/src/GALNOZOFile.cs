/*
 * Reads and writes a comma-separated log. Load takes site name, extra information and timestamp
 * from the file name, makes one channel per header column, then adds each data row's values to
 * those channels by timestamp. Load never clears Channels, so loading twice appends new channels
 * after the old ones. ToStream writes non-null channels in ID order with one row per distinct
 * timestamp. Save writes that output to a .tmp file and then moves it onto the target name, which
 * GetFileName can build from the settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;
using System.IO;
using System.Globalization;

namespace TelbeNo
{
    public class GALNOZOFile
    {
        /// <summary>
        /// Fourteen digits, year to second, used both to build names and to read the datetime group
        /// of a parsed name.
        /// </summary>
        private const string FILENAME_DATETIME_FORMAT = "yyyyMMddHHmmss";

        /// <summary>
        /// Rows are read in this format first and in the long one next; ToStream writes whichever
        /// one its timestamps need.
        /// </summary>
        private const string VALUE_DATETIME_FORMAT = "dd/MM/yyyy HH:mm";

        private const string VALUE_DATETIME_LONGFORMAT = "dd/MM/yyyy HH:mm:ss";

        /// <summary>
        /// The (?x) mode ignores the layout whitespace and allows the # comments. An optional
        /// 14-digit time and an optional dot come first, then the site name up to the first
        /// underscore, optional info, and a dot with the extension. "SiteA_north.csv" gives site
        /// "SiteA" and info "north"; "Site_A_north.csv" gives site "Site" and info "A_north".
        /// </summary>
        private const string FILENAME_PARSE_REGEX = "(?x)(?:(?<datetime>\r\n\\d{4}\r\n(?!00)(?:0[0-9]|1[0-2]) #limits to 12 or less\r\n(?!00)(?:[0-2][0-9]|3[0-1]) #limits to 31 or less\r\n(?:[0-1][0-9]|2[0-3]) #limits to < 24\r\n(?:[0-5][0-9]) #limits to < 60\r\n(?:[0-5][0-9]) #limits to < 60\r\n)?\\.?(?<sitename>.+?)(?:_(?<info>.*?))?)\r\n\\.(?<extension>\\w+)?$";

        public DateTime TimeStamp { get; set; }

        public string SiteName { get; set; }

        public List<GALNOZOChannel> Channels { get; set; }

        public string ExtraInformation { get; set; }

        public GALNOZOFile()
        {
            Channels = new List<GALNOZOChannel>();
        }

        public void Load(FileInfo info)
        {
            using (var stream = info.OpenRead())
            {
                Load(stream);
            }
        }

        public void Load(string filePath)
        {
            using (var stream = new FileStream(filePath, FileMode.Open))
            {
                Load(stream);
            }
        }

        public void Load(FileStream stream)
        {
            Load(stream.Name, stream);
        }
        /// <summary>
        /// The caller owns source; the name serves only ParseFileName, so a stream from anywhere
        /// can be loaded under any name.
        /// </summary>
        public void Load(string name, Stream source)
        {
            ParseFileName(name);
            StreamReader reader = new StreamReader(source);
            
            // The first line must be the header. An empty stream makes ReadLine return null, and
            // the Split in ParseChannelHeaders then throws.
            string headline = reader.ReadLine();
            ParseChannelHeaders(headline);

            while (!reader.EndOfStream)
            {
                string datarow = reader.ReadLine();
                ParseValues(datarow);
            }

            // The reader is never disposed, so source stays open for the caller to close.
            reader.DiscardBufferedData();
        }

        public string GetFileName(DirectoryInfo outputDirectory, GALNOZOFormatPluginSettings settings)
        {
            return GetFileName(TimeStamp, SiteName, outputDirectory, settings, ExtraInformation);
        }
        /// <summary>
        /// With IsFilenameTimestamp the name is "time.site.csv"; without it, it is
        /// "site_extra.csv". Site "SiteA" and extra "north" give "SiteA_north.csv", and extraInfo
        /// is ignored in the timestamp form.
        /// </summary>
        public static string GetFileName(DateTime timeStamp, string siteName, DirectoryInfo outputDirectory, GALNOZOFormatPluginSettings settings, string extraInfo = "")
        {
            string fileFormat = settings.IsFilenameTimestamp ? "{0}.{1}.csv" : "{1}_{2}.csv";
            string fileName = String.Empty;
            DateTime dt = timeStamp;

            // The loop runs at least once, so a timestamped name is always at least one second
            // past timeStamp. If that name exists in outputDirectory it tries one second later,
            // and so on. Without timestamps the loop runs only once.
            do
            {
                dt = dt.AddSeconds(1);
                fileName = String.Format(fileFormat, dt.ToString(FILENAME_DATETIME_FORMAT, CultureInfo.InvariantCulture.DateTimeFormat), siteName, extraInfo);
            } while (settings.IsFilenameTimestamp && outputDirectory.GetFiles().Any(p => p.Name == fileName));

            return fileName;
        }

        private void ParseFileName(string fileName)
        {
            // Directories are removed so the regex sees only the bare file name.
            string path = Path.GetFileName(fileName);

            Regex myReg = new Regex(FILENAME_PARSE_REGEX);
            Match m = myReg.Match(path);

            if(m.Success)
            {
                SiteName = m.Groups["sitename"].Value;
                ExtraInformation = m.Groups["info"].Value;
                int i = 0;
                // Info that is only a number, such as "3" from "SiteA_3.csv", is cleared.
                if (Int32.TryParse(ExtraInformation, out i))
                {
                    //I don't want just int info
                    ExtraInformation = String.Empty;
                }

                DateTime dt;
                // A name with no leading time gives an empty group, the parse fails, and TimeStamp
                // keeps its value.
                if (DateTime.TryParseExact(m.Groups["datetime"].Value, FILENAME_DATETIME_FORMAT, CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.None, out dt))
                {
                    TimeStamp = dt;
                }
            }
        }

        private void ParseChannelHeaders(string channelHeader)
        {
            // Column 0 holds the row time, so channels start at column 1.
            string[] headers = channelHeader.Split(new Char[]{','});
            for (int i = 1; i < headers.Length; i++)
            {
                string nextHeader = headers[i];
                // A header that doesn't match still adds a null entry, which keeps Channels[i - 1]
                // in line with column i in ParseValues.
                GALNOZOChannel channel = ChannelFromHeader(nextHeader);
                Channels.Add(channel);
            }
        }

        private GALNOZOChannel ChannelFromHeader(string header)
        {
            // "Channel 2: [Flow] Inlet" gives ID 2, type "Flow" and name "Inlet"; the spaces
            // around the colon and after "]" are optional.
            Regex chanReg = new Regex("Channel\\ (?<id>[0-9]+?)\\ ?:\\ ?\\[(?<type>.+?)\\]\\ ?(?<name>.*)");
            Match m = chanReg.Match(header);
            if (m.Success)
            {
                GALNOZOChannel ret = new GALNOZOChannel();
                int i = 0;
                // If the digits don't fit an int, ID stays 0.
                Int32.TryParse(m.Groups["id"].Value, out i);
                ret.ID = i;
                ret.Name = m.Groups["name"].Value;
                ret.Type = m.Groups["type"].Value;

                return ret;
            }
            return null;
        }

        private void ParseValues(string valuesLine)
        {
            string[] values = valuesLine.Split(new Char[]{','});
            //Date and time
            bool validDateTime = true;
            DateTime dt;
            //Attempt to parse the timestamp as dd/MM/yyyy HH:mm
            if (!DateTime.TryParseExact(values[0], VALUE_DATETIME_FORMAT, CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.None, out dt))
            {
                //Failing that, attempt to parse as dd/MM/yyyy HH:mm:ss
                if (!DateTime.TryParseExact(values[0], VALUE_DATETIME_LONGFORMAT, CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.None, out dt))
                {
                    // A row whose first field fits neither format adds no values at all.
                    validDateTime = false;
                }
            }

            //If the datetime parsed
            //Iterate through each returned value
            if (validDateTime)
            {
                //Iterate through each channel and store the timestamp and value associated
                for (int i = 1; i < values.Length; i++)
                {
                    // float.TryParse uses the invariant culture, as ToStream writes, and going through float keeps about
                    // 7 significant digits. An empty or non-numeric cell stores nothing and is
                    // written back empty.
                    float flComplete = 0;
                    //Attempt to get the value as a float
                    if (float.TryParse(values[i], NumberStyles.Float, CultureInfo.InvariantCulture, out flComplete))
                    {
                        // Column i feeds channel i - 1. Columns past the last channel are dropped,
                        // and for a repeated timestamp the first value is kept.
                        int index = (i - 1);
                        //Check boundaries before indexing
                        if (index < Channels.Count)
                        {
                            //Retrieve the channel from the pregenerated channel list
                            GALNOZOChannel chan = Channels[index];
                            //Make sure chan isn't null
                            if (chan != null)
                            {
                                //Check if the dt already exists, otherwise Dictionary will throw an error
                                if (!chan.Values.ContainsKey(dt))
                                {
                                    //If valid add dt and the value to the channel timestamp list
                                    chan.Values.Add(dt, (double)flComplete);
                                }
                            }
                        }
                    }
                }
            }
        }

        public void ToStream(Stream destination)
        {
            StreamWriter sw = new StreamWriter(destination);

            //Build the first line of header
            StringBuilder buildValues = new StringBuilder();
            buildValues.Append("Datatime,");
            // This query is deferred and runs again at each foreach below. It drops null channels
            // and orders the rest by ID, so header and row cells stay in the same order.
            var chans = from chan in Channels
                        where chan != null
                        orderby chan.ID
                        select chan;

            foreach (var chan in chans)
            {
                buildValues.Append(String.Format("{0},", chan.Name));
            }
            // This removes the last comma. With no channels the header is just "Datatime".
            buildValues.Length--; //Decrement buildValues builder length by one
            sw.WriteLine(buildValues.ToString()); //Write the header values

            //Create the raw datarows
            var valTimes = (from chan in chans
                            from timestamp in chan.Values.Keys
                            select timestamp).Distinct();

            var activeChannelValueTimestamps = (from timestamp in valTimes orderby timestamp select timestamp).ToArray();

            bool requiresSecondPrec = false;
            // It checks the seconds part of each gap between neighbours. 10:00:00 to 10:00:30
            // gives -30, so the long format is used; 10:00 to 10:01 gives 0 and the short format
            // stays.
            if (activeChannelValueTimestamps.Count() > 1)
            {
                for (int i = 0; i < activeChannelValueTimestamps.Count() - 1; i++)
                {
                    DateTime curTimestamp = activeChannelValueTimestamps[i];
                    DateTime nextTimestamp = activeChannelValueTimestamps[i + 1];
                    if (curTimestamp.Subtract(nextTimestamp).Seconds != 0)
                    {
                        requiresSecondPrec = true;
                        break;
                    }
                }
            }


            StringBuilder rows = new StringBuilder();
            string finalFormat = requiresSecondPrec ? VALUE_DATETIME_LONGFORMAT : VALUE_DATETIME_FORMAT;
            foreach (var dt in activeChannelValueTimestamps)
            {
                rows.Append(dt.ToString(finalFormat, CultureInfo.InvariantCulture.DateTimeFormat));
                rows.Append(',');
                foreach (var chan in chans)
                {
                    // A channel with no value at this time leaves an empty cell between commas.
                    // The value format gives 3 as "3.0" and 1.234567 as "1.2346".
                    if (chan.Values.ContainsKey(dt))
                    {
                        //Write the real value
                        rows.Append(chan.Values[dt].ToString("0.0###", CultureInfo.InvariantCulture)); //append value
                    }
                    rows.Append(',');
                }
                // This drops the comma after the last channel's cell.
                rows.Length--;
                rows.AppendLine();
            }
            destination.Flush();
            sw.Write(rows.ToString());
            // Disposing the writer flushes the rows and also closes destination.
            sw.Dispose();
        }

        public void Save(DirectoryInfo dir, GALNOZOFormatPluginSettings settings)
        {
            // The name comes from GetFileName, so in timestamp mode it avoids any file already in
            // dir.
            Save(Path.Combine(dir.FullName, GetFileName(dir, settings)));
        }
        public void Save(string filePath)
        {
            // Both branches write the whole output to a .tmp path first, so the target name only
            // ever holds a finished file.
            if (!File.Exists(filePath))
            {
                //Create a temporary place to create files
                string tempFile = filePath.Replace(".csv", ".tmp");
                
                // FileMode.Create overwrites any .tmp left from an earlier attempt.
                using (var stream = new FileStream(tempFile, FileMode.Create))
                {
                    //Parse all the data into the file
                    ToStream(stream);
                }
                //Move the file into the final flight
                File.Move(tempFile, filePath);
            }
            else
            {
                //Create a temporary place to create files
                string tempFile = filePath.Replace(".csv", ".tmp");
                
                using (var stream = new FileStream(tempFile, FileMode.Create))
                {
                    //Parse all the data into the file
                    ToStream(stream);
                }
                // File.Move won't replace an existing file, so the old one is deleted first.
                File.Delete(filePath);
                File.Move(tempFile, filePath);
            }
        }
    }
}
