using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using DalleRex.CommonData;
using DalleRex.PlugIn;

namespace DalleRex.DataBaseLibrary
{
	/// <summary>
	/// The program's database: plain files in a data folder. Each folder, site or logger of the object tree is a
	/// folder holding "object.xml" (its kind and details); each logging function is a file "NAME.lf.xml" in the
	/// folder of its site, holding its description and readings; each logger configuration is a file
	/// "SECTION.setup.xml" (or "SECTION.virtual.setup.xml") in the folder of its site; each event log of a logger channel
	/// is a file "NAME.events.xml" in the folder of its site (an Event node of the tree).
	/// </summary>
	public class DataBase
	{
		//----------------------------------------------------------------
		public const string OBJECT_FILE = "object.xml";
		public const string LOGGING_FUNCTION_EXTENSION = ".lf.xml";
		public const string SETUP_EXTENSION = ".setup.xml";
		public const string VIRTUAL_SETUP_EXTENSION = ".virtual.setup.xml";
		public const string EVENT_DATA_EXTENSION = ".events.xml";

		private string m_sDataBaseLocation;
		private PWObject m_objRoot;
		private DataBaseManager m_objManager;

		/// <summary>Raised when objects are added to or removed from the tree.</summary>
		public event EventHandler TreeChanged;
		/// <summary>Raised when an object is removed (RemovePWObject).</summary>
		public event RemovePWObjectEventHandler OnRemovePWObjectEventHandler;
		/// <summary>Raised when an object is renamed (RenamePWObject).</summary>
		public event RenamePWObjectEventHandler OnRenamePWObjectEventHandler;
		/// <summary>Raised when the readings of a logging function are stored (AddLoggingFunction).</summary>
		public event ExportDataPostPWObjectCreationEventHandler OnExportDataPostPWObjectCreationEventHandler;

		//----------------------------------------------------------------
		/// <summary>Opens the database in the folder, which is made when it does not exist.</summary>
		public DataBase(string a_sDataBaseLocation)
		{
			m_sDataBaseLocation = Path.GetFullPath(a_sDataBaseLocation);
			Directory.CreateDirectory(m_sDataBaseLocation);
			m_objManager = new DataBaseManager(this);
			PopulateData(true);
		}

		#region Tree
		//----------------------------------------------------------------
		public string DataBaseLocation
		{
			get { return m_sDataBaseLocation; }
		}

		//----------------------------------------------------------------
		public PWObject RootPWObject
		{
			get { return m_objRoot; }
		}

		//----------------------------------------------------------------
		public DataBaseManager Manager
		{
			get { return m_objManager; }
		}

		//----------------------------------------------------------------
		/// <summary>Reads the object tree from the data folder again.</summary>
		public void PopulateData(bool a_bNotify)
		{
			m_objRoot = new PWObject(Path.GetFileName(m_sDataBaseLocation), ObjectType.Root);
			LoadFolder(m_objRoot, m_sDataBaseLocation);
			if (a_bNotify)
			{
				OnTreeChanged();
			}
		}

		//----------------------------------------------------------------
		private void LoadFolder(PWObject a_objParent, string a_sFolder)
		{
			string[] objFolders = Directory.GetDirectories(a_sFolder);
			Array.Sort(objFolders, StringComparer.OrdinalIgnoreCase);
			foreach (string sFolder in objFolders)
			{
				string sObjectFile = Path.Combine(sFolder, OBJECT_FILE);
				if (File.Exists(sObjectFile))
				{
					XmlDocument objDocument = new XmlDocument();
					objDocument.Load(sObjectFile);
					XmlElement objElement = objDocument.DocumentElement;
					PWObject objChild = new PWObject(Path.GetFileName(sFolder), (ObjectType)Enum.Parse(typeof(ObjectType), objElement.GetAttribute("Type")));
					objChild.PhoneNumber = objElement.GetAttribute("PhoneNumber");
					objChild.LoggerFamily = objElement.GetAttribute("LoggerFamily");
					LoadFolder(a_objParent.AddChild(objChild), sFolder);
				}
			}
			string[] objFiles = Directory.GetFiles(a_sFolder, "*" + LOGGING_FUNCTION_EXTENSION);
			Array.Sort(objFiles, StringComparer.OrdinalIgnoreCase);
			foreach (string sFile in objFiles)
			{
				string sName = Path.GetFileName(sFile);
				a_objParent.AddChild(new PWObject(sName.Substring(0, sName.Length - LOGGING_FUNCTION_EXTENSION.Length), ObjectType.LoggingFunction));
			}
			objFiles = Directory.GetFiles(a_sFolder, "*" + EVENT_DATA_EXTENSION);
			Array.Sort(objFiles, StringComparer.OrdinalIgnoreCase);
			foreach (string sFile in objFiles)
			{
				string sName = Path.GetFileName(sFile);
				EventData objEventData = ReadEventData(sFile);
				if (objEventData.EventDataBlocks.Count > 0)
				{
					PWObject objEvent = a_objParent.AddChild(new PWObject(sName.Substring(0, sName.Length - EVENT_DATA_EXTENSION.Length), ObjectType.EventData));
					objEvent.CustomValues["EventDataType"] = objEventData.EventDataBlocks[0].Type;
					objEvent.CustomValues["Channel"] = objEventData.EventDataBlocks[0].Channel;
				}
			}
		}

