/*
 * Reads and writes simple name-value child elements on an XmlDocument. Each SaveItem overload
 * turns its value into text and appends a new child element named after the item. Each getter
 * finds the first direct child with that name through GetElement and parses its text, returning a
 * default when the child is missing or empty. Numbers and booleans are written with ToString and
 * read with Parse, and dates use a fixed day/month/year pattern, so a value round-trips only
 * through the matching getter.
 */
using System;
using System.Xml;

namespace Valmebex.Logger.XiLog.HW.Utilities
{
	public class XmlHelper
	{
		private XmlDocument m_Doc = new XmlDocument();

		/// <summary>
		/// A null document leaves the fresh empty XmlDocument in place. Nodes are created from this
		/// document, so the elements passed to SaveItem and AddElement must belong to it too, or
		/// AppendChild throws.
		/// </summary>
		public XmlHelper(XmlDocument Doc)
		{
			if (Doc != null)
				m_Doc = Doc;
		}

		public void SaveItem(XmlElement e, string name, int  _value)
		{
			SaveItem(e, name, _value.ToString());
		}

		/// <summary>
		/// This ToString and the matching Parse both use the current culture, so saving and reading
		/// need the same culture settings for decimal values to round-trip.
		/// </summary>
		public void SaveItem(XmlElement e, string name, double _value)
		{
			SaveItem(e, name, _value.ToString());
		}

		public void SaveItem(XmlElement e, string name, float  _value)
		{
			SaveItem(e, name, _value.ToString());
		}

		public void SaveItem(XmlElement e, string name, bool   _value)
		{
			SaveItem(e, name, _value.ToString());
		}

		public void SaveItem(XmlElement e, string name, DateTime _value)
		{
			SaveItem(e, name, GetDate(_value));
		}

		public void SaveItem(XmlElement e, string name, string _value)
		{
            XmlNode el;
            // Each call appends a new child; saving the same name twice gives two elements, and
            // the getters then see only the first.
            el = m_Doc.CreateNode(XmlNodeType.Element, name, null);
			// The value is set as plain text; the document escapes "&" and "<" when written.
			el.InnerText = _value;
            e.AppendChild(el);
		}

		public double GetItemDouble(XmlElement e, string name)
		{
			// Starts at "0" so a missing element returns 0; an element that is present but empty
			// also returns 0, while non-numeric text makes Parse throw.
			string val = "0";
			GetItem(e, name, ref val);
			if (val.Length > 0)
				return double.Parse(val);
			return 0;
		}

		public float GetItemFloat(XmlElement e, string name)
		{
			string val = "0";
			GetItem(e, name, ref val);
			if (val.Length > 0)
				return float.Parse(val);
			return 0;
		}

		public int GetItemInt(XmlElement e, string name)
		{
			string val = "0";
			GetItem(e, name, ref val);
			if (val.Length > 0)
				return int.Parse(val);
			return 0;
		}

		public DateTime GetItemDateTime(XmlElement e, string name)
		{
			string val = "";
			GetItem(e, name, ref val);
			if (val.Length > 0)
				return GetDate(val);
			// A missing or empty element gives the current time, not a fixed default.
			return DateTime.Now;
		}

		private DateTime GetDate(string strDate)
		{
			try
			{
				// Expects "day/month/year hour:minute:second" as written by GetDate(DateTime); any
				// missing part or bad number is caught and the current time is returned.
				string[] s = strDate.Split(' ');
				string[] d = s[0].Split('/');
				string[] t = s[1].Split(':');
				return new DateTime(int.Parse(d[2]), int.Parse(d[1]), int.Parse(d[0]), 
					int.Parse(t[0]), int.Parse(t[1]), int.Parse(t[2]), 0);
			}
			catch{}
			return DateTime.Now;
		}

		private string GetDate(DateTime dt)
		{
			return dt.ToString("dd/MM/yyyy HH:mm:ss");
		}
	    
		public bool GetItemBool(XmlElement e, string name)
		{
			string val = "";
			GetItem(e, name, ref val);
			// bool.Parse accepts the "True" or "False" that bool.ToString writes, ignoring case;
			// any other text throws.
			if (val.Length > 0)
				return bool.Parse(val);
			return false;
		}

		public string GetItemString(XmlElement e, string name)
		{
			string val = "";
			GetItem(e, name, ref val);
			return val;
		}

		private void GetItem(XmlElement e, string name, ref string _value)
		{
			XmlElement Child = GetElement(e, name);
			if (Child != null)
			{
				// InnerText returns the unescaped text, so an "&" saved earlier comes back as "&".
				_value = Child.InnerText;
			}
		}

		public XmlElement AddElement(XmlElement elAdd, string name)
		{
			XmlElement el = m_Doc.CreateElement(name);
			elAdd.AppendChild(el);
			return el;
		}

		/// <summary>
		/// Return the first child element of 'e' that matches 'name'
		/// </summary>
		/// <param name="e"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		public XmlElement GetElement(XmlElement e, string name)
		{
			// Searches direct children only, in document order, comparing the full element name;
			// text, comment and other non-element nodes are skipped.
			Type TypeInfo = typeof(XmlElement);
            foreach (XmlNode n2 in e.ChildNodes)
			{
                if (n2.GetType() == TypeInfo)
				{
                    XmlElement n3 = n2 as XmlElement;
					if (n3 != null && n3.Name == name)
						return n3;
				}
			}
			return null;
		}
	}
}
