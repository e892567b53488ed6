/*
 * The main window opens the database in a data folder, creates plug-in and export-format classes
 * from the DLLs beside the program, and then hosts them: it routes their commands, places their
 * menus, bars, panels, context menu items and settings pages, and keeps their modeless forms as
 * MDI children. The tree view is rebuilt from the database's root object on each tree change,
 * posted to the window's thread through the synchronisation context captured at construction.
 * Imports run through plug-in commands, exports through the formats, and a timer fires each
 * format's daily timed export. Plug-ins get the host before Init, and each gets Term when the
 * window closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using DalleRex.CommonData;
using DalleRex.CommonLib;
using DalleRex.DataBaseLibrary;
using DalleRex.PlugIn;
using Valmebex.Utilities;

namespace DalleRex
{
	/// <summary>
	/// The main window of the program and its host for the plug-ins: the object tree of the database, the menus,
	/// tool bars, status panels, context menus and settings pages of the plug-ins, and their forms as child windows.
	/// </summary>
	public class AppMainForm : Form, IHostBI
	{
		//----------------------------------------------------------------
		private const string EXPORT_SECTION = "Export";

		private DataBase m_objDataBase;
		private List<IPlugBI> m_objPlugIns = new List<IPlugBI>();
		private List<IPlugInFileFormat> m_objFileFormats = new List<IPlugInFileFormat>();
		/// <summary>
		/// Modeless plug-in forms, keyed by plug-in ID and form ID joined with a slash; an entry is
		/// removed when its form closes.
		/// </summary>
		private Dictionary<string, IPlugInForm> m_objOpenForms = new Dictionary<string, IPlugInForm>();
		/// <summary>
		/// Captured on the thread that builds the window, so that work started from other threads
		/// can be posted back to it.
		/// </summary>
		private SynchronizationContext m_objSynchronizationContext;
		private MainMenu m_objMainMenu = new MainMenu();
		private MenuItem m_mnuFile;
		private TreeView m_objTree = new TreeView();
		private ToolStripPanel m_objToolBarPanel = new ToolStripPanel();
		private StatusStrip m_objStatusBar = new StatusStrip();
		private ToolStripStatusLabel m_objStatusLabel = new ToolStripStatusLabel();
		private ToolStripProgressBar m_objProgressBar = new ToolStripProgressBar();
		/// <summary>
		/// Handed to each format as the exporting plug-in; all it carries is the host.
		/// </summary>
		private ExportPlugIn m_objExportPlugIn;
		private System.Windows.Forms.Timer m_objExportTimer = new System.Windows.Forms.Timer();
		/// <summary>
		/// When each format last ran its timed export. It is kept only in memory, so after a
		/// restart every format counts as not yet run.
		/// </summary>
		private Dictionary<IPlugInFileFormat, DateTime> m_objTimedExportsRun = new Dictionary<IPlugInFileFormat, DateTime>();

		//----------------------------------------------------------------
		/// <summary>Opens the database in the data folder and loads the plug-ins of the program's folder.</summary>
		public AppMainForm(string a_sDataFolder)
		{
			// When no context is current, a Windows Forms context is made so that posting still
			// has a target.
			m_objSynchronizationContext = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
			m_objDataBase = new DataBase(a_sDataFolder);
			m_objExportPlugIn = new ExportPlugIn(this);

			Text = "DalleRex - " + m_objDataBase.DataBaseLocation;
			Size = new Size(1000, 700);
			IsMdiContainer = true;
			Menu = m_objMainMenu;
			m_mnuFile = m_objMainMenu.MenuItems.Add("&File");
			m_mnuFile.MenuItems.Add("&Import...", delegate { ImportFiles(); });
			m_mnuFile.MenuItems.Add("&Export...", delegate { ExportSelected(); });
			m_mnuFile.MenuItems.Add("&Settings...", delegate { ShowSettings(); });
			m_mnuFile.MenuItems.Add("-");
			m_mnuFile.MenuItems.Add("E&xit", delegate { Close(); });
			// MdiList makes this menu list the open child forms. It stays last because JoinPlugIn
			// inserts new top menus before the last item.
			m_objMainMenu.MenuItems.Add("&Window").MdiList = true;

			m_objTree.Dock = DockStyle.Left;
			m_objTree.Width = 260;
			m_objTree.HideSelection = false;
			m_objTree.MouseUp += new MouseEventHandler(Tree_MouseUp);
			// The drag carries the PWObject from the node's Tag rather than the node, so a drop
			// target receives the object itself.
			m_objTree.ItemDrag += delegate(object sender, ItemDragEventArgs e) { m_objTree.DoDragDrop(((TreeNode)e.Item).Tag, DragDropEffects.Copy | DragDropEffects.Move); };
			m_objToolBarPanel.Dock = DockStyle.Top;
			m_objProgressBar.Visible = false;
			m_objStatusLabel.Spring = true;
			m_objStatusLabel.TextAlign = ContentAlignment.MiddleLeft;
			m_objStatusBar.Items.Add(m_objStatusLabel);
			m_objStatusBar.Items.Add(m_objProgressBar);
			// Docking is laid out from the last added control back, so the status bar takes the
			// bottom, the tool bar panel the top, and the tree the left of what remains.
			Controls.Add(m_objTree);
			Controls.Add(m_objToolBarPanel);
			Controls.Add(m_objStatusBar);

			// Posting defers the rebuild to the window's thread, whichever thread raises
			// TreeChanged.
			m_objDataBase.TreeChanged += delegate { m_objSynchronizationContext.Post(delegate { RefreshTree(); }, null); };
			RefreshTree();
			// The tree is filled before the plug-ins load, and they are loaded before the export
			// timer starts.
			LoadPlugIns(AppDomain.CurrentDomain.BaseDirectory);
			// Every 30 seconds the timer compares the current time with each format's export time.
			m_objExportTimer.Interval = 30000;
			m_objExportTimer.Tick += delegate { RunTimedExports(DateTime.Now); };
			m_objExportTimer.Start();
		}

		#region Plug-ins
		//----------------------------------------------------------------
		public DataBase DataBase { get { return m_objDataBase; } }
		public List<IPlugBI> PlugIns { get { return m_objPlugIns; } }
		public List<IPlugInFileFormat> FileFormats { get { return m_objFileFormats; } }
		public TreeView Tree { get { return m_objTree; } }

		//----------------------------------------------------------------
		/// <summary>
		/// Creates each plug-in class (IPlugBI, IPlugInFileFormat) of the assemblies in the folder, gives the
		/// plug-ins this host, starts them, joins their menus, bars and panels to the window, and sends the
		/// start-up commands. An assembly that cannot be loaded is logged and passed over.
		/// </summary>
		private void LoadPlugIns(string a_sFolder)
		{
			// Every DLL in the folder is tried; one without plug-in types adds nothing.
			foreach (string sFile in Directory.GetFiles(a_sFolder, "*.dll"))
			{
				Type[] objTypes;
				try
				{
					// GetTypes throws when the assembly or one of its types cannot be loaded; the
					// whole file is then skipped.
					objTypes = Assembly.LoadFrom(sFile).GetTypes();
				}
				catch (Exception ex)
				{
					ApplicationLog.Instance.Error("Plug-in assembly not loaded: " + sFile + ": " + ex.Message);
					continue;
				}
				foreach (Type objType in objTypes)
				{
					bool bPlugIn = typeof(IPlugBI).IsAssignableFrom(objType);
					bool bFileFormat = typeof(IPlugInFileFormat).IsAssignableFrom(objType);
					// A class may implement both interfaces, and one instance then goes into both
					// lists. A public parameterless constructor is required because
					// Activator.CreateInstance calls it.
					if ((bPlugIn || bFileFormat) && objType.IsClass && !objType.IsAbstract && objType.IsPublic && objType.GetConstructor(Type.EmptyTypes) != null)
					{
						try
						{
							object objPlugIn = Activator.CreateInstance(objType);
							if (bPlugIn)
							{
								m_objPlugIns.Add((IPlugBI)objPlugIn);
							}
							if (bFileFormat)
							{
								m_objFileFormats.Add((IPlugInFileFormat)objPlugIn);
							}
						}
						catch (Exception ex)
						{
							ApplicationLog.Instance.Error("Plug-in not created: " + objType.FullName + ": " + ex);
						}
					}
				}
			}
			// Host is set before Init so a plug-in can reach the host while it starts; bars and
			// menus are read only after Init.
			foreach (IPlugBI objPlugIn in m_objPlugIns)
			{
				objPlugIn.Host = this;
				objPlugIn.Init();
				JoinPlugIn(objPlugIn.MenuItems, objPlugIn.ToolBars, objPlugIn.StatusBarPanels);
			}
			// Format settings are applied after every plug-in has started and before the start-up
			// commands go out.
			LoadFileFormatSettings();
			// An empty target sends the command to every plug-in (see ExecuteReturn); the second
			// command passes the database as its argument.
			Execute(new PlugCmd(this, "", "postinitall", null));
			Execute(new PlugCmd(this, "", "initialisedatabasefinished", m_objDataBase));
		}

		//----------------------------------------------------------------
		/// <summary>Puts menu items under the main menu of their parent's name, and the bars and panels on the window.</summary>
		private void JoinPlugIn(PWMenuItem[] a_objMenuItems, PWToolBar[] a_objToolBars, PWStatusBarPanel[] a_objPanels)
		{
			// A null array counts as empty, since plug-ins and forms can return null for parts
			// they lack.
			foreach (PWMenuItem objItem in a_objMenuItems ?? new PWMenuItem[0])
			{
				MenuItem objParent = null;
				foreach (MenuItem objTop in m_objMainMenu.MenuItems)
				{
					// Texts are compared exactly, access-key ampersands included, and the last
					// matching top menu wins.
					if (objTop.Text == objItem.ParentMenuText)
					{
						objParent = objTop;
					}
				}
				if (objParent == null)
				{
					objParent = new MenuItem(objItem.ParentMenuText);
					// The new top menu goes before the last one, so the Window menu stays at the
					// end; with only File and Window present, the first new menu takes index 1.
					m_objMainMenu.MenuItems.Add(m_objMainMenu.MenuItems.Count - 1, objParent);
				}
				objParent.MenuItems.Add(objItem);
			}
			foreach (PWToolBar objToolBar in a_objToolBars ?? new PWToolBar[0])
			{
				// Docking is cleared so that the tool strip panel can lay out the bar itself.
				objToolBar.Dock = DockStyle.None;
				m_objToolBarPanel.Join(objToolBar);
			}
			foreach (PWStatusBarPanel objPanel in a_objPanels ?? new PWStatusBarPanel[0])
			{
				m_objStatusBar.Items.Add(objPanel);
			}
		}

		//----------------------------------------------------------------
		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// Each plug-in is told to stop before the base class finishes closing.
			foreach (IPlugBI objPlugIn in m_objPlugIns)
			{
				objPlugIn.Term();
			}
			base.OnFormClosed(e);
		}
		#endregion

		#region Tree
		//----------------------------------------------------------------
		/// <summary>The object selected in the tree, or null.</summary>
		public PWObject SelectedPWObject
		{
			get { return m_objTree.SelectedNode == null ? null : (PWObject)m_objTree.SelectedNode.Tag; }
		}

		//----------------------------------------------------------------
		/// <summary>Shows the database's object tree, keeping the selection.</summary>
		public void RefreshTree()
		{
			// The selection is read before the nodes are cleared, because clearing loses it.
			PWObject objSelected = SelectedPWObject;
			// BeginUpdate stops the tree redrawing while it is rebuilt node by node.
			m_objTree.BeginUpdate();
			m_objTree.Nodes.Clear();
			TreeNode objRootNode = AddNode(m_objTree.Nodes, m_objDataBase.RootPWObject, objSelected);
			objRootNode.ExpandAll();
			m_objTree.EndUpdate();
		}

		//----------------------------------------------------------------
		private TreeNode AddNode(TreeNodeCollection a_objNodes, PWObject a_objObject, PWObject a_objSelected)
		{
			TreeNode objNode = a_objNodes.Add(a_objObject.Name);
			objNode.Tag = a_objObject;
			foreach (PWObject objChild in a_objObject.Children)
			{
				AddNode(objNode.Nodes, objChild, a_objSelected);
			}
			// Selecting here restores the selection read before the rebuild, matched through the
			// object's Equals.
			if (a_objObject.Equals(a_objSelected))
			{
				m_objTree.SelectedNode = objNode;
			}
			return objNode;
		}

		//----------------------------------------------------------------
		/// <summary>A right click shows the plug-ins' context menu items for the kind of object clicked.</summary>
		private void Tree_MouseUp(object sender, MouseEventArgs e)
		{
			TreeNode objNode = m_objTree.GetNodeAt(e.X, e.Y);
			if (e.Button != MouseButtons.Right || objNode == null)
			{
				return;
			}
			// The clicked node becomes the selection first, so SelectedPWObject agrees with the
			// object the menu acts on.
			m_objTree.SelectedNode = objNode;
			ContextMenu objMenu = CreateContextMenu((PWObject)objNode.Tag);
			// An empty menu is not shown.
			if (objMenu.MenuItems.Count > 0)
			{
				objMenu.Show(m_objTree, e.Location);
			}
		}

		//----------------------------------------------------------------
		/// <summary>The plug-ins' context menu items for the object, each told the object.</summary>
		public ContextMenu CreateContextMenu(PWObject a_objObject)
		{
			ContextMenu objMenu = new ContextMenu();
			// The logger family comes from the object's associated site when there is one, and
			// otherwise from the object itself.
			PWObject objSite = a_objObject.GetAssociatedSite();
			string sLoggerFamily = objSite == null ? a_objObject.LoggerFamily : objSite.LoggerFamily;
			foreach (IPlugBI objPlugIn in m_objPlugIns)
			{
				foreach (PWContextMenuItem objItem in objPlugIn.ContextMenuItems(sLoggerFamily, a_objObject) ?? new PWContextMenuItem[0])
				{
					// Only items for the clicked object's kind are kept, and each is told the
					// object it acts on.
					if (objItem.ObjectType == a_objObject.DataObjectType)
					{
						objItem.SelectedObject = a_objObject;
						objMenu.MenuItems.Add(objItem);
					}
				}
			}
			return objMenu;
		}
		#endregion

		#region Import and export
		//----------------------------------------------------------------
		/// <summary>
		/// Lets the user pick files of a type that a plug-in imports ("$nativeimport"), and has it import them.
		/// </summary>
		public void ImportFiles()
		{
			List<KeyValuePair<IPlugBI, FileSelectInfo>> objEntries = GetImportEntries();
			if (objEntries.Count == 0)
			{
				Message("No plug-in imports files.");
				return;
			}
			using (OpenFileDialog objDialog = new OpenFileDialog())
			{
				List<string> objFilters = new List<string>();
				foreach (KeyValuePair<IPlugBI, FileSelectInfo> objEntry in objEntries)
				{
					objFilters.Add(objEntry.Value.Filter);
				}
				// Each entry gives one filter, and FilterIndex is one-based, so the second filter
				// gives index 2 and picks entry 1.
				objDialog.Filter = string.Join("|", objFilters.ToArray());
				objDialog.Multiselect = true;
				if (objDialog.ShowDialog(this) == DialogResult.OK)
				{
					ImportFiles(objEntries[objDialog.FilterIndex - 1].Key, objEntries[objDialog.FilterIndex - 1].Value, objDialog.FileNames);
				}
			}
		}

		//----------------------------------------------------------------
		/// <summary>The import entries ("getimportnativeinfo") of every plug-in that imports files.</summary>
		public List<KeyValuePair<IPlugBI, FileSelectInfo>> GetImportEntries()
		{
			List<KeyValuePair<IPlugBI, FileSelectInfo>> objEntries = new List<KeyValuePair<IPlugBI, FileSelectInfo>>();
			foreach (IPlugBI objPlugIn in m_objPlugIns)
			{
				PlugCmd objCmd = new PlugCmd(this, objPlugIn.PlugID, "getimportnativeinfo", null);
				// A plug-in counts only when it supports native import, handles the query and
				// answers with an ArrayList; any other answer is passed over.
				if (objPlugIn.Support("$nativeimport") && objPlugIn.Exec(objCmd) && objCmd.ArgOut is ArrayList)
				{
					foreach (FileSelectInfo objInfo in (ArrayList)objCmd.ArgOut)
					{
						objEntries.Add(new KeyValuePair<IPlugBI, FileSelectInfo>(objPlugIn, objInfo));
					}
				}
			}
			return objEntries;
		}

		//----------------------------------------------------------------
		/// <summary>Has the plug-in import the files ("importfile") for the entry, showing its progress.</summary>
		public void ImportFiles(IPlugBI a_objPlugIn, FileSelectInfo a_objEntry, string[] a_sFiles)
		{
			ImportNativeArg objArg = new ImportNativeArg();
			// The plug-in reports progress through the status bar's progress bar, which is shown
			// only for the import.
			objArg.UI = new PWProgressBar(m_objProgressBar.ProgressBar);
			objArg.FileSelectInfoTag = a_objEntry.Tag;
			objArg.Files = a_sFiles;
			m_objProgressBar.Visible = true;
			// The progress bar is hidden and the cursor reset even when the import throws; the
			// tree is refreshed only when it does not.
			try
			{
				a_objPlugIn.Exec(new PlugCmd(this, a_objPlugIn.PlugID, "importfile", objArg));
			}
			finally
			{
				m_objProgressBar.Visible = false;
				Cursor.Current = Cursors.Default;
			}
			RefreshTree();
		}

		//----------------------------------------------------------------
		/// <summary>
		/// Lets the user pick an export format, its advanced options and an output folder, and exports the
		/// selected object there.
		/// </summary>
		public void ExportSelected()
		{
			PWObject objSelected = SelectedPWObject;
			if (objSelected == null)
			{
				Message("Select an object to export.");
				return;
			}
			using (ExportForm objForm = new ExportForm(this, objSelected))
			{
				if (objForm.ShowDialog(this) == DialogResult.OK)
				{
					int nCount = Export(objForm.FileFormat, objSelected, objForm.OutputPath);
					Message(string.Format("{0}: {1} file(s) exported to {2}", objForm.FileFormat.DisplayName, nCount, objForm.OutputPath));
				}
			}
		}

		//----------------------------------------------------------------
		/// <summary>
		/// Exports the object with the format into the folder; the number of files written. The format gets the
		/// folder with a closing separator, as formats that put their file names straight after it need.
		/// </summary>
		public int Export(IPlugInFileFormat a_objFormat, PWObject a_objObject, string a_sOutputPath)
		{
			// Trimming and adding one separator leaves exactly one at the end, whether the folder
			// came with none or several.
			a_objFormat.OutputPath = a_sOutputPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return a_objFormat.ExportObject(a_objObject, m_objExportPlugIn);
		}

		//----------------------------------------------------------------
		/// <summary>Shows the format's advanced options and keeps them when the user accepts them.</summary>
		public DialogResult ShowAdvancedExportOptions(IWin32Window a_objOwner, IPlugInFileFormat a_objFormat)
		{
			DialogResult eResult = a_objFormat.ShowAdvancedExportOptions(a_objOwner, false);
			if (eResult == DialogResult.OK)
			{
				// Only an accepted dialog writes the settings file.
				SaveFileFormatSettings(a_objFormat);
			}
			return eResult;
		}

		//----------------------------------------------------------------
		/// <summary>Gives each format its settings, kept in the settings file under Export/FORMATID.</summary>
		private void LoadFileFormatSettings()
		{
			XmlElement objExport = new ConfigFile().GetXMLElement(EXPORT_SECTION);
			foreach (IPlugInFileFormat objFormat in m_objFileFormats)
			{
				// A missing Export section or format element leaves that format's settings as they
				// were.
				XmlElement objElement = objExport == null ? null : objExport[objFormat.FormatID];
				if (objElement != null)
				{
					objFormat.GetSettings(objElement);
				}
			}
		}

		//----------------------------------------------------------------
		public void SaveFileFormatSettings(IPlugInFileFormat a_objFormat)
		{
			ConfigFile objConfigFile = new ConfigFile();
			// The Export section is created when the settings file has none.
			XmlElement objExport = objConfigFile.GetXMLElement(EXPORT_SECTION) ?? objConfigFile.CreateElement(EXPORT_SECTION);
			XmlElement objElement = objExport[a_objFormat.FormatID];
			if (objElement != null)
			{
				// The old element is removed and a fresh one appended, so nothing from earlier
				// settings survives what SaveSettings writes.
				objExport.RemoveChild(objElement);
			}
			objElement = (XmlElement)objExport.AppendChild(objExport.OwnerDocument.CreateElement(a_objFormat.FormatID));
			a_objFormat.SaveSettings(objElement);
			// The whole settings file is written on each save.
			objConfigFile.Save();
		}
		//----------------------------------------------------------------
		/// <summary>
		/// Runs the timed export of each format whose time of day (UseTimer, ExportTime) has come and that has not
		/// run since: the whole tree into the format's output folder. The number of files written.
		/// </summary>
		public int RunTimedExports(DateTime a_dtNow)
		{
			int nCount = 0;
			foreach (IPlugInFileFormat objFormat in m_objFileFormats)
			{
				TimeSpan tsTime;
				DateTime dtTime;
				if (!objFormat.ExportSupport || !objFormat.UseTimer || string.IsNullOrEmpty(objFormat.ExportTime))
				{
					continue;
				}
				// ExportTime is read as a time span first, as in 14:30, and otherwise as a date
				// and time whose time of day is used; anything else skips the format.
				if (!TimeSpan.TryParse(objFormat.ExportTime, out tsTime))
				{
					if (!DateTime.TryParse(objFormat.ExportTime, out dtTime))
					{
						continue;
					}
					tsTime = dtTime.TimeOfDay;
				}
				// Example: at 14:31 with ExportTime 14:30, the due time is today at 14:30. With no
				// run recorded since, the export runs and is stamped 14:31; later ticks that day
				// find the last run at or after the due time and skip it.
				DateTime dtDue = a_dtNow.Date + tsTime;
				DateTime dtLastRun;
				if (a_dtNow >= dtDue && (!m_objTimedExportsRun.TryGetValue(objFormat, out dtLastRun) || dtLastRun < dtDue))
				{
					// The run is recorded before exporting, so an export that throws is not tried
					// again until the next day.
					m_objTimedExportsRun[objFormat] = a_dtNow;
					PWObject objRoot = m_objDataBase.RootPWObject;
					// The format gets the root's selected data start, then the whole tree is
					// exported into the format's own output folder.
					objFormat.CheckAutoExportDates(objRoot.SelectedDataStart, objRoot);
					nCount += Export(objFormat, objRoot, objFormat.OutputPath);
				}
			}
			return nCount;
		}
		#endregion

		#region Settings
		//----------------------------------------------------------------
		/// <summary>Shows the settings pages of the plug-ins; OK applies them.</summary>
		public void ShowSettings()
		{
			using (Form objDialog = CreateSettingsDialog())
			{
				if (objDialog.ShowDialog(this) == DialogResult.OK)
				{
					// Only OK sends ApplyProperties to the plug-ins and forms.
					ApplyProperties();
				}
			}
		}

		//----------------------------------------------------------------
		public Form CreateSettingsDialog()
		{
			Form objDialog = new Form();
			objDialog.Text = "Settings";
			objDialog.Size = new Size(640, 480);
			TabControl objTabs = new TabControl();
			objTabs.Dock = DockStyle.Fill;
			foreach (IPlugBI objPlugIn in m_objPlugIns)
			{
				// The pages are the plug-ins' own tab pages, added in plug-in order.
				foreach (PWTabPage objPage in objPlugIn.PropertyPages ?? new PWTabPage[0])
				{
					objTabs.TabPages.Add(objPage);
				}
			}
			FlowLayoutPanel objButtons = new FlowLayoutPanel();
			objButtons.Dock = DockStyle.Bottom;
			objButtons.FlowDirection = FlowDirection.RightToLeft;
			objButtons.Height = 36;
			Button objCancel = new Button();
			objCancel.Text = "Cancel";
			objCancel.DialogResult = DialogResult.Cancel;
			Button objOK = new Button();
			objOK.Text = "OK";
			objOK.DialogResult = DialogResult.OK;
			objButtons.Controls.Add(objCancel);
			objButtons.Controls.Add(objOK);
			// The tabs are added before the button panel, so the panel is docked first at the
			// bottom and the tabs fill the rest.
			objDialog.Controls.Add(objTabs);
			objDialog.Controls.Add(objButtons);
			objDialog.AcceptButton = objOK;
			objDialog.CancelButton = objCancel;
			return objDialog;
		}

		//----------------------------------------------------------------
		/// <summary>Tells the plug-ins and their open forms that the settings were accepted.</summary>
		public void ApplyProperties()
		{
			PlugInPropertiesEventArgs objArgs = new PlugInPropertiesEventArgs();
			foreach (IPlugBI objPlugIn in m_objPlugIns)
			{
				objPlugIn.ApplyProperties(this, objArgs);
			}
			// The open forms are copied first, so a form that closes while applying cannot change
			// the dictionary during the loop.
			foreach (IPlugInForm objForm in new List<IPlugInForm>(m_objOpenForms.Values))
			{
				objForm.ApplyProperties(this, objArgs);
			}
		}
		#endregion

		#region IHostBI
		//----------------------------------------------------------------
		public AppInfo GetAppInfo()
		{
			AppInfo objInfo = new AppInfo();
			objInfo.Database = m_objDataBase;
			objInfo.DataFolder = m_objDataBase.DataBaseLocation;
			return objInfo;
		}

		//----------------------------------------------------------------
		public Form MainForm
		{
			get { return this; }
		}

		//----------------------------------------------------------------
		public IPlugInForm CreatePlugInForm(IPlugBI a_objPlugIn, int a_iFormID, object a_objData, PlugInFormFlags a_eFlags = PlugInFormFlags.None)
		{
			IPlugInForm objPlugInForm = a_objPlugIn.CreateForm(a_iFormID, a_objData);
			Form objForm = objPlugInForm as Form;
			// A result that is null or not a Form is returned as it is, without being shown or
			// kept.
			if (objPlugInForm == null || objForm == null)
			{
				return objPlugInForm;
			}
			// When CloseAfterCreate is set, the form is disposed at once and never shown, but the
			// caller still gets the object.
			if (objPlugInForm.CloseAfterCreate)
			{
				objForm.Dispose();
				return objPlugInForm;
			}
			if ((a_eFlags & PlugInFormFlags.Modal) != 0)
			{
				// A modal form has closed by the time this returns and is not kept among the open
				// forms.
				objForm.ShowDialog(this);
				return objPlugInForm;
			}
			// For example, form 3 of a plug-in with the ID "Chart" has the key "Chart/3"; a second
			// form with that key replaces the first in the dictionary.
			string sKey = a_objPlugIn.PlugID + "/" + a_iFormID;
			m_objOpenForms[sKey] = objPlugInForm;
			objForm.FormClosed += delegate
			{
				// The check keeps a closing older form from removing a newer form under the same
				// key.
				if (m_objOpenForms.ContainsKey(sKey) && m_objOpenForms[sKey] == objPlugInForm)
				{
					m_objOpenForms.Remove(sKey);
				}
			};
			// Only the form's bars and panels join the window, as no menu items are passed.
			JoinPlugIn(null, objPlugInForm.ToolBars, objPlugInForm.StatusBarPanels);
			// MdiParent is set before Show so that the form opens as a child of this window.
			objForm.MdiParent = this;
			objForm.Show();
			return objPlugInForm;
		}

		//----------------------------------------------------------------
		public IPlugInForm GetPlugInForm(IPlugBI a_objPlugIn, int a_iFormID)
		{
			IPlugInForm objForm;
			return m_objOpenForms.TryGetValue(a_objPlugIn.PlugID + "/" + a_iFormID, out objForm) ? objForm : null;
		}

		//----------------------------------------------------------------
		public bool Execute(PlugCmd a_objPlugCmd)
		{
			ArrayList objArgsOut;
			return ExecuteReturn(a_objPlugCmd, out objArgsOut);
		}

		//----------------------------------------------------------------
		public bool ExecuteReturn(PlugCmd a_objPlugCmd, out ArrayList a_objArgsOut)
		{
			a_objArgsOut = new ArrayList();
			bool bHandled = false;
			// Commands for "DataBase" go only to the database, and the command itself is the one
			// entry of the answer list.
			if (a_objPlugCmd.Target == "DataBase")
			{
				bHandled = m_objDataBase.Exec(a_objPlugCmd);
				a_objArgsOut.Add(a_objPlugCmd);
				return bHandled;
			}
			foreach (IPlugBI objPlugIn in new List<IPlugBI>(m_objPlugIns))
			{
				// An empty target reaches every plug-in; otherwise only plug-ins whose ID matches,
				// ignoring case. The list is copied so that a change to it during a command cannot
				// break the loop.
				if (string.IsNullOrEmpty(a_objPlugCmd.Target) || string.Equals(objPlugIn.PlugID, a_objPlugCmd.Target, StringComparison.OrdinalIgnoreCase))
				{
					// ArgOut is cleared before each plug-in so that one plug-in's answer is not
					// taken for the next one's.
					a_objPlugCmd.ArgOut = null;
					if (objPlugIn.Exec(a_objPlugCmd))
					{
						bHandled = true;
						// Each answer is copied into a new command, since the shared command is
						// reused for the next plug-in; the result is true when any plug-in handled
						// it.
						PlugCmd objReply = new PlugCmd(a_objPlugCmd.Source, a_objPlugCmd.Target, a_objPlugCmd.Cmd, a_objPlugCmd.ArgIn);
						objReply.ArgOut = a_objPlugCmd.ArgOut;
						a_objArgsOut.Add(objReply);
					}
				}
			}
			return bHandled;
		}

		//----------------------------------------------------------------
		/// <summary>Shows the message on the status bar; from another thread (the SMS plug-in's), on the window's thread.</summary>
		public void Message(string a_sMessage)
		{
			if (InvokeRequired)
			{
				// From another thread, the call is queued with BeginInvoke and returns at once, so
				// the text appears later.
				BeginInvoke(new Action<string>(Message), a_sMessage);
				return;
			}
			m_objStatusLabel.Text = a_sMessage;
		}

		//----------------------------------------------------------------
		public void WarningMessage(string a_sMessage)
		{
			Message(a_sMessage);
		}

		//----------------------------------------------------------------
		public void ErrorMessage(string a_sMessage)
		{
			ErrorMessage(false, a_sMessage);
		}

		//----------------------------------------------------------------
		/// <summary>
		/// Logs the error and shows it on the status bar, and in a message box when asked; from another thread, on the
		/// window's thread.
		/// </summary>
		public void ErrorMessage(bool a_bShow, string a_sMessage)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Action<bool, string>(ErrorMessage), a_bShow, a_sMessage);
				return;
			}
			// The error is logged before it reaches the status bar, and it is logged whether or
			// not a box is shown.
			ApplicationLog.Instance.Error(a_sMessage);
			m_objStatusLabel.Text = a_sMessage;
			if (a_bShow)
			{
				// The box has the window's title as its caption.
				ModelessMessageBox.Show(a_sMessage, Text);
			}
		}

		//----------------------------------------------------------------
		public SynchronizationContext GetSynchronizationContext()
		{
			return m_objSynchronizationContext;
		}
		#endregion

		//----------------------------------------------------------------
		/// <summary>
		/// The plug-in that the host hands to an export format as the one exporting (IPlugInFileFormat.ExportObject):
		/// it gives the format the host.
		/// </summary>
		private class ExportPlugIn : IPlugBI
		{
			private IHostBI m_objHost;

			public ExportPlugIn(IHostBI a_objHost) { m_objHost = a_objHost; }
			public string PlugID { get { return "Export"; } }
			public string Name { get { return "Export"; } }
			public string Version { get { return "1.0"; } }
			public IHostBI Host { get { return m_objHost; } set { m_objHost = value; } }
			/// <summary>
			/// No command is handled and no action is supported; apart from Host, every member
			/// returns null or does nothing.
			/// </summary>
			public bool Exec(PlugCmd a_objPlugCommand) { return false; }
			public bool Support(string a_sAction) { return false; }
			public void Init() { }
			public void Term() { }
			public IPlugInForm CreateForm(int a_iPlugInFormID, object a_objData) { return null; }
			public void ApplyProperties(object sender, PlugInPropertiesEventArgs e) { }
			public PWStatusBarPanel[] StatusBarPanels { get { return null; } }
			public PWToolBar[] ToolBars { get { return null; } }
			public PWMenuItem[] MenuItems { get { return null; } }
			public PWContextMenuItem[] ContextMenuItems(string a_sLoggerFamily, PWObject a_objPWObject) { return null; }
			public PWTabPage[] PropertyPages { get { return null; } }
		}
	}
}
