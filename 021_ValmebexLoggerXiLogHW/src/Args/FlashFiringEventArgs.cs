/*
 * Reads up to eight integer values from a flash firing response into a fixed array, in parameter
 * order.
 */
using System;
using Valmebex.Logger;
using Valmebex.Logger.Text;

namespace Valmebex.Logger.XiLog.HW.Args
{
	/// <summary>
	/// Summary description for FlashFiringEventArgs.
	/// </summary>
	public class FlashFiringEventArgs: TextLoggerResponseEventArgs,ILoggerResponseEventArgs 
	{
		#region Member Variables
		/// <summary>
		/// The array is created once for each instance and Clear does nothing, so positions that a
		/// shorter response does not fill keep their earlier values.
		/// </summary>
		private int[] intValues=new int[8];
		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public FlashFiringEventArgs():base(null)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="obj"></param>
		public FlashFiringEventArgs(TextLoggerResponseEventArgs obj):base(obj)
		{
		}
		#endregion

		#region Properties

		/// <summary>
		/// Returns the internal array itself, so changes made by a caller show up in this object.
		/// </summary>
		public int[] Values{get{return intValues;}}
		#endregion

		#region ILoggerResponseEventArgs Members

		void ILoggerResponseEventArgs.Clear()
		{
		}


		bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger)
		{
			bool rValue = true;
			TextLoggerResponseEventArgs eArgs = objLoggerResponseEventArgs as TextLoggerResponseEventArgs;
			try
			{
				int i=0;
				// Each parameter goes to the next position starting from 0. Any conversion or
				// indexing exception is rethrown with the raw response text appended to its
				// message.
				foreach(string param in eArgs.Parameters)
				{
					intValues[i]=Convert.ToInt32(param);
					i++;
				}
			}
			catch(Exception e)
			{
				rValue = false;
				throw new Exception(e.Message+"\r\n"+eArgs.TextResponse);
			}
			return rValue;
		}
		#endregion
	}
}