		//----------------------------------------------------------------
		/// <summary>
		/// Adds a folder, site or logger under the parent (the root when null), or finds the one of that name.
		/// </summary>
		public PWObject AddPWObject(string a_sName, ObjectType a_eType, PWObject a_objParent)
		{
			PWObject objParent = a_objParent == null ? m_objRoot : a_objParent;
			PWObject objObject = m_objManager.FindObject(a_sName, a_eType, objParent, false);
			if (objObject == null)
			{
				string sName = a_sName;
				if (!IsLegalPWObjectName(ref sName))
				{
					throw new ArgumentException("Illegal object name: " + a_sName);
				}
				objObject = objParent.AddChild(new PWObject(sName, a_eType));
				Directory.CreateDirectory(GetDirectoryPath(objObject));
				SavePWObject(objObject);
				OnTreeChanged();
			}
			return objObject;
		}

		//----------------------------------------------------------------
		/// <summary>Adds the derived site under the group (the root when null), or finds the one of its name there.</summary>
		public PWObject AddDerivedSite(DerivedSiteSkeleton a_objDerivedSite, PWObject a_objGroup)
		{
			return AddPWObject(a_objDerivedSite.Name, ObjectType.DerivedSite, a_objGroup);
		}

		//----------------------------------------------------------------
		/// <summary>Gives the object (its folder, or its file for a logging function) a new name.</summary>
		public void RenamePWObject(PWObject a_objObject, string a_sNewName)
		{
			string sOldName = a_objObject.Name;
			string sName = a_sNewName;
			if (!IsLegalPWObjectName(ref sName))
			{
				throw new ArgumentException("Illegal object name: " + a_sNewName);
			}
			if (a_objObject.IsLoggingFunction())
			{
				LoggingFunction objFunction = GetLoggingFunction(a_objObject, true);
				objFunction.Name = sName;
				WriteLoggingFunction(GetLoggingFunctionFile(a_objObject.Parent, sName), objFunction);
				File.Delete(GetLoggingFunctionFile(a_objObject.Parent, sOldName));
			}
			else
			{
				Directory.Move(GetDirectoryPath(a_objObject), Path.Combine(GetDirectoryPath(a_objObject.Parent), sName));
			}
			a_objObject.Name = sName;
			if (OnRenamePWObjectEventHandler != null)
			{
				OnRenamePWObjectEventHandler(this, new RenamePWObjectEventArgs(a_objObject, sOldName));
			}
			OnTreeChanged();
		}

		//----------------------------------------------------------------
		/// <summary>
		/// Moves a folder, site or logger under the new parent (the root when null). An object of its name and kind
		/// already there is replaced when a_bOverwrite is set, else the move fails. a_bSilent raises no event.
		/// </summary>
		public void MovePWObject(PWObject a_objObject, PWObject a_objNewParent, bool a_bOverwrite, bool a_bSilent)
		{
			PWObject objParent = a_objNewParent == null ? m_objRoot : a_objNewParent;
			PWObject objExisting = m_objManager.FindObject(a_objObject.Name, a_objObject.DataObjectType, objParent, true);
			if (objExisting != null && !a_bOverwrite)
			{
				throw new ArgumentException("An object of that name is already there: " + a_objObject.Name);
			}
			if (objExisting != null)
			{
				RemovePWObject(objExisting);
			}
			Directory.Move(GetDirectoryPath(a_objObject), Path.Combine(GetDirectoryPath(objParent), a_objObject.Name));
			a_objObject.Parent.RemoveChild(a_objObject);
			objParent.AddChild(a_objObject);
			if (!a_bSilent)
			{
				OnTreeChanged();
			}
		}

