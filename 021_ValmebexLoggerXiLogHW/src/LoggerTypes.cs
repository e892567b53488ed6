/*
 * Builds one LoggerType for every LoggerTypeEnum value, Unknown included, in declaration order,
 * and exposes them for enumeration or as an array.
 */
using System;
using System.Collections;
using Valmebex.Logger.XiLog.HW.Utilities;

namespace Valmebex.Logger.XiLog.HW
{
	public class LoggerTypes:IEnumerable
	{
		public LoggerTypes()
		{
			foreach(LoggerType.LoggerTypeEnum type in Enum.GetValues(typeof(LoggerType.LoggerTypeEnum)))
			{
				this.m_LoggerTypes.Add(new LoggerType(type));
			}
		}

		ArrayList m_LoggerTypes = new ArrayList();

		public IEnumerator	GetEnumerator()
		{
			return new Enumerator(this.m_LoggerTypes);
		}
		
		public LoggerType[]	XiLogTypes
		{
			get
			{
				// ToArray returns a new array on each call, so replacing its elements does not
				// alter this list.
				return (LoggerType[])this.m_LoggerTypes.ToArray(typeof(LoggerType));
			}
		}
	}
}
