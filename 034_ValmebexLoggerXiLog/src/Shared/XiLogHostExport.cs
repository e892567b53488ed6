using System;
using System.Collections.Generic;
using System.IO;
using DalleRex.CommonData;
using Valmebex.WINSFormat;

namespace Valmebex.Logger.XiLog.Shared
{
	/// <summary>
	/// A site's data as the XiLog host exports it: one channel per logger channel and period.
	/// </summary>
	public class XiLogExportSiteData
	{
		//----------------------------------------------------------------
		public string Name = "";
		public string Notes = "";
		public List<XiLogExportChannelData> Channels = new List<XiLogExportChannelData>();
	}

	/// <summary>
	/// One channel of an export: the readings of its logging function (Average) from Start to Finish, and the
	/// function of its totals at the end of each period (Total; null when there is none).
	/// </summary>
	public class XiLogExportChannelData
	{
		//----------------------------------------------------------------
		private DateTime m_dtStart;
		private DateTime m_dtFinish;

		public LoggingFunction Average;
		public LoggingFunction Total;
		public LoggingFunctionEnum Type;
		/// <summary>Whether the start time is written with its seconds.</summary>
		public bool DetailedTime;
		/// <summary>The logger channel: "A" (analogue) or "D" (digital) and its number ("A2").</summary>
		public string Channel = "";

		//----------------------------------------------------------------
		public XiLogExportChannelData(DateTime a_dtStart, DateTime a_dtFinish)
		{
			m_dtStart = a_dtStart;
			m_dtFinish = a_dtFinish;
		}

		//----------------------------------------------------------------
		public DateTime Start
		{
			get { return m_dtStart; }
		}

		//----------------------------------------------------------------
		public DateTime Finish
		{
			get { return m_dtFinish; }
		}
	}

	/// <summary>
	/// Exports of the XiLog host.
	/// </summary>
	public class XiLogHostExport
	{
		//----------------------------------------------------------------
		/// <summary>
		/// Writes each channel of the site as a WINS file of the XiLog host's layout into the folder, named
		/// "SITE_CHANNEL_yyyyMMdd_HHmm.prn" by the channel's start; a file that is there already is kept. False when
		/// a file could not be written.
		/// </summary>
		public static bool ExportWINS(string a_sSource, XiLogExportSiteData a_objSiteData, string a_sPath)
		{
			bool bAllWritten = true;
			foreach (XiLogExportChannelData objChannelData in a_objSiteData.Channels)
			{
				try
				{
					WINSFile objFile = CreateFile(a_sSource, a_objSiteData, objChannelData);
					if (objFile == null)
					{
						continue;
					}
					Directory.CreateDirectory(a_sPath);
					string sFileName = string.Format("{0}_{1}_{2:yyyyMMdd_HHmm}.{3}", a_objSiteData.Name, objChannelData.Channel, objChannelData.Start, WINSFile.DEFAULT_EXTENSION);
					foreach (char c in Path.GetInvalidFileNameChars())
					{
						sFileName = sFileName.Replace(c, '_');
					}
					string sFile = Path.Combine(a_sPath, sFileName);
					bAllWritten &= File.Exists(sFile) || objFile.WriteFile(sFile);
				}
				catch (Exception)
				{
					bAllWritten = false;
				}
			}
			return bAllWritten;
		}

		//----------------------------------------------------------------
		/// <summary>The WINS file of the channel; null when it has no readings in its period.</summary>
		private static WINSFile CreateFile(string a_sSource, XiLogExportSiteData a_objSiteData, XiLogExportChannelData a_objChannelData)
		{
			LoggingFunction objAverage = a_objChannelData.Average;
			ChannelData objChannel = new ChannelData();
			objChannel.Name = a_objChannelData.Channel;
			objChannel.Type = a_objChannelData.Type;
			objChannel.Units = objAverage.DataUnits.DataUnitsEnum;
			double dReading;
			DateTime dtReading;
			DateTime dtFirst = DateTime.MinValue;
			bool bMore = objAverage.GetFirstReading(out dReading, out dtReading, a_objChannelData.Start, true);
			while (bMore && dtReading < a_objChannelData.Finish)
			{
				if (objChannel.DataReadings.Count == 0)
				{
					dtFirst = dtReading;
				}
				objChannel.DataReadings.Add(dReading);
				bMore = objAverage.GetNextReading(out dReading, out dtReading, a_objChannelData.Finish);
			}
			if (objChannel.DataReadings.Count == 0)
			{
				return null;
			}

			WINSFile objFile = new WINSFile(null);
			objFile.Flags = WINSFileDataFlags.Title | WINSFileDataFlags.Site | WINSFileDataFlags.Notes | WINSFileDataFlags.ChannelDesc | WINSFileDataFlags.TimeInfo | WINSFileDataFlags.XiLogHostFormat;
			objFile.Title = a_sSource;
			objFile.SiteName = a_objSiteData.Name;
			objFile.Notes = a_objSiteData.Notes;
			objFile.ChannelType = objAverage.Type.ToString(true);
			objFile.DataInterval = objAverage.DataInterval;
			objFile.DataIntervalUnits = LoggingFunction.GetMostAppropriateTimeUnitsDesc(objAverage.DataInterval);
			objFile.ReadingsStart = a_objChannelData.DetailedTime ? dtFirst : dtFirst.AddSeconds(-dtFirst.Second);
			if (a_objChannelData.Total != null && a_objChannelData.Total.GetReadingContaining(a_objChannelData.Finish, out objChannel.Total))
			{
				objChannel.TotalUnits = a_objChannelData.Total.DataUnits;
				objFile.Flags |= WINSFileDataFlags.FlowTotal;
			}
			objFile.Channels.Add(objChannel);
			return objFile;
		}
	}

	/// <summary>
	/// The texts of the XiLog host's shared code.
	/// </summary>
	public class Resources
	{
		//----------------------------------------------------------------
		/// <summary>"The WINS export of site {0} to {1} failed."</summary>
		public static string String_Error_WINSExportFailed
		{
			get { return "The WINS export of site {0} to {1} failed."; }
		}
	}
}