		//----------------------------------------------------------------
		/// <summary>Removes the object and everything below it from the tree and the data folder.</summary>
		public void RemovePWObject(PWObject a_objObject)
		{
			if (a_objObject.IsLoggingFunction())
			{
				File.Delete(GetLoggingFunctionFile(a_objObject.Parent, a_objObject.Name));
			}
			else
			{
				Directory.Delete(GetDirectoryPath(a_objObject), true);
			}
			a_objObject.Parent.RemoveChild(a_objObject);
			if (OnRemovePWObjectEventHandler != null)
			{
				OnRemovePWObjectEventHandler(this, new PWObjectEventArgs(a_objObject));
			}
			OnTreeChanged();
		}

		//----------------------------------------------------------------
		/// <summary>Writes the details of a folder, site or logger (its phone number, logger family).</summary>
		public void SavePWObject(PWObject a_objObject)
		{
			XmlDocument objDocument = new XmlDocument();
			XmlElement objElement = (XmlElement)objDocument.AppendChild(objDocument.CreateElement("PWObject"));
			objElement.SetAttribute("Type", a_objObject.DataObjectType.ToString());
			objElement.SetAttribute("PhoneNumber", a_objObject.PhoneNumber);
			objElement.SetAttribute("LoggerFamily", a_objObject.LoggerFamily);
			objDocument.Save(Path.Combine(GetDirectoryPath(a_objObject), OBJECT_FILE));
		}

		//----------------------------------------------------------------
		/// <summary>The folder of the object; for a logging function, the folder of its site.</summary>
		public string GetDirectoryPath(PWObject a_objObject)
		{
			if (a_objObject == null || a_objObject.DataObjectType == ObjectType.Root)
			{
				return m_sDataBaseLocation;
			}
			if (a_objObject.IsLoggingFunction())
			{
				return GetDirectoryPath(a_objObject.Parent);
			}
			return Path.Combine(GetDirectoryPath(a_objObject.Parent), a_objObject.Name);
		}

		//----------------------------------------------------------------
		/// <summary>True when the name can name an object (and a file); the name is trimmed.</summary>
		public static bool IsLegalPWObjectName(ref string a_sName)
		{
			a_sName = a_sName == null ? "" : a_sName.Trim();
			return a_sName.Length > 0 && a_sName != "." && a_sName != ".." && a_sName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
				&& a_sName.IndexOfAny(new char[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }) < 0;
		}

		//----------------------------------------------------------------
		public PWObject FindObject(string a_sName, ObjectType a_eType, PWObject a_objParent, bool a_bDirectChildOnly)
		{
			return m_objManager.FindObject(a_sName, a_eType, a_objParent, a_bDirectChildOnly);
		}

		//----------------------------------------------------------------
		/// <summary>The site, else the derived site, of that name; null when there is none.</summary>
		public PWObject FindSite(string a_sName)
		{
			return m_objManager.FindObject(a_sName, ObjectType.Site, null, false) ?? m_objManager.FindObject(a_sName, ObjectType.DerivedSite, null, false);
		}

		//----------------------------------------------------------------
		/// <summary>The site (or derived site) of a node, or null.</summary>
		public static PWObject GetAssociatedSite(PWObject a_objObject)
		{
			return a_objObject == null ? null : a_objObject.GetAssociatedSite();
		}

		//----------------------------------------------------------------
		/// <summary>
		/// Visits the object and its descendants, parents first, with the state; stops at and returns the first
		/// non-null answer of the handler.
		/// </summary>
		public PWObject RecurseObjects(RecurseObjectsHandler a_objHandler, PWObject a_objPWObject, object a_objState)
		{
			bool bIsFirstPass = true;
			return a_objPWObject.RecurseObjects(delegate(PWObject objObject, object objState)
			{
				PWObject objResult = a_objHandler(objObject, objState, bIsFirstPass);
				bIsFirstPass = false;
				return objResult;
			}, a_objState);
		}

		//----------------------------------------------------------------
		protected void OnTreeChanged()
		{
			if (TreeChanged != null)
			{
				TreeChanged(this, EventArgs.Empty);
			}
		}
		#endregion

