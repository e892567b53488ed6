/*
 * Declares the supporting types for reading WINS files: a delegate that hands back a site ID by
 * reference for a given logging function, an exception type that import code throws for file-level
 * failures, and ChannelData, which holds one parsed channel with its readings and optional summary
 * values. ChannelDataFlags records which of those optional values a channel carries.
 */
using System;
using System.Collections;

namespace Valmebex.WINSFormat
{
	public delegate void GetSiteID(ref string siteID, DalleRex.CommonData.LoggingFunction lf);

	public class ImportWINSException : ApplicationException
	{
		public ImportWINSException (string strMessage) : base (strMessage)
		{
		}

		public ImportWINSException (string strMessage, Exception innerException) : base (strMessage, innerException)
		{
		}
	}

	public class ChannelData
	{
		/// <summary>
		/// Bit set from ChannelDataFlags; the importer checks the Maximum, Minimum and Total bits
		/// to decide which extra logging functions to create.
		/// </summary>
		public ChannelDataFlags Flags;
		public string Name = "";
		public int Number = 1;
		public DalleRex.CommonData.LoggingFunctionEnum Type = DalleRex.CommonData.LoggingFunctionEnum.Storage;
		public DalleRex.CommonData.DataUnitsEnum Units = DalleRex.CommonData.DataUnitsEnum.phUnits;
		/// <summary>
		/// Summary values default to the NO_VALUE marker until a file supplies them.
		/// </summary>
		public double Min = DalleRex.CommonData.LoggingFunction.NO_VALUE;
		public DalleRex.CommonData.DataUnitsType MinUnits = new DalleRex.CommonData.DataUnitsType();
		public double Max = DalleRex.CommonData.LoggingFunction.NO_VALUE;
		public DalleRex.CommonData.DataUnitsType MaxUnits = new DalleRex.CommonData.DataUnitsType();
		public double Total = DalleRex.CommonData.LoggingFunction.NO_VALUE;
		public DalleRex.CommonData.DataUnitsType TotalUnits = new DalleRex.CommonData.DataUnitsType();
		public double Calibration = DalleRex.CommonData.LoggingFunction.NO_VALUE;
		public string CalibrationDesc = "";
		public ArrayList DataReadings = new ArrayList();
	}

	[Flags]
	public enum ChannelDataFlags : int
	{
		Calibration = 1,
		Minimum = 2,
		Maximum = 4,
		Total = 8
	}
}
