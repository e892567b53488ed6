using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using DalleRex.CommonData;

namespace DalleRex.PlugIn
{
	/// <summary>What an export does with a file of the same name.</summary>
	public enum FileAction
	{
		CreateNew = 0,
		Append,
		Delete
	}

	/// <summary>
	/// An import and export file format. The host lists these in its Export, hands them the output folder the user
	/// picks, keeps their settings (GetSettings/SaveSettings) and calls ExportObject on the selected object.
	/// </summary>
	public interface IPlugInFileFormat
	{
		Encoding TextEncoding { get; set; }
		string FormatID { get; }
		string DisplayName { get; }
		string[] FileExtensions { get; }
		string FileTypeDescription { get; }
		string OutputPath { get; set; }
		ObjectType SupportedObjectTypes { get; }
		bool ImportSupport { get; }
		bool ExportSupport { get; }
		bool EnableAdvancedExportOptions { get; }
		bool EnableMinuteOfDayExportOption { get; }
		bool EnableSelectedLocationExportOption { get; }
		bool EnableFrequencyExportOption { get; }
		FileAction FileActionProperty { get; set; }
		bool CanExportAll { get; }
		bool UseTimer { get; }
		/// <summary>The time of day of the timed export, or empty.</summary>
		string ExportTime { get; }

		void GetSettings(XmlElement a_objElement);
		void SaveSettings(XmlElement a_objElement);
		DialogResult ShowAdvancedExportOptions(IWin32Window a_objOwner, bool a_bAutoExport);
		LoggingFunction[] ImportFile(string a_sFilename);
		bool CanExport(PWObject a_objPWObject);
		void ExportAll(PWObject a_objPWRoot, IPlugBI a_objExportPlugIn);
		/// <summary>Exports the object and its children; the number of files written.</summary>
		int ExportObject(PWObject a_objPWObject, IPlugBI a_objExportPlugIn);
		/// <summary>Exports new data of a logging function (auto export).</summary>
		void ExportObject(LoggingFunction a_objExisting, LoggingFunction a_objNew, object a_objData);
		void ExportObject(EventData a_objEventData, object a_objData);
		void CheckAutoExportDates(DateTime a_dtOriginalStartTime, PWObject a_objPWObject);
	}
}