		#region Logged data
		//----------------------------------------------------------------
		/// <summary>The logging function of the node with its readings, or null when the node holds none.</summary>
		public LoggingFunction GetLoggedData(PWObject a_objObject)
		{
			return GetLoggingFunction(a_objObject, true);
		}

		//----------------------------------------------------------------
		/// <summary>The logging function of the node, with or without its readings; null when the node is none.</summary>
		public LoggingFunction GetLoggingFunction(PWObject a_objObject, bool a_bWithData)
		{
			if (a_objObject == null || !a_objObject.IsLoggingFunction())
			{
				return null;
			}
			string sFile = GetLoggingFunctionFile(a_objObject.Parent, a_objObject.Name);
			return File.Exists(sFile) ? ReadLoggingFunction(sFile, a_bWithData) : null;
		}

		//----------------------------------------------------------------
		/// <summary>
		/// Stores a logging function under its site or derived site (a site is made when absent). Its readings replace the stored ones when
		/// a_bReplace is set; otherwise they are merged into them, new readings winning at the same times.
		/// </summary>
		public PWObject AddLoggingFunction(LoggingFunction a_objLoggingFunction, bool a_bReplace)
		{
			PWObject objSite = FindSite(a_objLoggingFunction.SiteName);
			if (objSite == null)
			{
				objSite = AddPWObject(a_objLoggingFunction.SiteName, ObjectType.Site, null);
			}
			string sName = a_objLoggingFunction.Name;
			if (!IsLegalPWObjectName(ref sName))
			{
				throw new ArgumentException("Illegal logging function name: " + a_objLoggingFunction.Name);
			}
			PWObject objNode = m_objManager.FindObject(sName, ObjectType.LoggingFunction, objSite, true);
			if (objNode != null && GetLoggingFunction(objNode, false).ReadingsType.ReadingsTypeEnum != a_objLoggingFunction.ReadingsType.ReadingsTypeEnum)
			{
				// A series of the same name and another readings type (such as the daily maximum of a channel) is kept
				// beside it rather than merged into it.
				sName = sName + " (" + a_objLoggingFunction.ReadingsType.ToString(true) + ")";
				objNode = m_objManager.FindObject(sName, ObjectType.LoggingFunction, objSite, true);
			}
			LoggingFunction objStored = a_objLoggingFunction.Clone();
			if (objNode != null && !a_bReplace)
			{
				objStored = Merge(GetLoggedData(objNode), a_objLoggingFunction);
			}
			WriteLoggingFunction(GetLoggingFunctionFile(objSite, sName), objStored);
			if (objNode == null)
			{
				objNode = objSite.AddChild(new PWObject(sName, ObjectType.LoggingFunction));
				OnTreeChanged();
			}
			if (OnExportDataPostPWObjectCreationEventHandler != null)
			{
				OnExportDataPostPWObjectCreationEventHandler(this, new UpdatePWObjectEventArgs(objNode));
			}
			return objNode;
		}

		//----------------------------------------------------------------
		/// <summary>The readings of both, in blocks of consecutive readings; the new ones win at the same times.</summary>
		private static LoggingFunction Merge(LoggingFunction a_objStored, LoggingFunction a_objNew)
		{
			SortedDictionary<DateTime, double> objReadings = new SortedDictionary<DateTime, double>();
			foreach (LoggingFunction objFunction in new LoggingFunction[] { a_objStored, a_objNew })
			{
				foreach (LoggedDataBlock objBlock in objFunction.GetDataBlocks())
				{
					for (int i = 0; i < objBlock.DataReadings.Count; i++)
					{
						objReadings[objBlock.GetTime(i)] = LoggingFunction.ConvertReading(objBlock.GetReading(i), objFunction.DataUnits.DataUnitsEnum, a_objNew.DataUnits.DataUnitsEnum);
					}
				}
			}
			LoggingFunction objMerged = a_objNew.Clone();
			objMerged.ClearDataBlocks();
			ArrayList objRun = new ArrayList();
			DateTime dtRunStart = DateTime.MinValue;
			DateTime dtNext = DateTime.MinValue;
			foreach (KeyValuePair<DateTime, double> objReading in objReadings)
			{
				if (objRun.Count > 0 && objReading.Key != dtNext)
				{
					objMerged.AddLoggedDataBlock(dtRunStart, objRun, objMerged.DataUnits.DataUnitsEnum);
					objRun = new ArrayList();
				}
				if (objRun.Count == 0)
				{
					dtRunStart = objReading.Key;
				}
				objRun.Add(objReading.Value);
				dtNext = objReading.Key + objMerged.DataInterval;
			}
			if (objRun.Count > 0)
			{
				objMerged.AddLoggedDataBlock(dtRunStart, objRun, objMerged.DataUnits.DataUnitsEnum);
			}
			return objMerged;
		}

