using System;
using DalleRex.CommonData;

namespace DalleRex.DataBaseLibrary
{
	/// <summary>
	/// The state of one export, handed through PWObject.RecurseObjects to each exported object.
	/// </summary>
	public class ExportInfo
	{
		public int SuccessfulExportCount;
		public DateTime StartTime;
		public DateTime FinishTime;
		public DataBase Database;
		public PWObject currentPWObject;
	}
}
