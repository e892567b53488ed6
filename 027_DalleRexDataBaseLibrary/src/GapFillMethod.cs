using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using DalleRex.CommonData;

namespace DalleRex.DataBaseLibrary
{
	/// <summary>
	/// How the gaps of a derived flow are filled: not at all, with zero, with a value the user gives, or with the
	/// readings copied from another date. Two methods are equal when they fill the same way.
	/// </summary>
	public class GapFillMethod
	{
		//----------------------------------------------------------------
		/// <summary>The ways of filling. USER_VALUE and COPY_FROM_DATE are the names the editor uses.</summary>
		public enum eType
		{
			eNone = 0,
			eZero,
			eFixed,
			eFromDate,

			USER_VALUE = eFixed,
			COPY_FROM_DATE = eFromDate,
		}

		//----------------------------------------------------------------
		public eType m_eType;
		/// <summary>The value gaps are filled with (eFixed).</summary>
		public double m_Value;
		/// <summary>The readings from m_FillFromDate to m_ToDate are filled from those at m_CopiedFromDate on (eFromDate).</summary>
		public DateTime m_FillFromDate = DateRange.GetMinDateTime();
		public DateTime m_ToDate = DateRange.GetMinDateTime();
		public DateTime m_CopiedFromDate = DateRange.GetMinDateTime();

		//----------------------------------------------------------------
		public GapFillMethod(eType a_eType)
		{
			m_eType = a_eType;
		}

		//----------------------------------------------------------------
		/// <summary>One method of each type, in the order of the types.</summary>
		public static ArrayList GetInstances()
		{
			ArrayList objInstances = new ArrayList();
			foreach (eType eMethod in new eType[] { eType.eNone, eType.eZero, eType.eFixed, eType.eFromDate })
			{
				objInstances.Add(new GapFillMethod(eMethod));
			}
			return objInstances;
		}

		//----------------------------------------------------------------
		public eType GetEType()
		{
			return m_eType;
		}

		//----------------------------------------------------------------
		/// <summary>The name of the method, as a list shows it.</summary>
		public string TypeString
		{
			get
			{
				switch (m_eType)
				{
					case eType.eZero: return "Fill with zero";
					case eType.eFixed: return "Fill with value";
					case eType.eFromDate: return "Copy from date";
				}
				return "No gap fill";
			}
		}

		//----------------------------------------------------------------
		public GapFillMethod Clone()
		{
			return (GapFillMethod)MemberwiseClone();
		}

		//----------------------------------------------------------------
		/// <summary>True when both fill the same way: same type, and the same value or dates where the type uses them.</summary>
		public bool IsEqualTo(GapFillMethod a_objOther)
		{
			return a_objOther != null && a_objOther.m_eType == m_eType
				&& (m_eType != eType.eFixed || a_objOther.m_Value == m_Value)
				&& (m_eType != eType.eFromDate || (a_objOther.m_FillFromDate == m_FillFromDate && a_objOther.m_ToDate == m_ToDate && a_objOther.m_CopiedFromDate == m_CopiedFromDate));
		}

		//----------------------------------------------------------------
		public override bool Equals(object a_objOther)
		{
			return IsEqualTo(a_objOther as GapFillMethod);
		}

		//----------------------------------------------------------------
		public override int GetHashCode()
		{
			return (int)m_eType;
		}

		//----------------------------------------------------------------
		public override string ToString()
		{
			return TypeString;
		}

		//----------------------------------------------------------------
		/// <summary>Writes the method as attributes of the element.</summary>
		public void Save(XmlElement a_objElement)
		{
			a_objElement.SetAttribute("Type", m_eType.ToString());
			a_objElement.SetAttribute("Value", m_Value.ToString("R", CultureInfo.InvariantCulture));
			a_objElement.SetAttribute("FillFrom", m_FillFromDate.ToString("s", CultureInfo.InvariantCulture));
			a_objElement.SetAttribute("To", m_ToDate.ToString("s", CultureInfo.InvariantCulture));
			a_objElement.SetAttribute("CopiedFrom", m_CopiedFromDate.ToString("s", CultureInfo.InvariantCulture));
		}

		//----------------------------------------------------------------
		/// <summary>The method written by Save.</summary>
		public static GapFillMethod Load(XmlElement a_objElement)
		{
			GapFillMethod objMethod = new GapFillMethod((eType)Enum.Parse(typeof(eType), a_objElement.GetAttribute("Type")));
			objMethod.m_Value = double.Parse(a_objElement.GetAttribute("Value"), CultureInfo.InvariantCulture);
			objMethod.m_FillFromDate = DateTime.Parse(a_objElement.GetAttribute("FillFrom"), CultureInfo.InvariantCulture);
			objMethod.m_ToDate = DateTime.Parse(a_objElement.GetAttribute("To"), CultureInfo.InvariantCulture);
			objMethod.m_CopiedFromDate = DateTime.Parse(a_objElement.GetAttribute("CopiedFrom"), CultureInfo.InvariantCulture);
			return objMethod;
		}
	}
}