		//----------------------------------------------------------------
		private string GetLoggingFunctionFile(PWObject a_objSite, string a_sName)
		{
			return Path.Combine(GetDirectoryPath(a_objSite), a_sName + LOGGING_FUNCTION_EXTENSION);
		}

		//----------------------------------------------------------------
		private static void WriteLoggingFunction(string a_sFile, LoggingFunction a_objFunction)
		{
			XmlDocument objDocument = new XmlDocument();
			XmlElement objRoot = (XmlElement)objDocument.AppendChild(objDocument.CreateElement("LoggingFunction"));
			objRoot.SetAttribute("Name", a_objFunction.Name);
			objRoot.SetAttribute("SiteName", a_objFunction.SiteName);
			objRoot.SetAttribute("Type", a_objFunction.Type.LoggingFunctionEnum.ToString());
			objRoot.SetAttribute("ReadingsType", a_objFunction.ReadingsType.ReadingsTypeEnum.ToString());
			objRoot.SetAttribute("DataUnits", a_objFunction.DataUnits.DataUnitsEnum.ToString());
			objRoot.SetAttribute("DataInterval", ((long)a_objFunction.DataInterval.TotalSeconds).ToString(CultureInfo.InvariantCulture));
			foreach (LoggedDataBlock objBlock in a_objFunction.GetDataBlocks())
			{
				XmlElement objBlockElement = (XmlElement)objRoot.AppendChild(objDocument.CreateElement("Block"));
				objBlockElement.SetAttribute("Start", objBlock.DataStart.ToString("s", CultureInfo.InvariantCulture));
				StringBuilder objValues = new StringBuilder();
				foreach (object objValue in objBlock.DataReadings)
				{
					objValues.Append(objValues.Length == 0 ? "" : " ").Append(Convert.ToDouble(objValue).ToString("R", CultureInfo.InvariantCulture));
				}
				objBlockElement.InnerText = objValues.ToString();
			}
			foreach (LoggingFunction.DataLabel objLabel in a_objFunction.DataLabels)
			{
				XmlElement objLabelElement = (XmlElement)objRoot.AppendChild(objDocument.CreateElement("Label"));
				objLabelElement.SetAttribute("Version", objLabel.Version.ToString());
				objLabelElement.SetAttribute("Time", objLabel.LabelDateTime.ToString("s", CultureInfo.InvariantCulture));
				objLabelElement.SetAttribute("X", objLabel.LabelRectangle.X.ToString("R", CultureInfo.InvariantCulture));
				objLabelElement.SetAttribute("Y", objLabel.LabelRectangle.Y.ToString("R", CultureInfo.InvariantCulture));
				objLabelElement.SetAttribute("Width", objLabel.LabelRectangle.Width.ToString("R", CultureInfo.InvariantCulture));
				objLabelElement.SetAttribute("Height", objLabel.LabelRectangle.Height.ToString("R", CultureInfo.InvariantCulture));
				objLabelElement.InnerText = objLabel.Text;
			}
			objDocument.Save(a_sFile);
		}

