// Reads the readings of a logging function of a site from the program's database (the data folder of DalleRex.exe)
// and prints the points that the audit finds missing and zero, each passed on as a QueryPointEventArgs.
//   DataAuditExample.exe <data folder> <site> <logging function>
using System;
using System.Collections.Generic;
using System.IO;
using DalleRex.CommonData;
using DalleRex.DataAudit;
using DalleRex.DataBaseLibrary;

namespace DataAuditExample
{
	public static class Program
	{
		public static int Main(string[] a_sArgs)
		{
			// Fewer than three arguments prints the usage and exits with 2; the other failures
			// below exit with 1.
			if (a_sArgs.Length < 3)
			{
				Console.Error.WriteLine("usage: DataAuditExample <data folder> <site> <logging function>");
				return 2;
			}
			if (!Directory.Exists(a_sArgs[0]))
			{
				Console.Error.WriteLine("no data folder {0}", a_sArgs[0]);
				return 1;
			}
			DataBase objDataBase = new DataBase(a_sArgs[0]);
			PWObject objSite = objDataBase.FindSite(a_sArgs[1]);
			// When the site is not found, the logging function is not looked up, so a missing site
			// and a missing function both end in the same message below.
			LoggingFunction objFunction = objSite == null ? null : objDataBase.GetLoggedData(objDataBase.FindObject(a_sArgs[2], ObjectType.LoggingFunction, objSite, true));
			if (objFunction == null)
			{
				Console.Error.WriteLine("no logging function {0} at site {1}", a_sArgs[2], a_sArgs[1]);
				return 1;
			}

			// Every block's readings go into one list, each reading paired with its time by the
			// same index i.
			List<AuditObject> objReadings = new List<AuditObject>();
			foreach (LoggedDataBlock objBlock in objFunction.GetDataBlocks())
			{
				for (int i = 0; i < objBlock.DataReadings.Count; i++)
				{
					objReadings.Add(new AuditObject(objBlock.GetReading(i), objBlock.GetTime(i)));
				}
			}
			EventHandler<QueryPointEventArgs> objShow = delegate(object a_objSender, QueryPointEventArgs a_objPoint)
			{
				Console.WriteLine("  {0:dd/MM/yyyy HH:mm:ss}  {1}  {2}", a_objPoint.PointTime, a_objPoint.PointData, a_objPoint.SiteDetails);
			};
			// The two filters run separately over the whole list, so one reading can be counted
			// both as missing and as zero.
			List<AuditObject> objMissing = objReadings.FindAll(objReading => objReading.SortMissingData());
			List<AuditObject> objZero = objReadings.FindAll(objReading => objReading.SortZeroData());
			Console.WriteLine("{0} - {1}: {2} readings, {3} missing, {4} zero", objFunction.SiteName, objFunction.Name, objReadings.Count, objMissing.Count, objZero.Count);
			Console.WriteLine("missing:");
			// Each found reading is wrapped in a QueryPointEventArgs and passed to the handler,
			// with the logging function as sender.
			objMissing.ForEach(objReading => objShow(objFunction, new QueryPointEventArgs(objReading.Date, objReading.DataValue, objFunction.SiteName)));
			Console.WriteLine("zero:");
			objZero.ForEach(objReading => objShow(objFunction, new QueryPointEventArgs(objReading.Date, objReading.DataValue, objFunction.SiteName)));
			// The exit code is 0 whatever the audit finds.
			return 0;
		}
	}
}
