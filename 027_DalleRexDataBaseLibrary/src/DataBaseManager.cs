using System;
using System.Collections;
using DalleRex.CommonData;

namespace DalleRex.DataBaseLibrary
{
	/// <summary>
	/// Look-ups over the object tree of a database.
	/// </summary>
	public class DataBaseManager
	{
		//----------------------------------------------------------------
		private DataBase m_objDataBase;

		//----------------------------------------------------------------
		public DataBaseManager(DataBase a_objDataBase)
		{
			m_objDataBase = a_objDataBase;
		}

		//----------------------------------------------------------------
		/// <summary>
		/// The object of that name and kind below the parent (the root when null): only among its children when
		/// a_bDirectChildOnly is set. Null when there is none. A site holds its logger (its configuration, phone number
		/// and family) and the logger's channels are the site's logging functions, so a logger is looked up as its site
		/// and a channel as its logging function.
		/// </summary>
		public PWObject FindObject(string a_sName, ObjectType a_eType, PWObject a_objParent, bool a_bDirectChildOnly)
		{
			PWObject objParent = a_objParent == null ? m_objDataBase.RootPWObject : a_objParent;
			ObjectType eType = a_eType == ObjectType.Logger ? ObjectType.Site : a_eType == ObjectType.Channel ? ObjectType.LoggingFunction : a_eType;
			foreach (PWObject objChild in objParent.Children)
			{
				if (objChild.DataObjectType == eType && string.Equals(objChild.Name, a_sName, StringComparison.OrdinalIgnoreCase))
				{
					return objChild;
				}
			}
			if (!a_bDirectChildOnly)
			{
				foreach (PWObject objChild in objParent.Children)
				{
					PWObject objFound = FindObject(a_sName, a_eType, objChild, false);
					if (objFound != null)
					{
						return objFound;
					}
				}
			}
			return null;
		}

		//----------------------------------------------------------------
		public bool ObjectExists(string a_sName, ObjectType a_eType, object a_objParent)
		{
			return FindObject(a_sName, a_eType, a_objParent as PWObject, false) != null;
		}

		//----------------------------------------------------------------
		/// <summary>The sites (PWObject) whose phone number is the number, written locally or internationally.</summary>
		public ArrayList LookUpPhoneNumberSites(string a_sPhoneNumber)
		{
			string sNumber = SignificantDigits(a_sPhoneNumber);
			return FindSites(delegate(PWObject objSite)
			{
				string sSiteNumber = SignificantDigits(objSite.PhoneNumber);
				return sNumber.Length > 0 && sSiteNumber.Length > 0 && (sSiteNumber.EndsWith(sNumber) || sNumber.EndsWith(sSiteNumber));
			});
		}

		//----------------------------------------------------------------
		/// <summary>The sites (PWObject) of the logger family.</summary>
		public ArrayList LookUpFamilySites(string a_sLoggerFamily)
		{
			return FindSites(delegate(PWObject objSite) { return string.Equals(objSite.LoggerFamily, a_sLoggerFamily, StringComparison.OrdinalIgnoreCase); });
		}

		//----------------------------------------------------------------
		private ArrayList FindSites(Predicate<PWObject> a_objMatch)
		{
			ArrayList objSites = new ArrayList();
			m_objDataBase.RootPWObject.RecurseObjects(delegate(PWObject objObject, object objData)
			{
				if (objObject.IsSite() && a_objMatch(objObject))
				{
					objSites.Add(objObject);
				}
				return null;
			}, null);
			return objSites;
		}

		//----------------------------------------------------------------
		/// <summary>The digits of the number without its leading zeros (so 07700... and +447700... share an ending).</summary>
		private static string SignificantDigits(string a_sPhoneNumber)
		{
			System.Text.StringBuilder objDigits = new System.Text.StringBuilder();
			foreach (char c in a_sPhoneNumber == null ? "" : a_sPhoneNumber)
			{
				if (char.IsDigit(c))
				{
					objDigits.Append(c);
				}
			}
			return objDigits.ToString().TrimStart('0');
		}
	}
}
