/*
 * Builds a fixed catalogue of `DataUnit` objects, one for each supported unit, and answers lookups
 * against it. Every static lookup constructs a fresh `DataUnits` and walks it through the
 * hand-written `Enumerator`, so no state is shared between calls. Each lookup returns the first
 * match in the constructor's order. `GetDataUnits` overloads return arrays: the whole catalogue,
 * units for an explicit list of enum values, or the subset allowed for a logging function. The
 * logging-function overload builds its subset by calling the enum-list overload.
 */
using System;
using System.Collections;
using DalleRex.CommonData;

namespace Valmebex.Logger.XiLog.HW.Utilities
{
	/// <summary>
	/// This is an subclass of DataUnitsType which holds Hardware-specific Datalogger
	/// information.
	/// <seealso cref="DataUnitsType">DataUnitsType class</seealso>
	/// </summary>
	public class DataUnit : DataUnitsType 
	{
		/// <summary>
		/// A unit built without an argument is the Mdb unit.
		/// </summary>
		public DataUnit() : this(DataUnitsEnum.Mdb){}
		public DataUnit(DataUnitsEnum e) : base(e){}
		public string FullName
		{
			// A unit whose Description is D and ShortDescription is S gives "D (S)".
			get {return string.Format("{0} ({1})",Description,ShortDescription);}
		}
	}

	/// <summary>
	/// Holds the set of data units supported by the logger.
	/// </summary>
	public class DataUnits : IEnumerable
	{
		/// <summary>
		/// Insertion order here is the order every enumeration and lookup sees.
		/// </summary>
		private ArrayList m_objUnits = new ArrayList();

		//----------------------------------------------------------------
		public DataUnits()
		{
			// Order matters: `LookUpInUnits` returns the first substring match, and
			// `GetDataUnits()` returns the units in this sequence.
			m_objUnits.Add(new DataUnit(DataUnitsEnum.Null));
			m_objUnits.Add(new DataUnit(DataUnitsEnum.Mdb));
			m_objUnits.Add(new DataUnit(DataUnitsEnum.MVolts));
			m_objUnits.Add(new DataUnit(DataUnitsEnum.Volts));
			m_objUnits.Add(new DataUnit(DataUnitsEnum.mA));
			m_objUnits.Add(new DataUnit(DataUnitsEnum.Percent));
			m_objUnits.Add(new DataUnit(DataUnitsEnum.K));
			m_objUnits.Add(new DataUnit(DataUnitsEnum.DegC));
			m_objUnits.Add(new DataUnit(DataUnitsEnum.Psig));
			m_objUnits.Add(new DataUnit(DataUnitsEnum.InHg));
			m_objUnits.Add(new DataUnit(DataUnitsEnum.RH));
			m_objUnits.Add(new DataUnit(DataUnitsEnum.M3));
			m_objUnits.Add(new DataUnit(DataUnitsEnum.M3PerDay));
			m_objUnits.Add(new DataUnit(DataUnitsEnum.Flow));
			m_objUnits.Add(new DataUnit(DataUnitsEnum.LitresPerSec));
			m_objUnits.Add(new DataUnit(DataUnitsEnum.GallonsPerMin));
			m_objUnits.Add(new DataUnit(DataUnitsEnum.TotalFlow));
			m_objUnits.Add(new DataUnit(DataUnitsEnum.M));
			m_objUnits.Add(new DataUnit(DataUnitsEnum.MmHg));
			m_objUnits.Add(new DataUnit(DataUnitsEnum.Stamp));
			m_objUnits.Add(new DataUnit(DataUnitsEnum.Distance));
			m_objUnits.Add(new DataUnit(DataUnitsEnum.Lperday));
		}
		//----------------------------------------------------------------
		public static DataUnit LookUpInUnits(string shortDescription)
		{
			// Matches when the unit's short description occurs anywhere inside the argument, not
			// only when the two are equal. If one unit's short description is contained in a later
			// one's, the earlier unit wins. A null argument makes `IndexOf` throw; no match
			// returns null.
			foreach (DataUnit u in new DataUnits())
			{
				if (shortDescription.IndexOf(u.ShortDescription)>=0)
					return u;
			}
			return null;
		}

		//----------------------------------------------------------------
		public static DataUnit LookUp(string shortDescription)
		{
			foreach (DataUnit u in new DataUnits())
			{
				// Exact, case-sensitive comparison; no match returns null.
				if (u.ShortDescription == shortDescription)
					return u;
			}
			return null;
		}

		//----------------------------------------------------------------
		public static DataUnit LookUp(int index)
		{
			foreach (DataUnit u in new DataUnits())
			{
				// Compares against the `Index` inherited from `DataUnitsType`; no match returns
				// null.
				if (u.Index == index)
					return u;
			}
			return null;		
		}

		//----------------------------------------------------------------------------
		public static DataUnit LookUp(DataUnitsEnum e)
		{
			foreach (DataUnit u in new DataUnits())
			{
				if (u.DataUnitsEnum == e)
					return u;
			}
			// Unlike the other lookups, a miss yields a new Null unit instead of null, so callers
			// get an object back.
			return new DataUnit(DataUnitsEnum.Null);
		}