		//----------------------------------------------------------------
		private static LoggingFunction ReadLoggingFunction(string a_sFile, bool a_bWithData)
		{
			XmlDocument objDocument = new XmlDocument();
			objDocument.Load(a_sFile);
			XmlElement objRoot = objDocument.DocumentElement;
			DataUnitsEnum eUnits = (DataUnitsEnum)Enum.Parse(typeof(DataUnitsEnum), objRoot.GetAttribute("DataUnits"));
			LoggingFunction objFunction = new LoggingFunction(objRoot.GetAttribute("Name"), objRoot.GetAttribute("SiteName"),
				(LoggingFunctionEnum)Enum.Parse(typeof(LoggingFunctionEnum), objRoot.GetAttribute("Type")),
				(ReadingsTypeEnum)Enum.Parse(typeof(ReadingsTypeEnum), objRoot.GetAttribute("ReadingsType")),
				eUnits, TimeSpan.FromSeconds(long.Parse(objRoot.GetAttribute("DataInterval"), CultureInfo.InvariantCulture)));
			if (a_bWithData)
			{
				foreach (XmlElement objBlockElement in objRoot.GetElementsByTagName("Block"))
				{
					ArrayList objValues = new ArrayList();
					foreach (string sValue in objBlockElement.InnerText.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
					{
						objValues.Add(double.Parse(sValue, CultureInfo.InvariantCulture));
					}
					objFunction.AddLoggedDataBlock(DateTime.Parse(objBlockElement.GetAttribute("Start"), CultureInfo.InvariantCulture), objValues, eUnits);
				}
			}
			foreach (XmlElement objLabelElement in objRoot.GetElementsByTagName("Label"))
			{
				LoggingFunction.DataLabel objLabel = new LoggingFunction.DataLabel(new LoggingFunction.DataLabel.SerialRect(ReadDouble(objLabelElement, "X"), ReadDouble(objLabelElement, "Y"),
					ReadDouble(objLabelElement, "Width"), ReadDouble(objLabelElement, "Height")), DateTime.Parse(objLabelElement.GetAttribute("Time"), CultureInfo.InvariantCulture), objLabelElement.InnerText);
				objLabel.Version = (LoggingFunction.DataLabel.VersionEnum)Enum.Parse(typeof(LoggingFunction.DataLabel.VersionEnum), objLabelElement.GetAttribute("Version"));
				objFunction.DataLabels.Add(objLabel);
			}
			return objFunction;
		}

		//----------------------------------------------------------------
		private static double ReadDouble(XmlElement a_objElement, string a_sAttribute)
		{
			return double.Parse(a_objElement.GetAttribute(a_sAttribute), CultureInfo.InvariantCulture);
		}

		//----------------------------------------------------------------
		/// <summary>The event data of an event node (the file "NAME.events.xml" in the folder of its site), or null.</summary>
		public EventData GetEventData(PWObject a_objObject)
		{
			if (a_objObject == null || a_objObject.DataObjectType != ObjectType.EventData)
			{
				return null;
			}
			string sFile = Path.Combine(GetDirectoryPath(a_objObject.Parent), a_objObject.Name + EVENT_DATA_EXTENSION);
			return File.Exists(sFile) ? ReadEventData(sFile) : null;
		}

		//----------------------------------------------------------------
		/// <summary>
		/// Adds the system events (SystemEventEntry, such as the alarms a logger sends by SMS) of the event data to the
		/// event files of its site (made when absent): the events of a state go to the file "STATE Events.events.xml",
		/// a BinaryEvent block of channel STATE whose events (value 1) keep their text, in time order. An event stored
		/// already (same time and text) is not added again.
		/// </summary>
		public void AddEventData(EventData a_objEventData)
		{
			PWObject objSite = FindSite(a_objEventData.SiteName);
			if (objSite == null)
			{
				objSite = AddPWObject(a_objEventData.SiteName, ObjectType.Site, null);
			}
			bool bTreeChanged = false;
			foreach (SystemEventEntry objEntry in a_objEventData.Events)
			{
				string sName = objEntry.State + " Events";
				string sFile = Path.Combine(GetDirectoryPath(objSite), sName + EVENT_DATA_EXTENSION);
				string sChannel = objEntry.State.ToString();
				string sTime = objEntry.EventTime.ToString("s", CultureInfo.InvariantCulture);
				XmlDocument objDocument = new XmlDocument();
				if (File.Exists(sFile))
				{
					objDocument.Load(sFile);
				}
				else
				{
					((XmlElement)objDocument.AppendChild(objDocument.CreateElement("EventData"))).SetAttribute("SiteName", objSite.Name);
				}
				XmlElement objBlock = null;
				foreach (XmlElement objBlockElement in objDocument.DocumentElement.GetElementsByTagName("Block"))
				{
					if (objBlockElement.GetAttribute("Channel") == sChannel)
					{
						objBlock = objBlockElement;
						break;
					}
				}
				if (objBlock == null)
				{
					objBlock = (XmlElement)objDocument.DocumentElement.AppendChild(objDocument.CreateElement("Block"));
					objBlock.SetAttribute("Type", EventDataBlockTypes.BinaryEvent.ToString());
					objBlock.SetAttribute("Channel", sChannel);
				}
				XmlElement objAfter = null;
				bool bStored = false;
				foreach (XmlElement objEventElement in objBlock.GetElementsByTagName("Event"))
				{
					DateTime dtTime = DateTime.Parse(objEventElement.GetAttribute("Time"), CultureInfo.InvariantCulture);
					bStored |= dtTime == objEntry.EventTime && objEventElement.GetAttribute("Text") == objEntry.Text;
					if (dtTime <= objEntry.EventTime)
					{
						objAfter = objEventElement;
					}
				}
				if (bStored)
				{
					continue;
				}
				XmlElement objEvent = objDocument.CreateElement("Event");
				objEvent.SetAttribute("Time", sTime);
				objEvent.SetAttribute("Value", "1");
				objEvent.SetAttribute("Text", objEntry.Text);
				objBlock.InsertAfter(objEvent, objAfter);
				objDocument.Save(sFile);
				if (m_objManager.FindObject(sName, ObjectType.EventData, objSite, true) == null)
				{
					PWObject objEventNode = objSite.AddChild(new PWObject(sName, ObjectType.EventData));
					objEventNode.CustomValues["EventDataType"] = EventDataBlockTypes.BinaryEvent;
					objEventNode.CustomValues["Channel"] = sChannel;
					bTreeChanged = true;
				}
			}
			if (bTreeChanged)
			{
				OnTreeChanged();
			}
		}

		//----------------------------------------------------------------
		/// <summary>
		/// Reads an event data file: the root EventData (attribute SiteName) holds a Block (attributes Type, Channel,
		/// and for pulse counts Units and UnitsPerPulse) per kind and channel, each holding its events
		/// (Event, attributes Time and Value).
		/// </summary>
		private static EventData ReadEventData(string a_sFile)
		{
			XmlDocument objDocument = new XmlDocument();
			objDocument.Load(a_sFile);
			EventData objEventData = new EventData(new ArrayList());
			objEventData.SiteName = objDocument.DocumentElement.GetAttribute("SiteName");
			foreach (XmlElement objBlockElement in objDocument.DocumentElement.GetElementsByTagName("Block"))
			{
				EventDataBlock objBlock = new EventDataBlock((EventDataBlockTypes)Enum.Parse(typeof(EventDataBlockTypes), objBlockElement.GetAttribute("Type")), objBlockElement.GetAttribute("Channel"));
				if (objBlockElement.HasAttribute("Units"))
				{
					objBlock.Units = (DataUnitsEnum)Enum.Parse(typeof(DataUnitsEnum), objBlockElement.GetAttribute("Units"));
				}
				if (objBlockElement.HasAttribute("UnitsPerPulse"))
				{
					objBlock.UnitsPerPulse = ReadDouble(objBlockElement, "UnitsPerPulse");
				}
				foreach (XmlElement objEventElement in objBlockElement.GetElementsByTagName("Event"))
				{
					objBlock.Events.Add(new KeyValuePair<DateTime, double>(DateTime.Parse(objEventElement.GetAttribute("Time"), CultureInfo.InvariantCulture), ReadDouble(objEventElement, "Value")));
					// A system event (AddEventData) keeps its text, and its channel names its state.
					if (objEventElement.HasAttribute("Text") && Enum.IsDefined(typeof(SystemEventState), objBlock.Channel))
					{
						objEventData.Events.Add(new SystemEventEntry(objBlock.Events[objBlock.Events.Count - 1].Key, (SystemEventState)Enum.Parse(typeof(SystemEventState), objBlock.Channel), objEventElement.GetAttribute("Text")));
					}
				}
				objEventData.EventDataBlocks.Add(objBlock);
			}
			return objEventData;
		}

		//----------------------------------------------------------------
		/// <summary>Answers the host's commands addressed to "DataBase"; true when handled.</summary>
		public bool Exec(PlugCmd a_objPlugCmd)
		{
			switch (a_objPlugCmd.Cmd)
			{
				case "saveloggeddata":
					a_objPlugCmd.ArgOut = AddLoggingFunction((LoggingFunction)a_objPlugCmd.ArgIn, false);
					return true;
			}
			return false;
		}
		#endregion

		#region Configuration
		//----------------------------------------------------------------
		/// <summary>The stored configuration of that type for the site of the node, or null.</summary>
		public object GetConfigData(PWObject a_objObject, Type a_objConfigType)
		{
			LoggerConfig objConfig = (LoggerConfig)Activator.CreateInstance(a_objConfigType);
			return GetConfigData(a_objObject, objConfig) ? objConfig : null;
		}

		//----------------------------------------------------------------
		/// <summary>Reads the stored configuration of the site of the node into the config; false when none is stored.</summary>
		public bool GetConfigData(PWObject a_objObject, LoggerConfig a_objConfig)
		{
			PWObject objSite = GetAssociatedSite(a_objObject);
			if (objSite == null)
			{
				return false;
			}
			string sFolder = GetDirectoryPath(objSite);
			string sFile = Path.Combine(sFolder, a_objConfig.GetCustomSectionName() + SETUP_EXTENSION);
			if (!File.Exists(sFile))
			{
				sFile = Path.Combine(sFolder, a_objConfig.GetCustomSectionName() + VIRTUAL_SETUP_EXTENSION);
			}
			return GetConfigData(sFile, a_objConfig);
		}

		//----------------------------------------------------------------
		/// <summary>
		/// The documents of the configurations stored for the site of the node (the virtual ones when a_bVirtual), in
		/// file name order; none when the node has no site.
		/// </summary>
		public XmlDocument[] GetConfigData(PWObject a_objObject, bool a_bVirtual)
		{
			List<XmlDocument> objDocuments = new List<XmlDocument>();
			PWObject objSite = GetAssociatedSite(a_objObject);
			if (objSite != null && Directory.Exists(GetDirectoryPath(objSite)))
			{
				string[] objFiles = Directory.GetFiles(GetDirectoryPath(objSite), "*" + SETUP_EXTENSION);
				Array.Sort(objFiles, StringComparer.OrdinalIgnoreCase);
				foreach (string sFile in objFiles)
				{
					if (sFile.EndsWith(VIRTUAL_SETUP_EXTENSION, StringComparison.OrdinalIgnoreCase) == a_bVirtual)
					{
						XmlDocument objDocument = new XmlDocument();
						objDocument.Load(sFile);
						objDocuments.Add(objDocument);
					}
				}
			}
			return objDocuments.ToArray();
		}

		//----------------------------------------------------------------
		/// <summary>Reads a configuration file into the config; false when the file does not exist.</summary>
		public bool GetConfigData(string a_sFileName, LoggerConfig a_objConfig)
		{
			if (!File.Exists(a_sFileName))
			{
				return false;
			}
			XmlDocument objDocument = new XmlDocument();
			objDocument.Load(a_sFileName);
			a_objConfig.LoadXMLData(objDocument);
			a_objConfig.FileName = a_sFileName;
			return true;
		}

		//----------------------------------------------------------------
		public void SetConfigData(LoggerConfig a_objConfig)
		{
			SetConfigData(a_objConfig, false);
		}

		//----------------------------------------------------------------
		/// <summary>
		/// Stores the configuration in the folder of its site (made when absent); a virtual one (a mobile RTU) in
		/// its own file. A logger's own configuration (one that names its logger family) also gives the site its family
		/// and phone number.
		/// </summary>
		public void SetConfigData(LoggerConfig a_objConfig, bool a_bVirtual)
		{
			PWObject objSite = m_objManager.FindObject(a_objConfig.SiteName, ObjectType.Site, null, false);
			if (objSite == null)
			{
				objSite = AddPWObject(a_objConfig.SiteName, ObjectType.Site, null);
			}
			if (!a_bVirtual && !string.IsNullOrEmpty(a_objConfig.LoggerFamily))
			{
				// The configuration of the site's own logger: the site takes its phone number (when it has one) and family
				// (the look-ups by phone number and family read them).
				if (!string.IsNullOrEmpty(a_objConfig.PhoneNumber))
				{
					objSite.PhoneNumber = a_objConfig.PhoneNumber;
				}
				objSite.LoggerFamily = a_objConfig.LoggerFamily;
				SavePWObject(objSite);
			}
			a_objConfig.FileName = Path.Combine(GetDirectoryPath(objSite), a_objConfig.GetCustomSectionName() + (a_bVirtual ? VIRTUAL_SETUP_EXTENSION : SETUP_EXTENSION));
			a_objConfig.CreateXmlDoc().Save(a_objConfig.FileName);
		}
		#endregion
	}
}
