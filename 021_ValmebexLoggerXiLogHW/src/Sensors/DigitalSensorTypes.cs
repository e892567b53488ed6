using System;
using System.Collections;
using LIB = Valmebex.Logger.XiLog.HW.Sensors;

namespace Valmebex.Logger.XiLog.HW.Sensors
{
	/// <summary>
	/// List of one DigitalSensorType per DigitalType value, in enum value order.
	/// </summary>
	public class DigitalSensorTypes: IEnumerable
	{

		private ArrayList m_SensorsTypes = new ArrayList();
		

		public DigitalSensorTypes()
		{

			foreach(LIB.DigitalSensorType.DigitalType type in Enum.GetValues(
				typeof (LIB.DigitalSensorType.DigitalType)) )
			{
				LIB.DigitalSensorType st;
				// Types 9 and 10 are the only rain types; GetRainTypes depends on this flag.
				if(type == LIB.DigitalSensorType.DigitalType.SENSOR_TYPE_9 || type == LIB.DigitalSensorType.DigitalType.SENSOR_TYPE_10)
					st = new LIB.DigitalSensorType(type,true);
				else   st = new LIB.DigitalSensorType(type);

				if (st != null)
					m_SensorsTypes.Add(st);
			}
		}

		/// <summary>
		/// return the digital sensor type for a given sensor type.
		/// </summary>
		/// <param name="type"> type of sensor</param>
		/// <returns></returns>
		public static LIB.DigitalSensorType LookUp(LIB.DigitalSensorType.DigitalType type)
		{
			// A new list is built on every call, so each match is a fresh object, not shared with
			// other callers. Returns null for a value that is not in the enum.
			foreach(LIB.DigitalSensorType st in new DigitalSensorTypes())
			{
				if (st.SensorType == type)
					return st;
			}

			return null;
		}

		/// <summary>
		/// return the digital sensor type for a given sensor type.
		/// </summary>
		/// <param name="type"> type of sensor</param>
		/// <returns></returns>
		public static LIB.DigitalSensorType LookUp(int type)
		{
			// Matches the numeric enum value, for example 8 gives SENSOR_TYPE_8. Unlisted values
			// such as 5 return null.
			foreach(LIB.DigitalSensorType st in new DigitalSensorTypes())
			{
				if (st.Value()== type)
					return st;
			}

			return null;
		}

		/// <summary>
		/// return the digital sensor type for a given sensor type.
		/// </summary>
		/// <param name="type"> type of sensor</param>
		/// <returns></returns>
		public static LIB.DigitalSensorType LookUp(string type)
		{
			// Matches the raw, case-sensitive enum name, for example "SENSOR_TYPE_2", not the
			// localised text from ToString.
			foreach(LIB.DigitalSensorType st in new DigitalSensorTypes())
			{
				if (st.SensorType.ToString() == type)
					return st;
			}

			return null;
		}

		#region GetEnumerator
		//
		// IEnumerable
		//

		IEnumerator IEnumerable.GetEnumerator()
		{
			return new Valmebex.Logger.XiLog.HW.Utilities.Enumerator(m_SensorsTypes);
		}

		#endregion

		/// <summary>
		/// return list of Rain digital sensor types.
		/// </summary>
		/// <returns></returns>
		public static LIB.DigitalSensorType[] GetRainTypes()
		{
			ArrayList types = new ArrayList();

			foreach(LIB.DigitalSensorType st in new DigitalSensorTypes())
			{
				if (st.IsRainType)
					types.Add(st);
			}

			LIB.DigitalSensorType[] ary = new LIB.DigitalSensorType[types.Count];

			for(int i=0; i < ary.Length ; i++)
			{
				ary[i] = (LIB.DigitalSensorType)types[i];
			}

			return ary;
		}
	}
}