		//----------------------------------------------------------------------------
		public static DataUnit[] GetDataUnits()
		{
			//Extract DataUnits from this as an array
			DataUnits unit = new DataUnits();
			// Copies the catalogue into an array in constructor order.
			DataUnit[] retval =  new DataUnit[unit.m_objUnits.Count];
			for(int i=0; i<retval.Length; i++)
			{
				if (unit.m_objUnits[i] != null)
					retval[i]= (DataUnit)unit.m_objUnits[i];
			}
			return retval;
		}	

		//----------------------------------------------------------------------------
		public static DataUnit[] GetDataUnits(DataUnitsEnum[] eUnits)
		{
			// A null array throws with a localised message; an empty array gives an empty result.
			if (eUnits==null)
				throw new Exception(XiLogRes.GetResourceString("srNoDataUnitsSupplied"));
			
			// One catalogue serves every requested value. The result keeps the input's order and
			// any duplicates, so {K, K} yields two references to the same K unit.
			DataUnits all = new DataUnits();
			DataUnit[] retval =  new DataUnit[eUnits.Length];
			for(int i=0; i<retval.Length; i++)
			{
				DataUnit found = null;
				foreach (DataUnit u in all)
				{
					if (u.DataUnitsEnum==eUnits[i])
					{
						found = u;
						break;
					}
				}
				if (found == null)
					throw new Exception(XiLogRes.GetResourceString("srUnableToFindDataUnit")+eUnits[i].ToString());
				retval[i] = found;
			}
			return retval;
		}

		//----------------------------------------------------------------------------
		public static DataUnit[] GetDataUnits(LoggingFunctionEnum channelDescription)
		{
			// Maps each logging function to the units it may use, in the listed order; for
			// example, Pressure returns Psig then InHg.
			switch(channelDescription)
			{
				case LoggingFunctionEnum.Battery:
					return GetDataUnits(new DataUnitsEnum[] {DataUnitsEnum.Mdb,DataUnitsEnum.MVolts,DataUnitsEnum.Volts});
				case LoggingFunctionEnum.GeneralPurpose:
					return GetDataUnits(new DataUnitsEnum[] {DataUnitsEnum.mA,DataUnitsEnum.Percent,DataUnitsEnum.K,DataUnitsEnum.DegC});
				case LoggingFunctionEnum.TemperatureKelvin:
				case LoggingFunctionEnum.GeneralPurposeTemperature:
					return GetDataUnits(new DataUnitsEnum[] {DataUnitsEnum.K,DataUnitsEnum.DegC});
				case LoggingFunctionEnum.Pressure:	
					return GetDataUnits(new DataUnitsEnum[] {DataUnitsEnum.Psig,DataUnitsEnum.InHg});
				case LoggingFunctionEnum.Humidity:
					return GetDataUnits(new DataUnitsEnum[] {DataUnitsEnum.RH});
				case LoggingFunctionEnum.FlowCubicMetres:
					return GetDataUnits(new DataUnitsEnum[] {DataUnitsEnum.M3});
				case LoggingFunctionEnum.FlowCubicMetresPerDay:
					return GetDataUnits(new DataUnitsEnum[] {DataUnitsEnum.M3PerDay});
				case LoggingFunctionEnum.Flow:	
					return GetDataUnits(new DataUnitsEnum[] {DataUnitsEnum.Flow,DataUnitsEnum.LitresPerSec,DataUnitsEnum.GallonsPerMin});
				case LoggingFunctionEnum.FlowTotalCufoot:	
					return GetDataUnits(new DataUnitsEnum[] {DataUnitsEnum.TotalFlow});
				case LoggingFunctionEnum.Distance:	
					return GetDataUnits(new DataUnitsEnum[] {DataUnitsEnum.Distance});
				case LoggingFunctionEnum.Vacuum:
					return GetDataUnits(new DataUnitsEnum[] {DataUnitsEnum.MmHg});
				case LoggingFunctionEnum.Event:
					// Event channels get only the Null unit.
					return GetDataUnits(new DataUnitsEnum[] {DataUnitsEnum.Null});
				case LoggingFunctionEnum.Moisture:
					return GetDataUnits(new DataUnitsEnum[] {DataUnitsEnum.RH});

				// Any function not listed above gets the full catalogue.
				default:
					return GetDataUnits();

			}
		}

		//----------------------------------------------------------------
		IEnumerator IEnumerable.GetEnumerator()
		{
			// The enumerator holds a reference to this instance's list rather than a copy.
			return new Enumerator(m_objUnits);
		}
	}

	/// <summary>
	/// A class for enumerating through a simple ArrayList
	/// </summary>
	public class Enumerator : IEnumerator
	{
		/// <summary>
		/// Starts at -1 so the first `MoveNext` moves to element 0.
		/// </summary>
		private int nIndex;
		private ArrayList m_Items;

		//----------------------------------------------------------------
		public Enumerator(ArrayList coll)
		{
			m_Items = coll;
			nIndex = -1;
		}
		
		//----------------------------------------------------------------
		public void Reset()
		{
			nIndex = -1;
		}
		
		//----------------------------------------------------------------
		public bool MoveNext()
		{
			nIndex++;
			// Each call advances even past the end, so after exhaustion `MoveNext` keeps returning
			// false.
			return nIndex < m_Items.Count;
		}
		
		//----------------------------------------------------------------
		public object Current
		{
			// Returns null before the first `MoveNext` or after the end, instead of throwing.
			get {return (nIndex>=0 && nIndex<m_Items.Count)?m_Items[nIndex]:null;}
		}
	}
}
