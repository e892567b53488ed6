using System;
using System.Collections.Generic;

namespace DalleRex.CommonData
{
	/// <summary>
	/// A node of the object tree kept by the database: a folder, a site, a logging function...
	/// Two instances are equal when they stand for the same node (same kind and path).
	/// </summary>
	public class PWObject : BasePWObject, IComparable
	{
		//----------------------------------------------------------------
		/// <summary>
		/// Called for each node that RecurseObjects visits; a non-null answer ends the walk and is returned.
		/// </summary>
		public delegate PWObject RecurseObjectsHandler(PWObject a_objPWObject, object a_objData);

		//----------------------------------------------------------------
		private PWObject m_objParent;
		private List<PWObject> m_objChildren = new List<PWObject>();
		private DateTime m_dtSelectedDataStart = DateTime.MinValue;
		private DateTime m_dtSelectedDataEnd = DateTime.MaxValue;
		private Dictionary<string, object> m_objCustomValues = new Dictionary<string, object>();

		//----------------------------------------------------------------
		public PWObject(string a_sName, ObjectType a_eDataObjectType)
			: base(a_sName, a_eDataObjectType)
		{
		}

		//----------------------------------------------------------------
		public PWObject Parent
		{
			get { return m_objParent; }
		}

		//----------------------------------------------------------------
		public List<PWObject> Children
		{
			get { return m_objChildren; }
		}

		//----------------------------------------------------------------
		/// <summary>The names from the top of the tree down to this node, joined by '\'.</summary>
		public string FullName
		{
			get { return m_objParent == null || m_objParent.DataObjectType == ObjectType.Root ? m_sName : m_objParent.FullName + "\\" + m_sName; }
		}

		//----------------------------------------------------------------
		/// <summary>The start of the data range the user selected (all data by default).</summary>
		public DateTime SelectedDataStart
		{
			get { return m_dtSelectedDataStart; }
			set { m_dtSelectedDataStart = value; }
		}

		//----------------------------------------------------------------
		public DateTime SelectedDataEnd
		{
			get { return m_dtSelectedDataEnd; }
			set { m_dtSelectedDataEnd = value; }
		}

		//----------------------------------------------------------------
		public Dictionary<string, object> CustomValues
		{
			get { return m_objCustomValues; }
		}

		//----------------------------------------------------------------
		public PWObject AddChild(PWObject a_objChild)
		{
			a_objChild.m_objParent = this;
			m_objChildren.Add(a_objChild);
			return a_objChild;
		}

		//----------------------------------------------------------------
		public void RemoveChild(PWObject a_objChild)
		{
			m_objChildren.Remove(a_objChild);
			a_objChild.m_objParent = null;
		}

		//----------------------------------------------------------------
		public bool IsSite()
		{
			return m_eDataObjectType == ObjectType.Site;
		}

		//----------------------------------------------------------------
		public bool IsLoggingFunction()
		{
			return m_eDataObjectType == ObjectType.LoggingFunction;
		}

		//----------------------------------------------------------------
		public bool IsDerivedSite
		{
			get { return m_eDataObjectType == ObjectType.DerivedSite; }
		}

		//----------------------------------------------------------------
		/// <summary>This node or its nearest ancestor of that kind, or null.</summary>
		public PWObject GetObjectOfType(ObjectType a_eType)
		{
			for (PWObject objNode = this; objNode != null; objNode = objNode.m_objParent)
			{
				if (objNode.DataObjectType == a_eType)
				{
					return objNode;
				}
			}
			return null;
		}

		//----------------------------------------------------------------
		/// <summary>The site (or derived site) this node belongs to, or null.</summary>
		public PWObject GetAssociatedSite()
		{
			for (PWObject objNode = this; objNode != null; objNode = objNode.m_objParent)
			{
				if (objNode.IsSite() || objNode.IsDerivedSite)
				{
					return objNode;
				}
			}
			return null;
		}

		//----------------------------------------------------------------
		/// <summary>
		/// Visits this node and its descendants, parents first; stops at and returns the first non-null answer.
		/// </summary>
		public PWObject RecurseObjects(RecurseObjectsHandler a_objHandler, object a_objData)
		{
			PWObject objResult = a_objHandler(this, a_objData);
			for (int i = 0; objResult == null && i < m_objChildren.Count; i++)
			{
				objResult = m_objChildren[i].RecurseObjects(a_objHandler, a_objData);
			}
			return objResult;
		}

		//----------------------------------------------------------------
		public bool IsEqualTo(PWObject a_objOther)
		{
			return Equals(a_objOther);
		}

		//----------------------------------------------------------------
		public override bool Equals(object a_objOther)
		{
			PWObject objOther = a_objOther as PWObject;
			return objOther != null && objOther.DataObjectType == DataObjectType && string.Equals(objOther.FullName, FullName, StringComparison.OrdinalIgnoreCase);
		}

		//----------------------------------------------------------------
		public override int GetHashCode()
		{
			return FullName.ToLowerInvariant().GetHashCode();
		}

		//----------------------------------------------------------------
		public int CompareTo(object a_objOther)
		{
			PWObject objOther = a_objOther as PWObject;
			return objOther == null ? 1 : string.Compare(FullName, objOther.FullName, StringComparison.OrdinalIgnoreCase);
		}
	}
}
