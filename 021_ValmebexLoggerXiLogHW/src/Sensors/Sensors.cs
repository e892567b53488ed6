/*
 * Abstract collection of Sensor objects kept in an ordered list plus two hashtables keyed by Index
 * and by Name, filled by derived classes through Add.
 */
using System;
using System.Collections;

namespace Valmebex.Logger.XiLog.HW.Sensors
{
	public abstract class Sensors : IEnumerable
	{
		protected ArrayList m_Sensors = new ArrayList();

		private Hashtable m_LookUp = new Hashtable();
		private Hashtable m_LookUpName = new Hashtable();
		
		#region Constructor / Destructor

		public Sensors()
		{
		}

		#endregion

		#region Sort

		/// <summary>
		/// Exchange sort in place by Name using culture-aware string.Compare; entries that are not
		/// Sensor take part in no comparison.
		/// </summary>
		protected void Sort(ArrayList sensors)
		{
			for (int i = 0 ; i < sensors.Count ; i++)
			{
				for (int j = (i + 1) ; j < sensors.Count ; j++)
				{
					Sensor sensor1 = sensors[i] as Sensor;
					Sensor sensor2 = sensors[j] as Sensor;

					if ((sensor1 != null) && (sensor2 != null))
					{
						if (string.Compare(sensor1.Name, sensor2.Name) > 0)
						{
							sensors[i] = sensor2;
							sensors[j] = sensor1;
						}
					}
				}
			}
		}

		#endregion

		#region Add

		protected void Add(Sensor sensor)
		{
			m_Sensors.Add(sensor);
			// A repeated Index or Name overwrites the earlier lookup entry, while the list keeps
			// both sensors.
			m_LookUp[sensor.Index] = sensor;
			m_LookUpName[sensor.Name] = sensor;
		}

		#endregion

		#region Get

		/// <summary>
		/// The index here is a list position, not Sensor.Index: after sorting, Get(0) returns the
		/// alphabetically first entry, and an out-of-range index gives null.
		/// </summary>
		protected Sensor Get(int index)
		{
			if ((index >= 0) && (index < m_Sensors.Count))
				return (Sensor) m_Sensors[index];
			else
				return null;
		}

		#endregion

		#region LookUp

		public virtual Sensor LookUp(int index) 
		{
			object sensor = m_LookUp[index];

			if (sensor != null)
				return (Sensor) sensor;
			else
				return null;
		}

		public Sensor LookUp(string name)
		{
			object sensor = m_LookUpName[name];

			if (sensor != null)
				return (Sensor) sensor;
			else
				return null;
		}

		#endregion

		#region GetEnumerator

		//
		// IEnumerable
		//

		IEnumerator IEnumerable.GetEnumerator()
		{
			return new Valmebex.Logger.XiLog.HW.Utilities.Enumerator(m_Sensors);
		}

		#endregion
	}
}
