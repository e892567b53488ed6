/*
 * Edits one derived site in an MDI child form: its name, group, input and output flows, the
 * cumulative option, and gap filling of missing values in derived flows. ShowInstance keeps at
 * most one form open through a static field. The form loads a working DerivedSite and keeps a
 * Clone of it as a baseline, which is how unsaved changes are detected. Each edit changes the
 * working copy, then RefreshAll or a narrower Refresh method redraws the lists, labels, values and
 * buttons, with m_bUserEntry cleared so that control events raised by the code are ignored.
 * Database remove, rename and update events reload the site through BeginInvoke, or close the form
 * when the site itself is removed.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Resources;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using DalleRex.DataBaseLibrary;
using DalleRex.CommonData;
using DalleRex.PlugIn;
using Valmebex.CommonStuff;
namespace Valmebex.DerivedSite
{
	public class DerivedSiteView : System.Windows.Forms.Form
	{
		/// <summary>
		/// BeginInvoke targets: CloseDelegate matches Close, and LoadSiteDelegate matches LoadSite
		/// so a reload can be queued with its bNew argument.
		/// </summary>
		private delegate void CloseDelegate();
		private delegate void LoadSiteDelegate(bool bNew);
		/// <summary>
		/// In a static initializer the current method's declaring type is this class, so strings
		/// come from the "Language" resource in this class's namespace. The manager is shared by
		/// every instance.
		/// </summary>
		private static ResourceManager	M_ResourceManager = new ResourceManager(MethodInfo.GetCurrentMethod().DeclaringType.Namespace + ".Language", Assembly.GetExecutingAssembly());
		/// <summary>
		/// Lets other classes read strings from the same resource set.
		/// </summary>
		public static ResourceManager GetResourceManager()
		{
			return M_ResourceManager;
		}
		/// <summary>
		/// Caps the measurement list. RefreshValues checks the count before each row, so it shows
		/// 2001 value rows (counts 0 to 2000) and then adds one "..." row.
		/// </summary>
		private static int	M_MaxValuesToDisplay = 2000;
		/// <summary>
		/// The single open view. It is cleared in DerivedSiteView_Closed so the next ShowInstance
		/// builds a new form.
		/// </summary>
		private static DerivedSiteView	M_Instance;
		/// <summary>
		/// Baseline copy taken at load and after each save. RefreshButtons compares the working
		/// copy against it to enable Save, and OnPWObjectDelete matches its name.
		/// </summary>
		private DerivedSite	m_DerivedSiteOriginal;
		/// <summary>
		/// Working copy that every add, delete, fill and rename changes.
		/// </summary>
		private	DerivedSite	m_DerivedSite;
		/// <summary>
		/// Flow shown in the details panel. It may come from any of the three lists, and is null
		/// after that flow is deleted.
		/// </summary>
		private Flow			m_SelectedFlow;
		private	DataBase		m_DataBase;
		private IHostBI			m_objHost;
		/// <summary>
		/// True only while buttonSave_Click runs Save, so database events raised by the save do not
		/// reload the form.
		/// </summary>
		private bool			m_bSaving;
		private PWObject		m_PWObject;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ColumnHeader columnHeaderName;
		private System.Windows.Forms.ColumnHeader columnHeaderStart;
		private System.Windows.Forms.ColumnHeader columnHeaderEnd;
		private System.Windows.Forms.ColumnHeader columnHeaderUnit;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		private System.Windows.Forms.ColumnHeader columnHeader6;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ColumnHeader columnHeaderValue;
		private System.Windows.Forms.ColumnHeader columnHeaderManual;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.ColumnHeader columnHeaderDate;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader7;
		private System.Windows.Forms.ColumnHeader columnHeader11;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.Label label20;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Button buttonAddGroup;
		private System.Windows.Forms.Button buttonAddInputFlow;
		private ValmebexListView listViewInputFlows;
		private ValmebexListView listViewOutputFlows;
		private ValmebexListView listViewDerivedFlows;
		private System.Windows.Forms.TextBox textBoxSiteName;
		private System.Windows.Forms.Label label1StartDate;
		private System.Windows.Forms.Label labelEndDate;
		private ValmebexLabel labelGroup;
		private System.Windows.Forms.CheckBox checkBoxCumulative;
		private System.Windows.Forms.Button buttonDeleteInputFlow;
		private System.Windows.Forms.Button buttonDeleteOutputFlow;
		private System.Windows.Forms.Button buttonAddOutputFlow;
		private System.Windows.Forms.Label labelFlowDetailsInterval;
		private System.Windows.Forms.Label labelFlowDetailsUnits;
		private ValmebexListView listViewFlowMeasurements;
		private System.Windows.Forms.Button buttonFill;
		private System.Windows.Forms.DateTimePicker dateTimePickerFillFrom;
		private System.Windows.Forms.DateTimePicker dateTimePickerCopiedFrom;
		private System.Windows.Forms.DateTimePicker dateTimePickerTo;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.PictureBox pictureBox2;
		private ValmebexLabel labelSubgroup;
		private System.Windows.Forms.ErrorProvider errorProvider1;
		private ValmebexNumericEntryField textBoxUserValue;
		private System.Windows.Forms.Label labelFillFrom;
		private System.Windows.Forms.Label labelTo;
		private System.Windows.Forms.Label labelCopiedFrom;
		private System.Windows.Forms.Label labelValue;
		private System.Windows.Forms.ComboBox comboBoxGapFillMethod;
		private System.Windows.Forms.Label labelFlowInterval;
		private System.Windows.Forms.Button buttonSave;
		private System.Windows.Forms.Label labelFlowEndDate;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label labelFlowStartDate;
		private System.Windows.Forms.Label label9;
		private ValmebexLabel labelFlow;
		private System.Windows.Forms.Label labelUnits;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label labelIntervalMinutes;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label labelIsSynthesised;
		private System.Windows.Forms.ComboBox comboBoxMissingValuesDate;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.DateTimePicker dateTimePickerValuesStartDate;
		private System.Windows.Forms.GroupBox groupGapfill;
		private System.Windows.Forms.Label label1MissingDataDates;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
		private System.Windows.Forms.Label labelIsCumulative;
		private System.Windows.Forms.Label label12;
		/// <summary>
		/// Reuses the open form when it shows the same site. Otherwise it closes that form, and the
		/// Closed handler nulls M_Instance. If the user cancels at the unsaved-changes prompt,
		/// Closed never runs and M_Instance stays set, so the old form is shown again instead of a
		/// new one. bNew only matters when a new form is built.
		/// </summary>
		public static void ShowInstance(DataBase dataBase, PWObject pwObject, IHostBI objHost, bool bNew)
		{
			if (M_Instance == null || M_Instance.IsSameSite(pwObject) == false)
			{
				if (M_Instance != null)
				{
					M_Instance.Close();
				}
				if (M_Instance == null)
				{
					M_Instance = new DerivedSiteView(dataBase, pwObject, objHost, bNew);
				}
			}
			// Runs for both new and reused forms, bringing the view forward.
			M_Instance.Show();
			M_Instance.Focus();
			M_Instance.BringToFront();
		}
		private bool IsSameSite(PWObject pwObject)
		{
			return m_DerivedSite.IsSame(pwObject);
		}
		/// <summary>
		/// Earliest day of data blocks listed in the measurement view. It is set from the selected
		/// flow's start, the missing-range combo, or the start date picker.
		/// </summary>
		private DateTime m_ValuesStartDate = DateRange.GetMinDateTime();
		/// <summary>
		/// Cleared while code changes controls. Change handlers that check it then skip their work,
		/// which stops them from re-entering the refresh methods.
		/// </summary>
		private bool m_bUserEntry = true;
		/// <summary>
		/// Stays true until the Load event. Until then OnSelection ignores selections, and
		/// RefreshAll passes true as bSelectedFlowChanged so the first refresh sets up the pickers
		/// and gap fill from the selected flow.
		/// </summary>
		private bool m_bInitialising = true;
		/// <summary>
		/// InitializeComponent must run before any control is touched. LoadSite runs last because
		/// it fills the controls. DerivedSite.M_AppMainForm must already be set, as it becomes the
		/// MDI parent.
		/// </summary>
		private DerivedSiteView(DataBase dataBase, PWObject pwObject, IHostBI objHost, bool bNew)
		{
			Cursor	cursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			InitializeComponent();
			m_DataBase = dataBase;
			m_objHost = objHost;
			m_PWObject = pwObject;
			// These three subscriptions are removed again in Dispose with matching delegates.
			m_DataBase.OnRemovePWObjectEventHandler		+= new RemovePWObjectEventHandler(OnPWObjectDelete);
			m_DataBase.OnRenamePWObjectEventHandler		+= new RenamePWObjectEventHandler(OnPWObjectRename);
			m_DataBase.OnExportDataPostPWObjectCreationEventHandler += new ExportDataPostPWObjectCreationEventHandler(OnPWObjectUpdate);
			MdiParent = DerivedSite.M_AppMainForm;
			DerivedSite.M_AppMainForm.LayoutMdi(MdiLayout.ArrangeIcons);
			InitialiseTooltips();
			LoadSite(bNew);
			listViewDerivedFlows.Select();
			Cursor.Current = cursor;
		}
		/// <summary>
		/// The group and flow buttons show only images, so their tooltips come from resource
		/// strings.
		/// </summary>
		private void InitialiseTooltips()
		{
			toolTip1.SetToolTip(this.buttonAddGroup, M_ResourceManager.GetString("srChangeGroup"));
			toolTip1.SetToolTip(this.buttonAddInputFlow, M_ResourceManager.GetString("srAddFlow"));
			toolTip1.SetToolTip(this.buttonDeleteInputFlow, M_ResourceManager.GetString("srDeleteFlow"));
			toolTip1.SetToolTip(this.buttonAddOutputFlow, M_ResourceManager.GetString("srAddFlow"));
			toolTip1.SetToolTip(this.buttonDeleteOutputFlow, M_ResourceManager.GetString("srDeleteFlow"));
		}
		/// <summary>
		/// Builds a fresh site from the database and snapshots the baseline. Initialise must run
		/// before the combo search, because it fills the combo with the GapFillMethod instances
		/// being searched.
		/// </summary>
		private void LoadSite(bool bNew)
		{
			m_DerivedSite = new DerivedSite(m_DataBase, m_PWObject, bNew);
			m_DerivedSiteOriginal = m_DerivedSite.Clone();
			Initialise();
			m_SelectedFlow = m_DerivedSite.GetAverageDerivedFlow();
			GapFillMethod.eType	eMethod = m_DerivedSite.GetGapFillMethod().m_eType;
			// Walks the combo items until one has the site's method type. The site's type must be
			// one of the types GetInstances supplies.
			IEnumerator enumerator = comboBoxGapFillMethod.Items.GetEnumerator();
			enumerator.MoveNext();
			while ((enumerator.Current as GapFillMethod).m_eType != eMethod)
			{
				enumerator.MoveNext();
			}
			comboBoxGapFillMethod.SelectedItem = enumerator.Current;
			RefreshAll();
		}
		/// <summary>
		/// &amp;&amp; binds tighter than ||, so the reload happens when the object is a logging
		/// function contained in this site, or when its name equals the site's name.
		/// </summary>
		private void OnPWObjectChanged(PWObject pwObject)
		{
			if (m_bSaving == true)
			{
				return;
			}
			if ((pwObject.IsLoggingFunction() == true)   &&
				(m_DerivedSite.ContainsFlow(pwObject)  == true) ||
				(pwObject.Name					   ==  m_DerivedSite.Name))
			{
				Restart(m_DataBase, m_objHost, m_PWObject);
			}
		}
		/// <summary>
		/// Queues LoadSite(false) with BeginInvoke. The reload then runs after the database event
		/// handler returns, on the form's thread. false reloads the existing site.
		/// </summary>
		private void Restart(DataBase m_DataBase, IHostBI m_objHost, PWObject m_PWObject)
		{
			this.BeginInvoke(new LoadSiteDelegate(LoadSite), new object[] {false});
		}
		/// <summary>
		/// Compares against the baseline name, which matches the name the site was loaded or last
		/// saved under. The close is queued rather than run inside the event.
		/// </summary>
		private void OnPWObjectDelete(object Sender, PWObjectEventArgs e)
		{
			if (e.PWObject.Name == m_DerivedSiteOriginal.Name)
			{
				this.BeginInvoke(new CloseDelegate(Close), new object[] {});
				return;
			}
			OnPWObjectChanged(e.PWObject);
		}
		/// <summary>
		/// Uses the same precedence as OnPWObjectChanged, but matches the old name, since the event
		/// carries both names.
		/// </summary>
		private void OnPWObjectRename(object sender, RenamePWObjectEventArgs e)
		{
			if (m_bSaving == true)
			{
				return;
			}
			if ((e.PWObject.IsLoggingFunction() == true)   &&
				(m_DerivedSite.ContainsFlow(e.PWObject)  == true) ||
				(e.OldName == m_DerivedSite.Name))
			{
				Restart(m_DataBase, m_objHost, m_PWObject);
			}
		}
		private void OnPWObjectUpdate(object sender, UpdatePWObjectEventArgs e)
		{
			OnPWObjectChanged(e.PWObject);
		}
		/// <summary>
		/// Runs with m_bUserEntry cleared, so clearing the name and selecting index 0 do not run
		/// the text and combo handlers' main work. The combo gets fresh instances from
		/// GetInstances. The display members name properties of GapFillMethod and DateRange.
		/// </summary>
		private void Initialise()
		{
			m_bUserEntry = false;
			textBoxSiteName.Text = "";
			comboBoxGapFillMethod.Items.Clear();
			comboBoxGapFillMethod.DisplayMember = "TypeString";
			comboBoxGapFillMethod.Items.AddRange(GapFillMethod.GetInstances().ToArray());
			comboBoxGapFillMethod.SelectedIndex = 0;
			comboBoxMissingValuesDate.DisplayMember = "StartString";
			m_bUserEntry = true;
		}
		/// <summary>
		/// Selects the first item whose Flow IsEqualTo m_SelectedFlow. If the selected flow lives
		/// in another list, nothing matches and the list keeps its current selection.
		/// </summary>
		private void SetFlowSelection(ListView listView)
		{
			listView.BeginUpdate();
			foreach (ListViewItem item in listView.Items)
			{
				if ((((item.Tag as Flow).IsEqualTo(m_SelectedFlow) == true) &&
					(item.Selected == false)))
				{
					item.Selected = true;
					break;
				}
			}
			listView.EndUpdate();
		}
		/// <summary>
		/// Fresh selections only take effect after Load. The values start date resets to the new
		/// flow's start, and the details refresh with bSelectedFlowChanged true so the pickers,
		/// missing ranges and gap fill follow the new flow.
		/// </summary>
		private void OnSelection(ListView listView, bool bEnterEvent)
		{
			if (m_bInitialising == true)
			{
				return;
			}
			if (listView.SelectedItems.Count > 0)
			{
				m_bUserEntry = false;
				m_SelectedFlow = listView.SelectedItems[0].Tag as Flow;
				// Only a Tag that is not a Flow leaves m_SelectedFlow null here. The previous
				// start date is then kept.
				m_ValuesStartDate = (m_SelectedFlow != null) ? m_SelectedFlow.GetStartDateTime() : m_ValuesStartDate;
				RefreshSiteDetails();
				RefreshFlowDetails(true, true);
				m_bUserEntry = true;
			}
		}
		/// <summary>
		/// Source flows fill the Start, End, Units and Interval columns. Derived flows fill only
		/// the single Yes/No column that listViewDerivedFlows has. Interval uses integer minutes,
		/// so 900 s shows 15 and 90 s shows 1.
		/// </summary>
		private ListViewItem NewListViewItem(Flow flow)
		{
			ListViewItem	item = new ListViewItem(flow.GetFullName(), 0);
			item.Tag = flow;
			if (flow.IsDerivedFlow() == false)
			{
				item.SubItems.Add(flow.GetStartDateTime().ToString());
				item.SubItems.Add(flow.GetEndDateTime().ToString());
				item.SubItems.Add(flow.GetUnits().Abreviation);
				item.SubItems.Add((flow.GetIntervalSeconds()/60).ToString());
			}
			else
			{
				item.SubItems.Add((flow.IsSyntheticCumulative() == true) ? M_ResourceManager.GetString("srYes") : M_ResourceManager.GetString("srNo"));
			}
			item.ToolTipText = flow.GetFullName();
			return item;
		}
		/// <summary>
		/// Lists are rebuilt first because RefreshSiteDetails reads listViewDerivedFlows'
		/// selection. Buttons come last so they reflect the updated combo and flows.
		/// m_bInitialising is true only for the load-time refresh.
		/// </summary>
		private void RefreshAll()
		{
			m_bUserEntry = false;
			RefreshFlows();
			RefreshFlowDetails(true, m_bInitialising);
			RefreshSiteDetails();
			RefreshButtons();
			m_bUserEntry = true;
		}
		private void RefreshFlows()
		{
			RefreshFlow(listViewInputFlows, m_DerivedSite.InputFlows);
			RefreshFlow(listViewOutputFlows, m_DerivedSite.OutputFlows);
			RefreshFlow(listViewDerivedFlows, m_DerivedSite.DerivedFlows);
		}
		/// <summary>
		/// After Clear nothing is selected, so every non-empty list gets its first row selected.
		/// SetFlowSelection then moves the selection to m_SelectedFlow if that flow is in this
		/// list. These lists are single-select, so the later selection replaces the first.
		/// </summary>
		private void RefreshFlow(ListView listView, ArrayList flows)
		{
			listView.BeginUpdate();
			listView.Items.Clear();
			foreach (Flow flow in flows)
			{
				ListViewItem listViewItem = NewListViewItem(flow);
				listView.Items.Add(listViewItem);
			}
			if (listView.SelectedItems.Count == 0 && listView.Items.Count > 0)
			{
				listView.Items[0].Selected = true;
			}
			SetFlowSelection(listView);
			listView.EndUpdate();
		}
		private void RefreshSiteDetails()
		{
			textBoxSiteName.Text = m_DerivedSite.Name;
            // A new site shows only the prefix, because it has no stored name yet.
            Text = M_ResourceManager.GetString("srDerivedSite") + " - " + (m_DerivedSite.IsNew() ? "" : m_DerivedSite.Name);
			PWObject group		= m_DerivedSite.GetGroup(ObjectType.GROUP);
			PWObject subGroup	= m_DerivedSite.GetGroup(ObjectType.SUBGROUP);
			labelGroup.Text		= (group != null) ? group.Name : "";
			labelSubgroup.Text	= (subGroup != null) ? subGroup.Name : "";
			checkBoxCumulative.Checked = m_DerivedSite.IncludeCumulative;
			// The site's dates are taken for the cumulative kind of the selected flow. A result
			// equal to DateRange's minimum means no date, and the label is left blank. The end
			// label uses the same test.
			label1StartDate.Text = ((m_SelectedFlow == null) || (m_DerivedSite.GetStartDateTime(m_SelectedFlow.IsCumulative()) == DateRange.GetMinDateTime())) ? "" : m_DerivedSite.GetStartDateTime(m_SelectedFlow.IsCumulative()).ToString();
			labelEndDate.Text = ((m_SelectedFlow == null) || (m_DerivedSite.GetEndDateTime(m_SelectedFlow.IsCumulative()) == DateRange.GetMinDateTime())) ? "" : m_DerivedSite.GetEndDateTime(m_SelectedFlow.IsCumulative()).ToString();

			// Units and interval follow the selection in the derived flows list, not
			// m_SelectedFlow, so they stay on the derived flow while an input flow is selected.
			Flow flow = listViewDerivedFlows.SelectedItems.Count > 0 ? listViewDerivedFlows.SelectedItems[0].Tag as Flow : null;
			bool bIsCumulative = (flow == null) ? false : flow.IsCumulative();
			labelUnits.Text = m_DerivedSite.GetUnits(bIsCumulative).Abreviation;
			labelIntervalMinutes.Text = (m_DerivedSite.GetIntervalSeconds(bIsCumulative) / 60).ToString();
		}
		/// <summary>
		/// Labels are blanked when no flow is selected. When bSelectedFlowChanged is true,
		/// m_SelectedFlow must be non-null, because its start date is read unconditionally.
		/// </summary>
		private void RefreshFlowDetails(bool bUpdateValues, bool bSelectedFlowChanged)
		{
			labelFlow.Text				= (m_SelectedFlow != null) ? m_SelectedFlow.GetFullName() : "";
			labelFlowInterval.Text		= (m_SelectedFlow != null) ? (m_SelectedFlow.GetIntervalSeconds()/60).ToString() : "";
			labelFlowDetailsUnits.Text	= (m_SelectedFlow != null) ? m_SelectedFlow.GetUnits().Abreviation : "";
			labelFlowStartDate.Text		= (m_SelectedFlow != null) ? m_SelectedFlow.GetStartDateTime().ToString() : "";
			labelFlowEndDate.Text		= (m_SelectedFlow != null) ? m_SelectedFlow.GetEndDateTime().ToString() : "";
			labelIsSynthesised.Text		= ((m_SelectedFlow != null) && m_SelectedFlow.IsSyntheticCumulative()) ? M_ResourceManager.GetString("srYes") : M_ResourceManager.GetString("srNo");
			labelIsCumulative.Text		= ((m_SelectedFlow != null) && m_SelectedFlow.IsCumulative())		   ? M_ResourceManager.GetString("srYes") : M_ResourceManager.GetString("srNo");

			DateTime maxDate			= (m_SelectedFlow != null) ? m_SelectedFlow.GetEndDateTime()   : DateRange.GetMaxDateTime();
			DateTime minDate			= (m_SelectedFlow != null) ? m_SelectedFlow.GetStartDateTime() : DateRange.GetMinDateTime();
			SetMaxAndMinDates(dateTimePickerValuesStartDate, maxDate, minDate);
			if (bSelectedFlowChanged == true)
			{
				dateTimePickerValuesStartDate.Value = m_SelectedFlow.GetStartDateTime();
			}
			// If the picker value falls outside the new bounds, it is reset to MinDate. For
			// example, a flow spanning 1 to 10 Jan with a previous value of 20 Jan shows 1 Jan.
			DateTime dateTime				= dateTimePickerValuesStartDate.Value;
			dateTimePickerValuesStartDate.Value	= ((dateTime < dateTimePickerValuesStartDate.MinDate) || (dateTime > dateTimePickerValuesStartDate.MaxDate)) ? dateTimePickerValuesStartDate.MinDate : dateTime;

			RefreshMissingValuesDates(bSelectedFlowChanged);
			RefreshGapFill(bSelectedFlowChanged);
			if (bUpdateValues == true)
			{
				RefreshValues(false);
			}
		}
		/// <summary>
		/// A DateTimePicker throws when MinDate would exceed MaxDate, so the bounds are first
		/// widened to DateRange's full span. Both requested dates are then clamped into that span
		/// before being applied. For example, a max below DateRange's minimum becomes that minimum.
		/// </summary>
		private void SetMaxAndMinDates(DateTimePicker dateTimePicker, DateTime max, DateTime min)
		{
			dateTimePicker.MaxDate	= DateRange.GetMaxDateTime();
			dateTimePicker.MinDate	= DateRange.GetMinDateTime();
			max						= (max > dateTimePicker.MaxDate) ? dateTimePicker.MaxDate : max;
			max						= (max < dateTimePicker.MinDate) ? dateTimePicker.MinDate : max;
			min						= (min > dateTimePicker.MaxDate) ? dateTimePicker.MaxDate : min;
			min						= (min < dateTimePicker.MinDate) ? dateTimePicker.MinDate : min;
			dateTimePicker.MinDate	= min;
			dateTimePicker.MaxDate	= max;
		}
		/// <summary>
		/// The combo appears only when the flow has missing ranges. The list is rebuilt with
		/// DateRange.None() first, and the previous choice is kept only if an entry equal to it
		/// gets selected. Otherwise it falls back to index 0. On a flow change, index 0 is chosen
		/// before rebuilding, so the list effectively resets to the None entry.
		/// </summary>
		private void RefreshMissingValuesDates(bool bSelectedFlowChanged)
		{
			bool bVisible = ((m_SelectedFlow != null) && (m_SelectedFlow.GetMissingDateRanges().Count > 0));
			comboBoxMissingValuesDate.Visible	= bVisible;
			label1MissingDataDates.Visible		= bVisible;
			if (m_SelectedFlow != null)
			{
				if ((bSelectedFlowChanged == true) && (comboBoxMissingValuesDate.Items.Count > 0))
				{
					comboBoxMissingValuesDate.SelectedIndex = 0;
				}
				DateRange selectedDateRange			= comboBoxMissingValuesDate.SelectedItem as DateRange;
				comboBoxMissingValuesDate.Items.Clear();
				ArrayList arrayList					= new ArrayList();
				arrayList.Add				(DateRange.None());
				arrayList.AddRange			(m_SelectedFlow.GetMissingDateRanges());
				comboBoxMissingValuesDate.Items.AddRange(arrayList.ToArray());
				comboBoxMissingValuesDate.SelectedItem = selectedDateRange;
				if (comboBoxMissingValuesDate.SelectedItem != null)
				{
					if ((comboBoxMissingValuesDate.SelectedItem as DateRange).isEqualTo(selectedDateRange) == false)
					{
						comboBoxMissingValuesDate.SelectedIndex	= 0;
					}
				}
				else
				{
					comboBoxMissingValuesDate.SelectedIndex		= 0;
				}
			}
		}
		/// <summary>
		/// A null range, or one equal to DateRange.None(), spans the whole derived flow. The dates
		/// shown are then stored into the selected combo method.
		/// </summary>
		private void RefreshGapFillDates(DerivedFlow derivedFlow, DateRange dateRange)
		{
			GapFillMethod gapFillMethod		= comboBoxGapFillMethod.SelectedItem as GapFillMethod;
			if ((dateRange == DateRange.None()) || (dateRange == null))
			{
				dateTimePickerFillFrom.Value	= derivedFlow.GetStartDateTime();
				dateTimePickerTo.Value			= derivedFlow.GetEndDateTime();
			}
			else
			{
				dateTimePickerFillFrom.Value	= dateRange.m_Start;
				dateTimePickerTo.Value			= dateRange.m_End;
			}
			gapFillMethod.m_FillFromDate		= dateTimePickerFillFrom.Value;
			gapFillMethod.m_ToDate				= dateTimePickerTo.Value;
		}
		/// <summary>
		/// Loads the derived flow's saved settings into the matching combo instances. The
		/// copy-from-date pickers are bounded by the flow's span. When start equals end, the max
		/// moves out one day so the range is not empty. The fill range defaults to the first
		/// missing range, and the copy source defaults to the flow's start.
		/// </summary>
		private void InitialiseGapFillMethods(DerivedFlow derivedFlow)
		{
			foreach (GapFillMethod gapFillMethod in comboBoxGapFillMethod.Items)
			{
				if (gapFillMethod.m_eType == GapFillMethod.eType.USER_VALUE)
				{
					gapFillMethod.m_Value	= derivedFlow.GapFillMethod.m_Value;
					textBoxUserValue.Text	= derivedFlow.GapFillMethod.m_Value.ToString();
				}
				else if (gapFillMethod.m_eType == GapFillMethod.eType.COPY_FROM_DATE)
				{
					DateTime					minDate	= derivedFlow.GetStartDateTime();
					DateTime					maxDate	= derivedFlow.GetEndDateTime();
					maxDate								= (maxDate == minDate) ? maxDate.AddDays(1) : maxDate;
					SetMaxAndMinDates			(dateTimePickerFillFrom, maxDate, minDate);
					SetMaxAndMinDates			(dateTimePickerTo, maxDate, minDate);
					SetMaxAndMinDates			(dateTimePickerCopiedFrom, maxDate, minDate);
					gapFillMethod.m_FillFromDate	= derivedFlow.GapFillMethod.m_FillFromDate;
					gapFillMethod.m_ToDate		= derivedFlow.GapFillMethod.m_ToDate;
					gapFillMethod.m_CopiedFromDate= derivedFlow.GapFillMethod.m_CopiedFromDate;
					DateRange					selectedDateRange = (derivedFlow.GetMissingDateRanges().Count > 0) ? derivedFlow.GetMissingDateRanges()[0] as DateRange : null;
					RefreshGapFillDates			(derivedFlow, selectedDateRange);
					dateTimePickerCopiedFrom.Value = minDate;
				}
			}
			// A clone keeps the flow's stored method apart from the one being edited.
			// RefreshButtons compares the two to decide whether Fill is enabled.
			comboBoxGapFillMethod.SelectedItem = derivedFlow.GapFillMethod.Clone();
		}
		/// <summary>
		/// Gap filling is offered only for non-cumulative derived flows. The value field shows for
		/// USER_VALUE and the date fields for COPY_FROM_DATE. Any other type hides both.
		/// </summary>
		private void RefreshGapFill(bool bSelectedFlowChanged)
		{
			bool	bVisible = ((m_SelectedFlow != null) && (m_SelectedFlow.IsDerivedFlow() == true) && (m_SelectedFlow.IsCumulative() == false));
			groupGapfill.Visible = bVisible; if (bVisible == false) return;
			DerivedFlow derivedFlow				= m_SelectedFlow as DerivedFlow;
			GapFillMethod gapFillMethod			= comboBoxGapFillMethod.SelectedItem as GapFillMethod;
			if (bSelectedFlowChanged == true)
			{
				InitialiseGapFillMethods(derivedFlow);
			}
			bVisible			= (gapFillMethod.GetEType() == GapFillMethod.eType.USER_VALUE);
			labelValue.Visible	= bVisible;
			textBoxUserValue.Visible	= bVisible;
			bVisible			= (gapFillMethod.GetEType() == GapFillMethod.eType.COPY_FROM_DATE);
			labelFillFrom.Visible		= bVisible;
			labelTo.Visible				= bVisible;
			labelCopiedFrom.Visible		= bVisible;
			dateTimePickerFillFrom.Visible		= bVisible;
			dateTimePickerTo.Visible			= bVisible;
			dateTimePickerCopiedFrom.Visible	= bVisible;
			RefreshButtons();
		}
		/// <summary>
		/// Lists the readings of each data block that starts on or after m_ValuesStartDate. The
		/// date column appears only on a block's first reading. When bEnsureNoDataIsVisible is set,
		/// the first NO_VALUE row is scrolled into view and selected.
		/// </summary>
		private void RefreshValues(bool bEnsureNoDataIsVisible)
		{
			listViewFlowMeasurements.Items.Clear();
			if (m_SelectedFlow == null)
			{
				return;
			}
			int			nCount					= 0;
			ListViewItem firstItem				= null;
			listViewFlowMeasurements.BeginUpdate();
			ArrayList	dataBlocks				= m_SelectedFlow.IsDerivedFlow() ? (m_SelectedFlow as DerivedFlow).GetDataBlocks() : m_SelectedFlow.GetDataBlocks();
			ListViewItem firstErrorValue			= null;
			foreach (LoggedDataBlock dataBlock in dataBlocks)
			{
				TimeSpan valueDate					= new TimeSpan(dataBlock.DataStart.Ticks);
				TimeSpan nowDate					= new TimeSpan(m_ValuesStartDate.Ticks);
				// Day counts from ticks are rounded, so a block at 20:00 on the day before a 09:00
				// start (N-1.83 against N.375, both rounding to N) is still listed.
				if (Math.Round(valueDate.TotalDays,0) >= Math.Round(nowDate.TotalDays,0))
				{
					bool bDisplayDateIfNoData = true;
					int i= 0;
					bool bFilled;
					foreach (double dValue in dataBlock.DataReadings)
					{
						// An empty m_bFilled array means no reading was filled. Otherwise the
						// flags are read by the reading's index.
						bFilled = (dataBlock.m_bFilled.Length == 0) ? false : dataBlock.m_bFilled[i];
						// Once past the cap, a "..." row is added and the method returns early, so
						// it must call EndUpdate itself.
						if(nCount > M_MaxValuesToDisplay)
						{
							firstItem = NewDetailsValuesItem(dValue, bFilled, DateTime.MinValue, true);
							listViewFlowMeasurements.Items.Add(firstItem);
							listViewFlowMeasurements.EndUpdate();
							return;
						}
						firstItem = (bDisplayDateIfNoData == true) ? NewDetailsValuesItem(dValue, bFilled, dataBlock.DataStart, false) : NewDetailsValuesItem(dValue, bFilled, DateTime.MinValue, false);
						listViewFlowMeasurements.Items.Add(firstItem);
						if ((dValue == LoggingFunction.NO_VALUE) && (firstErrorValue == null) && bEnsureNoDataIsVisible)
						{
							firstErrorValue = firstItem;
							firstErrorValue.EnsureVisible();
							firstItem.Selected = true;
						}
						bDisplayDateIfNoData = false;
						nCount++;
						i++;
					}
				}
			}
			listViewFlowMeasurements.EndUpdate();
		}
		/// <summary>
		/// Ellipsis rows have three "..." columns. Value rows show the localised NODATA text for
		/// LoggingFunction.NO_VALUE, and carry a date only when one is passed. The copy handler
		/// allows for rows without that third column.
		/// </summary>
		private ListViewItem NewDetailsValuesItem(double dValue, bool bFilled, DateTime dateTime, bool bTooManyValues)
		{
			ListViewItem listViewItem = null;
			if (bTooManyValues)
			{
				listViewItem = new ListViewItem("...", 0);

				listViewItem.SubItems.Add("...");
				listViewItem.SubItems.Add("...");
			}
			else
			{
				listViewItem = new ListViewItem((dValue == LoggingFunction.NO_VALUE) ? M_ResourceManager.GetString("srNODATA") : dValue.ToString(), 0);
				listViewItem.SubItems.Add(bFilled ? M_ResourceManager.GetString("srYes") : M_ResourceManager.GetString("srNo"));
				if (dateTime != DateTime.MinValue)
				{
					listViewItem.SubItems.Add(dateTime.ToString());
				}
			}
			return listViewItem;
		}
		/// <summary>
		/// A null object, such as from a cancelled browser, is ignored. The new flow becomes the
		/// selection, so RefreshAll shows it and selects it in its list.
		/// </summary>
		private void AddFlow(PWObject pwObject, LoggingFunctionSkeleton.eType type)
		{
			if (pwObject == null)
			{
				return;
			}
			Flow		flow		= new Flow(m_DerivedSite, pwObject, type, null, false, false, true);
			m_DerivedSite.AddFlow		(flow, true);
			m_SelectedFlow				= flow;
			RefreshAll();
		}
		private void RefreshButtons()
		{
			// Save needs a name the site accepts and a difference from the baseline, so it
			// disables again right after saving.
			buttonSave.Enabled					= ((m_DerivedSite.IsOKToSave(textBoxSiteName.Text) == true) && (m_DerivedSite.IsEqualTo(m_DerivedSiteOriginal) == false));
			GapFillMethod gapFillMethod			= comboBoxGapFillMethod.SelectedItem as GapFillMethod;
			DerivedFlow derivedFlow				= m_SelectedFlow as DerivedFlow;
			// Fill needs a selected derived flow with missing ranges, and a combo method that
			// differs from the flow's stored one.
			buttonFill.Enabled					= ((derivedFlow != null) && !derivedFlow.GapFillMethod.IsEqualTo(gapFillMethod) && (derivedFlow.GetMissingDateRanges().Count > 0));
		}
		/// <summary>
		/// bFlow is true for drops on the flow lists and false for the form, where a drop sets the
		/// group. A dragged object that is not a PWObject is passed on as null.
		/// </summary>
		private void DragEffect(DragEventArgs e, bool bFlow)
		{
			PWObject pwObject = e.Data.GetDataPresent(typeof(PWObject)) ? (PWObject)e.Data.GetData(typeof(PWObject)) : null;
			LoggingFunction loggingFunction = m_DataBase.GetLoggingFunction(pwObject, false);
			e.Effect = (m_DerivedSite.IsValidToInclude(pwObject, loggingFunction, bFlow) == true) ? DragDropEffects.Copy : DragDropEffects.None;
		}
		/// <summary>
		/// A cumulative change may change the site's derived flows, so everything is redrawn. A
		/// name change only redraws the derived list and labels, without reloading values.
		/// </summary>
		private void UpdateSiteDetails()
		{
			m_bUserEntry = false;
			bool bCumulativeChanged = (checkBoxCumulative.Checked != m_DerivedSite.IncludeCumulative);
			m_DerivedSite.SetDetails(textBoxSiteName.Text, checkBoxCumulative.Checked);
			if (bCumulativeChanged == true)
			{
				RefreshAll();
			}
			else
			{
				RefreshFlow(listViewDerivedFlows, m_DerivedSite.DerivedFlows);
				RefreshFlowDetails(false, false);
			}
			RefreshButtons();
			m_bUserEntry = true;
		}
		/// <summary>
		/// Deletes the first selected flow. The object casts force a reference comparison, so
		/// m_SelectedFlow is cleared only when it is that exact object. After load RefreshAll
		/// passes false as bSelectedFlowChanged, so a null selection is not read.
		/// </summary>
		private void OnDelete(ListView listView)
		{
			Flow flow = listView.SelectedItems.Count > 0 ? listView.SelectedItems[0].Tag as Flow : null;
			if (flow != null)
			{
				m_DerivedSite.DeleteFlow(flow);
			}
			m_SelectedFlow = (object)m_SelectedFlow == (object)flow ? null : m_SelectedFlow;
			RefreshAll();
		}
		private void buttonAddGroup_Click(object sender, System.EventArgs e)
		{
			// The browser is modal. The group changes only if it was not cancelled.
			SiteBrowser					siteBrowser = new SiteBrowser(m_DerivedSite, SiteBrowser.eType.group);
			siteBrowser.ShowDialog		();
			if (!siteBrowser.IsCanceled())
			{
				m_DerivedSite.SetGroup	(siteBrowser.GetSelected());
				RefreshAll				();
			}
		}
		private void buttonAddInputFlow_Click(object sender, System.EventArgs e)
		{
			SiteBrowser					siteBrowser = new SiteBrowser(m_DerivedSite, SiteBrowser.eType.flow);
			siteBrowser.ShowDialog		();
			// AddFlow returns early if GetSelected gives null.
			AddFlow(siteBrowser.GetSelected(), LoggingFunctionSkeleton.eType.INPUT);
		}

		private void buttonDeleteInputFlow_Click(object sender, System.EventArgs e)
		{
			OnDelete(listViewInputFlows);
		}

		private void buttonAddOutputFlow_Click(object sender, System.EventArgs e)
		{
			SiteBrowser					siteBrowser = new SiteBrowser(m_DerivedSite, SiteBrowser.eType.flow);
			siteBrowser.ShowDialog		();
			AddFlow(siteBrowser.GetSelected(), LoggingFunctionSkeleton.eType.OUTPUT);
		}

		private void buttonDeleteOutputFlow_Click(object sender, System.EventArgs e)
		{
			OnDelete					(listViewOutputFlows);
		}

		/// <summary>
		/// Every field is copied into the selected method whatever its type, then the site fills
		/// its gaps and the form redraws.
		/// </summary>
		private void buttonFill_Click(object sender, System.EventArgs e)
		{
			GapFillMethod gapFillMethod	= comboBoxGapFillMethod.SelectedItem as GapFillMethod;
			gapFillMethod.m_FillFromDate= dateTimePickerFillFrom.Value;
			gapFillMethod.m_ToDate		= dateTimePickerTo.Value;
			gapFillMethod.m_CopiedFromDate= dateTimePickerCopiedFrom.Value;
			gapFillMethod.m_Value		= textBoxUserValue.GetValue();
			m_DerivedSite.FillGaps		(gapFillMethod);
			RefreshAll					();
		}

		/// <summary>
		/// An empty site is refused with a message. m_bSaving is raised only around this save, and
		/// the new baseline makes Save disable again.
		/// </summary>
		private void buttonSave_Click(object sender, System.EventArgs e)
		{
			if (m_DerivedSite.IsEmpty())
			{
				MessageBox.Show(M_ResourceManager.GetString("srCannotSaveASiteWithNoValues"), M_ResourceManager.GetString("srDalleRex"), MessageBoxButtons.OK);
				return;
			}
			m_bSaving							= true;
			Cursor	cursor						= Cursor.Current;
			Cursor.Current						= Cursors.WaitCursor;
			m_DerivedSite.Save					();
			m_DerivedSiteOriginal				= m_DerivedSite.Clone();
			RefreshButtons						();
			Cursor.Current						= cursor;
			m_bSaving							= false;
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			Close						();
		}

		/// <summary>
		/// Selection events count only while m_bUserEntry is set, so selections made by refresh
		/// code are ignored.
		/// </summary>
		private void listViewInputFlows_Selected(object sender, EventArgs e)
		{
			if (m_bUserEntry == true)
			{
				OnSelection				(listViewInputFlows, true);
			}
		}

		private void listViewOutputFlows_Selected(object sender, EventArgs e)
		{
			if (m_bUserEntry == true)
			{
				OnSelection				(listViewOutputFlows, true);
			}
		}

		private void listViewDerivedFlows_Selected(object sender, EventArgs e)
		{
			if (m_bUserEntry == true)
			{
				OnSelection				(listViewDerivedFlows, true);
			}
		}

		private void listViewInputFlows_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				OnDelete				(listViewInputFlows);
			}
		}

		private void listViewOutputFlows_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				OnDelete				(listViewOutputFlows);
			}
		}

		/// <summary>
		/// An invalid name is flagged by the error provider and not written to the site.
		/// RefreshButtons runs in every case because Save checks the box text.
		/// </summary>
		private void textBoxSiteName_TextChanged(object sender, System.EventArgs e)
		{
			if (m_bUserEntry == true)
			{
				string					strErrorMsg = "";
				if (m_DerivedSite.IsValidName(textBoxSiteName.Text, ref strErrorMsg) == true)
				{
					errorProvider1.SetError	(textBoxSiteName, "");
					UpdateSiteDetails		();
				}
				else
				{
					errorProvider1.SetError	(textBoxSiteName, strErrorMsg);
				}
			}
			RefreshButtons();
		}

		/// <summary>
		/// Clearing M_Instance lets ShowInstance build a new form next time.
		/// </summary>
		private void DerivedSiteView_Closed(object sender, System.EventArgs e)
		{
			m_DerivedSite.Dispose			();
			M_Instance						= null;
		}

		private void checkBoxCumulative_CheckedChanged(object sender, System.EventArgs e)
		{
			if (m_bUserEntry == true)
			{
				UpdateSiteDetails();
			}
		}

		/// <summary>
		/// A drop on the form body sets the group. DragEffect has already allowed only objects the
		/// site accepts as a group.
		/// </summary>
		private void DerivedSiteView_DragDrop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(PWObject)) == true)
			{
				m_DerivedSite.SetGroup	((PWObject)e.Data.GetData(typeof(PWObject)));
				RefreshAll				();
			}
		}

		private void DerivedSiteView_DragEnter(object sender, DragEventArgs e)
		{
			DragEffect				(e, false);
		}

		private void DerivedSiteView_DragOver(object sender, DragEventArgs e)
		{
			DragEffect				(e, false);
		}

		/// <summary>
		/// Drops on the input list become input flows. The output list's handler does the same with
		/// OUTPUT.
		/// </summary>
		private void listViewInputFlows_DragDrop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(PWObject)) == true)
			{
				PWObject pwObject	= (PWObject)e.Data.GetData(typeof(PWObject));
				AddFlow				(pwObject, LoggingFunctionSkeleton.eType.INPUT);
			}
		}

		private void listViewInputFlows_DragEnter(object sender, DragEventArgs e)
		{
			DragEffect				(e, true);
		}

		private void listViewInputFlows_DragOver(object sender, DragEventArgs e)
		{
			DragEffect				(e, true);
		}

		private void listViewOutputFlows_DragDrop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(PWObject)) == true)
			{
				PWObject pwObject	= (PWObject)e.Data.GetData(typeof(PWObject));
				AddFlow				(pwObject, LoggingFunctionSkeleton.eType.OUTPUT);
			}
		}

		private void listViewOutputFlows_DragEnter(object sender, DragEventArgs e)
		{
			DragEffect				(e, true);
		}

		private void listViewOutputFlows_DragOver(object sender, DragEventArgs e)
		{
			DragEffect				(e, true);
		}

		/// <summary>
		/// Ctrl+A selects every row. Ctrl+C puts the selected rows on the clipboard as
		/// tab-separated lines ending in CRLF, with an empty third field for rows without a date.
		/// Modifiers must equal Control exactly, so Ctrl+Shift+C copies nothing.
		/// </summary>
		private void listViewFlowMeasurements_KeyDown(object sender, KeyEventArgs e)
		{
			 if((e.KeyCode==Keys.A)&&(e.Modifiers==Keys.Control)) 
			{
				foreach(ListViewItem item in listViewFlowMeasurements.Items) 
				{
					item.Selected		= true;
				}
			}
			if((e.KeyCode==Keys.C)&&(e.Modifiers==Keys.Control)) 
			{
				string dataToCopy		= "";
				foreach( ListViewItem item in listViewFlowMeasurements.Items) 
				{
					if( item.Selected )
					{
						dataToCopy += item.SubItems[0].Text + "\t" + item.SubItems[1].Text + "\t" + (item.SubItems.Count > 2 ? item.SubItems[2].Text : "") + "\r\n" ;
					}
				}
				Clipboard.SetDataObject(dataToCopy);
			}
		}

		/// <summary>
		/// Jumps the value list to the chosen range's start and highlights its first missing
		/// reading.
		/// </summary>
		private void comboBoxMissingValuesDate_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (m_bUserEntry == true)
			{
				m_bUserEntry		= false;
				DateRange dateRange = comboBoxMissingValuesDate.SelectedItem as DateRange;
				m_ValuesStartDate   = dateRange.m_Start;
				RefreshValues		(true);
				RefreshButtons		();
				m_bUserEntry		= true;
			}
		}

		private void dateTimePickerValuesStartDate_ValueChanged(object sender, System.EventArgs e)
		{
			if (m_bUserEntry == true)
			{
				m_bUserEntry		= false;
				m_ValuesStartDate   = dateTimePickerValuesStartDate.Value;
				RefreshValues		(false);
				m_bUserEntry		= true;
			}
		}

		/// <summary>
		/// Only visibility and buttons change. The method's stored settings are not reloaded.
		/// </summary>
		private void comboBoxGapFillMethod_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (m_bUserEntry == true)
			{
				m_bUserEntry		= false;
				RefreshGapFill		(false);
				m_bUserEntry		= true;
			}
		}

		/// <summary>
		/// Keeps To on or after From by moving To. For example, From set to 10 Mar with To at 5 Mar
		/// moves To to 10 Mar. Setting the picker raises its handler, which finds the dates already
		/// in order.
		/// </summary>
		private void dateTimePickerFillFrom_ValueChanged(object sender, System.EventArgs e)
		{
			if (m_bUserEntry == true)
			{
				GapFillMethod gapFillMethod	= comboBoxGapFillMethod.SelectedItem as GapFillMethod;
				DateTime dateTime			= dateTimePickerFillFrom.Value;
				gapFillMethod.m_FillFromDate= dateTime;
				if (gapFillMethod.m_ToDate < dateTime)
				{
					dateTimePickerTo.Value	= gapFillMethod.m_ToDate = dateTime;
				}
				RefreshButtons				();
			}
		}

		/// <summary>
		/// Mirrors the From handler by pulling From back to the new To.
		/// </summary>
		private void dateTimePickerTo_ValueChanged(object sender, System.EventArgs e)
		{
			if (m_bUserEntry == true)
			{
				GapFillMethod gapFillMethod	= comboBoxGapFillMethod.SelectedItem as GapFillMethod;
				DateTime dateTime			= dateTimePickerTo.Value;
				gapFillMethod.m_ToDate		= dateTime;
				if (gapFillMethod.m_FillFromDate > dateTime)
				{
					dateTimePickerFillFrom.Value	= gapFillMethod.m_FillFromDate = dateTime;
				}
				RefreshButtons				();
			}
		}

		/// <summary>
		/// Unlike the fill date handlers, this has no m_bUserEntry check, so it also runs when code
		/// sets the picker.
		/// </summary>
		private void dateTimePickerCopiedFrom_ValueChanged(object sender, System.EventArgs e)
		{
			GapFillMethod gapFillMethod	= comboBoxGapFillMethod.SelectedItem as GapFillMethod;
			gapFillMethod.m_CopiedFromDate= dateTimePickerCopiedFrom.Value;
			RefreshButtons				();
		}

		/// <summary>
		/// Also has no m_bUserEntry check, so setting the text from code writes the parsed value
		/// into the selected method.
		/// </summary>
		private void textBoxUserValue_TextChanged(object sender, System.EventArgs e)
		{
			GapFillMethod gapFillMethod	= comboBoxGapFillMethod.SelectedItem as GapFillMethod;
			gapFillMethod.m_Value		= textBoxUserValue.GetValue();
			RefreshButtons				();
		}

		/// <summary>
		/// Asks only when Save is enabled. Yes saves, No closes without saving, and Cancel keeps
		/// the form open.
		/// </summary>
		private void DerivedSiteView_Closing(object sender, CancelEventArgs e)
		{
			DialogResult dialogResult	= DialogResult.No;
			if (buttonSave.Enabled == true)
			{
				dialogResult			= MessageBox.Show(M_ResourceManager.GetString("srThereAreUnsavedChangesDoYouWishToSaveThem"), M_ResourceManager.GetString("srDalleRex"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
				if (dialogResult == DialogResult.Yes)
				{
					m_DerivedSite.Save	();
				}
			}
			e.Cancel = (dialogResult == DialogResult.Cancel);
		}

		/// <summary>
		/// Load fires on the first Show, after the constructor's LoadSite, so user selections are
		/// accepted only from here on.
		/// </summary>
		private void DerivedSiteView_Load(object sender, System.EventArgs e)
		{
			m_bInitialising = false;
		}

		/// <summary>
		/// The input and output lists share this menu. The input list is used when it has focus,
		/// otherwise the output list.
		/// </summary>
		private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ListView listView = listViewInputFlows.Focused ? listViewInputFlows : listViewOutputFlows;
			OnDelete(listView);
		}

		/// <summary>
		/// New delegates with the same target and method remove the constructor's subscriptions.
		/// Without this, the database would keep calling into the disposed form.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && (components != null) )
			{
				components.Dispose();
			}
			m_DataBase.OnRemovePWObjectEventHandler		-= new RemovePWObjectEventHandler(OnPWObjectDelete);
			m_DataBase.OnRenamePWObjectEventHandler		-= new RenamePWObjectEventHandler(OnPWObjectRename);
			m_DataBase.OnExportDataPostPWObjectCreationEventHandler -= new ExportDataPostPWObjectCreationEventHandler(OnPWObjectUpdate);			
			base.Dispose(disposing);
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// The sample rows added here are cleared at load: RefreshFlows rebuilds the three flow
		/// lists and RefreshValues clears the measurements.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DerivedSiteView));
            System.Windows.Forms.ListViewItem listViewItem14 = new System.Windows.Forms.ListViewItem(new string[] {
            "Group1 - pH and Temp - 15 Minute Average flow 1",
            "10/01/2008 00:00:15",
            "10/06/2008 00:23:45",
            "l/s",
            "15"}, -1, System.Drawing.SystemColors.WindowText, System.Drawing.SystemColors.Window, new System.Drawing.Font("Microsoft Sans Serif", 8.25F));
            System.Windows.Forms.ListViewItem listViewItem7 = new System.Windows.Forms.ListViewItem(new string[] {
            "3.0,",
            "No",
            "10/01/2008 00:00:15"}, -1, System.Drawing.SystemColors.WindowText, System.Drawing.SystemColors.Window, new System.Drawing.Font("Microsoft Sans Serif", 8.25F));
            System.Windows.Forms.ListViewItem listViewItem8 = new System.Windows.Forms.ListViewItem(new string[] {
            "2.9",
            "No"}, -1, System.Drawing.SystemColors.WindowText, System.Drawing.SystemColors.Window, new System.Drawing.Font("Microsoft Sans Serif", 8.25F));
            System.Windows.Forms.ListViewItem listViewItem9 = new System.Windows.Forms.ListViewItem(new string[] {
            "NO DATA",
            "No"}, -1, System.Drawing.SystemColors.WindowText, System.Drawing.SystemColors.Window, new System.Drawing.Font("Microsoft Sans Serif", 8.25F));
            System.Windows.Forms.ListViewItem listViewItem10 = new System.Windows.Forms.ListViewItem(new string[] {
            "15 Minute Average Flow 1",
            "No"}, -1, System.Drawing.SystemColors.WindowText, System.Drawing.SystemColors.Window, new System.Drawing.Font("Microsoft Sans Serif", 8.25F));
            System.Windows.Forms.ListViewItem listViewItem12 = new System.Windows.Forms.ListViewItem(new string[] {
            "1 Day Cumulative Total Flow 1",
            "Yes"}, -1, System.Drawing.SystemColors.WindowText, System.Drawing.SystemColors.Window, new System.Drawing.Font("Microsoft Sans Serif", 8.25F));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.buttonDeleteInputFlow = new System.Windows.Forms.Button();
			this.buttonAddInputFlow = new System.Windows.Forms.Button();
			this.listViewInputFlows = new Valmebex.CommonStuff.ValmebexListView();
			this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderStart = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderEnd = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderUnit = new System.Windows.Forms.ColumnHeader();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.buttonSave = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.buttonDeleteOutputFlow = new System.Windows.Forms.Button();
			this.buttonAddOutputFlow = new System.Windows.Forms.Button();
			this.listViewOutputFlows = new Valmebex.CommonStuff.ValmebexListView();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.labelIsCumulative = new System.Windows.Forms.Label();
			this.label12 = new System.Windows.Forms.Label();
			this.dateTimePickerValuesStartDate = new System.Windows.Forms.DateTimePicker();
			this.label13 = new System.Windows.Forms.Label();
			this.labelIsSynthesised = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.labelFlow = new Valmebex.CommonStuff.ValmebexLabel();
			this.labelFlowEndDate = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.labelFlowStartDate = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.labelFlowDetailsInterval = new System.Windows.Forms.Label();
			this.labelFlowInterval = new System.Windows.Forms.Label();
			this.labelFlowDetailsUnits = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.listViewFlowMeasurements = new Valmebex.CommonStuff.ValmebexListView();
			this.columnHeaderValue = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderManual = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderDate = new System.Windows.Forms.ColumnHeader();
			this.groupGapfill = new System.Windows.Forms.GroupBox();
			this.labelValue = new System.Windows.Forms.Label();
			this.dateTimePickerTo = new System.Windows.Forms.DateTimePicker();
			this.labelTo = new System.Windows.Forms.Label();
			this.dateTimePickerCopiedFrom = new System.Windows.Forms.DateTimePicker();
			this.dateTimePickerFillFrom = new System.Windows.Forms.DateTimePicker();
			this.labelCopiedFrom = new System.Windows.Forms.Label();
			this.buttonFill = new System.Windows.Forms.Button();
			this.label6 = new System.Windows.Forms.Label();
			this.labelFillFrom = new System.Windows.Forms.Label();
			this.textBoxUserValue = new Valmebex.CommonStuff.ValmebexNumericEntryField();
			this.comboBoxGapFillMethod = new System.Windows.Forms.ComboBox();
			this.comboBoxMissingValuesDate = new System.Windows.Forms.ComboBox();
			this.label1MissingDataDates = new System.Windows.Forms.Label();
			this.label14 = new System.Windows.Forms.Label();
			this.label20 = new System.Windows.Forms.Label();
			this.textBoxSiteName = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label1StartDate = new System.Windows.Forms.Label();
			this.labelEndDate = new System.Windows.Forms.Label();
			this.label17 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.buttonAddGroup = new System.Windows.Forms.Button();
			this.labelGroup = new Valmebex.CommonStuff.ValmebexLabel();
			this.checkBoxCumulative = new System.Windows.Forms.CheckBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.labelSubgroup = new Valmebex.CommonStuff.ValmebexLabel();
			this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
			this.labelUnits = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.labelIntervalMinutes = new System.Windows.Forms.Label();
			this.listViewDerivedFlows = new Valmebex.CommonStuff.ValmebexListView();
			this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader11 = new System.Windows.Forms.ColumnHeader();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.groupBox1.SuspendLayout();
			this.contextMenuStrip1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupGapfill.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.buttonDeleteInputFlow);
			this.groupBox1.Controls.Add(this.buttonAddInputFlow);
			this.groupBox1.Controls.Add(this.listViewInputFlows);
			this.groupBox1.Location = new System.Drawing.Point(16, 128);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(680, 129);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Input Flows";
			// 
			// buttonDeleteInputFlow
			// 
			this.buttonDeleteInputFlow.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonDeleteInputFlow.Image = ((System.Drawing.Image)(resources.GetObject("buttonDeleteInputFlow.Image")));
			this.buttonDeleteInputFlow.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonDeleteInputFlow.Location = new System.Drawing.Point(48, 104);
			this.buttonDeleteInputFlow.Name = "buttonDeleteInputFlow";
			this.buttonDeleteInputFlow.Size = new System.Drawing.Size(23, 18);
			this.buttonDeleteInputFlow.TabIndex = 2;
			this.buttonDeleteInputFlow.Click += new System.EventHandler(this.buttonDeleteInputFlow_Click);
			// 
			// buttonAddInputFlow
			// 
			this.buttonAddInputFlow.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonAddInputFlow.Image = ((System.Drawing.Image)(resources.GetObject("buttonAddInputFlow.Image")));
			this.buttonAddInputFlow.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonAddInputFlow.Location = new System.Drawing.Point(16, 104);
			this.buttonAddInputFlow.Name = "buttonAddInputFlow";
			this.buttonAddInputFlow.Size = new System.Drawing.Size(23, 18);
			this.buttonAddInputFlow.TabIndex = 1;
			this.buttonAddInputFlow.Click += new System.EventHandler(this.buttonAddInputFlow_Click);
			// 
			// listViewInputFlows
			// 
			this.listViewInputFlows.AllowDrop = true;
			this.listViewInputFlows.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.listViewInputFlows.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.listViewInputFlows.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderName,
            this.columnHeaderStart,
            this.columnHeaderEnd,
            this.columnHeaderUnit,
            this.columnHeader1});
			this.listViewInputFlows.ContextMenuStrip = this.contextMenuStrip1;
			this.listViewInputFlows.FullRowSelect = true;
			this.listViewInputFlows.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewInputFlows.HideSelection = false;
			this.listViewInputFlows.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem14});
			this.listViewInputFlows.Location = new System.Drawing.Point(8, 15);
			this.listViewInputFlows.MultiSelect = false;
			this.listViewInputFlows.Name = "listViewInputFlows";
			this.listViewInputFlows.Size = new System.Drawing.Size(664, 83);
			this.listViewInputFlows.TabIndex = 0;
			this.listViewInputFlows.UseCompatibleStateImageBehavior = false;
			this.listViewInputFlows.View = System.Windows.Forms.View.Details;
			this.listViewInputFlows.Selected += new Valmebex.CommonStuff.ValmebexListView.SelectedDelegate(this.listViewInputFlows_Selected);
			this.listViewInputFlows.DragDrop += new System.Windows.Forms.DragEventHandler(this.listViewInputFlows_DragDrop);
			this.listViewInputFlows.DragEnter += new System.Windows.Forms.DragEventHandler(this.listViewInputFlows_DragEnter);
			this.listViewInputFlows.DragOver += new System.Windows.Forms.DragEventHandler(this.listViewInputFlows_DragOver);
			this.listViewInputFlows.KeyUp += new System.Windows.Forms.KeyEventHandler(this.listViewInputFlows_KeyUp);
			// 
			// columnHeaderName
			// 
			this.columnHeaderName.Text = "Name";
			this.columnHeaderName.Width = 276;
			// 
			// columnHeaderStart
			// 
			this.columnHeaderStart.Text = "Start";
			this.columnHeaderStart.Width = 121;
			// 
			// columnHeaderEnd
			// 
			this.columnHeaderEnd.Text = "End";
			this.columnHeaderEnd.Width = 125;
			// 
			// columnHeaderUnit
			// 
			this.columnHeaderUnit.Text = "Units";
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Interval";
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.deleteToolStripMenuItem});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(108, 26);
			// 
			// deleteToolStripMenuItem
			// 
			this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
			this.deleteToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
			this.deleteToolStripMenuItem.Text = "&Delete";
			this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "");
			this.imageList1.Images.SetKeyName(1, "");
			// 
			// buttonSave
			// 
			this.buttonSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonSave.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonSave.Location = new System.Drawing.Point(16, 619);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Size = new System.Drawing.Size(75, 23);
			this.buttonSave.TabIndex = 2;
			this.buttonSave.Text = "Save";
			this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonCancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonCancel.Location = new System.Drawing.Point(120, 619);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox2.Controls.Add(this.buttonDeleteOutputFlow);
			this.groupBox2.Controls.Add(this.buttonAddOutputFlow);
			this.groupBox2.Controls.Add(this.listViewOutputFlows);
			this.groupBox2.Location = new System.Drawing.Point(16, 262);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(680, 130);
			this.groupBox2.TabIndex = 4;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Output Flows";
			// 
			// buttonDeleteOutputFlow
			// 
			this.buttonDeleteOutputFlow.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonDeleteOutputFlow.Image = ((System.Drawing.Image)(resources.GetObject("buttonDeleteOutputFlow.Image")));
			this.buttonDeleteOutputFlow.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonDeleteOutputFlow.Location = new System.Drawing.Point(48, 107);
			this.buttonDeleteOutputFlow.Name = "buttonDeleteOutputFlow";
			this.buttonDeleteOutputFlow.Size = new System.Drawing.Size(23, 18);
			this.buttonDeleteOutputFlow.TabIndex = 2;
			this.buttonDeleteOutputFlow.Click += new System.EventHandler(this.buttonDeleteOutputFlow_Click);
			// 
			// buttonAddOutputFlow
			// 
			this.buttonAddOutputFlow.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonAddOutputFlow.Image = ((System.Drawing.Image)(resources.GetObject("buttonAddOutputFlow.Image")));
			this.buttonAddOutputFlow.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonAddOutputFlow.Location = new System.Drawing.Point(16, 107);
			this.buttonAddOutputFlow.Name = "buttonAddOutputFlow";
			this.buttonAddOutputFlow.Size = new System.Drawing.Size(23, 18);
			this.buttonAddOutputFlow.TabIndex = 1;
			this.buttonAddOutputFlow.Click += new System.EventHandler(this.buttonAddOutputFlow_Click);
			// 
			// listViewOutputFlows
			// 
			this.listViewOutputFlows.AllowDrop = true;
			this.listViewOutputFlows.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.listViewOutputFlows.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.listViewOutputFlows.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader5,
            this.columnHeader6,
            this.columnHeader2});
			this.listViewOutputFlows.ContextMenuStrip = this.contextMenuStrip1;
			this.listViewOutputFlows.FullRowSelect = true;
			this.listViewOutputFlows.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewOutputFlows.HideSelection = false;
			this.listViewOutputFlows.Location = new System.Drawing.Point(8, 16);
			this.listViewOutputFlows.MultiSelect = false;
			this.listViewOutputFlows.Name = "listViewOutputFlows";
			this.listViewOutputFlows.Size = new System.Drawing.Size(664, 84);
			this.listViewOutputFlows.TabIndex = 0;
			this.listViewOutputFlows.UseCompatibleStateImageBehavior = false;
			this.listViewOutputFlows.View = System.Windows.Forms.View.Details;
			this.listViewOutputFlows.Selected += new Valmebex.CommonStuff.ValmebexListView.SelectedDelegate(this.listViewOutputFlows_Selected);
			this.listViewOutputFlows.DragDrop += new System.Windows.Forms.DragEventHandler(this.listViewOutputFlows_DragDrop);
			this.listViewOutputFlows.DragEnter += new System.Windows.Forms.DragEventHandler(this.listViewOutputFlows_DragEnter);
			this.listViewOutputFlows.DragOver += new System.Windows.Forms.DragEventHandler(this.listViewOutputFlows_DragOver);
			this.listViewOutputFlows.KeyUp += new System.Windows.Forms.KeyEventHandler(this.listViewOutputFlows_KeyUp);
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Name";
			this.columnHeader3.Width = 282;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Start";
			this.columnHeader4.Width = 116;
			// 
			// columnHeader5
			// 
			this.columnHeader5.Text = "End";
			this.columnHeader5.Width = 125;
			// 
			// columnHeader6
			// 
			this.columnHeader6.Text = "Units";
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Interval";
			// 
			// groupBox3
			// 
			this.groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox3.Controls.Add(this.labelIsCumulative);
			this.groupBox3.Controls.Add(this.label12);
			this.groupBox3.Controls.Add(this.dateTimePickerValuesStartDate);
			this.groupBox3.Controls.Add(this.label13);
			this.groupBox3.Controls.Add(this.labelIsSynthesised);
			this.groupBox3.Controls.Add(this.label1);
			this.groupBox3.Controls.Add(this.labelFlow);
			this.groupBox3.Controls.Add(this.labelFlowEndDate);
			this.groupBox3.Controls.Add(this.label2);
			this.groupBox3.Controls.Add(this.labelFlowStartDate);
			this.groupBox3.Controls.Add(this.label9);
			this.groupBox3.Controls.Add(this.labelFlowDetailsInterval);
			this.groupBox3.Controls.Add(this.labelFlowInterval);
			this.groupBox3.Controls.Add(this.labelFlowDetailsUnits);
			this.groupBox3.Controls.Add(this.label10);
			this.groupBox3.Controls.Add(this.label3);
			this.groupBox3.Controls.Add(this.listViewFlowMeasurements);
			this.groupBox3.Controls.Add(this.groupGapfill);
			this.groupBox3.Controls.Add(this.comboBoxMissingValuesDate);
			this.groupBox3.Controls.Add(this.label1MissingDataDates);
			this.groupBox3.Location = new System.Drawing.Point(16, 399);
			this.groupBox3.MinimumSize = new System.Drawing.Size(680, 216);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(680, 216);
			this.groupBox3.TabIndex = 11;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Flow Details";
			// 
			// labelIsCumulative
			// 
			this.labelIsCumulative.AutoSize = true;
			this.labelIsCumulative.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelIsCumulative.Location = new System.Drawing.Point(85, 96);
			this.labelIsCumulative.Name = "labelIsCumulative";
			this.labelIsCumulative.Size = new System.Drawing.Size(21, 13);
			this.labelIsCumulative.TabIndex = 55;
			this.labelIsCumulative.Text = "No";
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.label12.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label12.Location = new System.Drawing.Point(13, 96);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(73, 13);
			this.label12.TabIndex = 54;
			this.label12.Text = "Cumulative:";
			// 
			// dateTimePickerValuesStartDate
			// 
			this.dateTimePickerValuesStartDate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.dateTimePickerValuesStartDate.Location = new System.Drawing.Point(544, 16);
			this.dateTimePickerValuesStartDate.Name = "dateTimePickerValuesStartDate";
			this.dateTimePickerValuesStartDate.Size = new System.Drawing.Size(128, 20);
			this.dateTimePickerValuesStartDate.TabIndex = 53;
			this.dateTimePickerValuesStartDate.ValueChanged += new System.EventHandler(this.dateTimePickerValuesStartDate_ValueChanged);
			// 
			// label13
			// 
			this.label13.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label13.AutoSize = true;
			this.label13.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.label13.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label13.Location = new System.Drawing.Point(448, 20);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(65, 13);
			this.label13.TabIndex = 52;
			this.label13.Text = "Start Date";
			// 
			// labelIsSynthesised
			// 
			this.labelIsSynthesised.AutoSize = true;
			this.labelIsSynthesised.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelIsSynthesised.Location = new System.Drawing.Point(198, 96);
			this.labelIsSynthesised.Name = "labelIsSynthesised";
			this.labelIsSynthesised.Size = new System.Drawing.Size(21, 13);
			this.labelIsSynthesised.TabIndex = 49;
			this.labelIsSynthesised.Text = "No";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label1.Location = new System.Drawing.Point(118, 96);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(79, 13);
			this.label1.TabIndex = 48;
			this.label1.Text = "Synthesised:";
			// 
			// labelFlow
			// 
			this.labelFlow.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelFlow.Location = new System.Drawing.Point(64, 24);
			this.labelFlow.Name = "labelFlow";
			this.labelFlow.Size = new System.Drawing.Size(344, 16);
			this.labelFlow.TabIndex = 45;
			this.labelFlow.Text = "label1";
			// 
			// labelFlowEndDate
			// 
			this.labelFlowEndDate.AutoSize = true;
			this.labelFlowEndDate.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelFlowEndDate.Location = new System.Drawing.Point(208, 72);
			this.labelFlowEndDate.Name = "labelFlowEndDate";
			this.labelFlowEndDate.Size = new System.Drawing.Size(110, 13);
			this.labelFlowEndDate.TabIndex = 44;
			this.labelFlowEndDate.Text = "10/06/2008 00:23:45";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label2.Location = new System.Drawing.Point(176, 72);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(33, 13);
			this.label2.TabIndex = 43;
			this.label2.Text = "End:";
			// 
			// labelFlowStartDate
			// 
			this.labelFlowStartDate.AutoSize = true;
			this.labelFlowStartDate.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelFlowStartDate.Location = new System.Drawing.Point(56, 72);
			this.labelFlowStartDate.Name = "labelFlowStartDate";
			this.labelFlowStartDate.Size = new System.Drawing.Size(110, 13);
			this.labelFlowStartDate.TabIndex = 42;
			this.labelFlowStartDate.Text = "10/01/2008 00:00:15";
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.label9.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label9.Location = new System.Drawing.Point(16, 72);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(38, 13);
			this.label9.TabIndex = 41;
			this.label9.Text = "Start:";
			// 
			// labelFlowDetailsInterval
			// 
			this.labelFlowDetailsInterval.AutoSize = true;
			this.labelFlowDetailsInterval.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.labelFlowDetailsInterval.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelFlowDetailsInterval.Location = new System.Drawing.Point(88, 48);
			this.labelFlowDetailsInterval.Name = "labelFlowDetailsInterval";
			this.labelFlowDetailsInterval.Size = new System.Drawing.Size(109, 13);
			this.labelFlowDetailsInterval.TabIndex = 29;
			this.labelFlowDetailsInterval.Text = "Interval (minutes):";
			// 
			// labelFlowInterval
			// 
			this.labelFlowInterval.AutoSize = true;
			this.labelFlowInterval.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelFlowInterval.Location = new System.Drawing.Point(192, 48);
			this.labelFlowInterval.Name = "labelFlowInterval";
			this.labelFlowInterval.Size = new System.Drawing.Size(19, 13);
			this.labelFlowInterval.TabIndex = 28;
			this.labelFlowInterval.Text = "15";
			// 
			// labelFlowDetailsUnits
			// 
			this.labelFlowDetailsUnits.AutoSize = true;
			this.labelFlowDetailsUnits.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelFlowDetailsUnits.Location = new System.Drawing.Point(64, 48);
			this.labelFlowDetailsUnits.Name = "labelFlowDetailsUnits";
			this.labelFlowDetailsUnits.Size = new System.Drawing.Size(19, 13);
			this.labelFlowDetailsUnits.TabIndex = 26;
			this.labelFlowDetailsUnits.Text = "l/s";
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.label10.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label10.Location = new System.Drawing.Point(16, 48);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(40, 13);
			this.label10.TabIndex = 25;
			this.label10.Text = "Units:";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.label3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label3.Location = new System.Drawing.Point(16, 24);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(39, 13);
			this.label3.TabIndex = 0;
			this.label3.Text = "Name";
			// 
			// listViewFlowMeasurements
			// 
			this.listViewFlowMeasurements.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.listViewFlowMeasurements.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.listViewFlowMeasurements.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderValue,
            this.columnHeaderManual,
            this.columnHeaderDate});
			this.listViewFlowMeasurements.FullRowSelect = true;
			this.listViewFlowMeasurements.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewFlowMeasurements.HideSelection = false;
			this.listViewFlowMeasurements.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem7,
            listViewItem8,
            listViewItem9});
			this.listViewFlowMeasurements.Location = new System.Drawing.Point(360, 72);
			this.listViewFlowMeasurements.Name = "listViewFlowMeasurements";
			this.listViewFlowMeasurements.Size = new System.Drawing.Size(312, 136);
			this.listViewFlowMeasurements.TabIndex = 19;
			this.listViewFlowMeasurements.UseCompatibleStateImageBehavior = false;
			this.listViewFlowMeasurements.View = System.Windows.Forms.View.Details;
			this.listViewFlowMeasurements.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewFlowMeasurements_KeyDown);
			// 
			// columnHeaderValue
			// 
			this.columnHeaderValue.Text = "Value";
			this.columnHeaderValue.Width = 120;
			// 
			// columnHeaderManual
			// 
			this.columnHeaderManual.Text = "Filled";
			this.columnHeaderManual.Width = 49;
			// 
			// columnHeaderDate
			// 
			this.columnHeaderDate.Text = "Date";
			this.columnHeaderDate.Width = 119;
			// 
			// groupGapfill
			// 
			this.groupGapfill.Controls.Add(this.labelValue);
			this.groupGapfill.Controls.Add(this.dateTimePickerTo);
			this.groupGapfill.Controls.Add(this.labelTo);
			this.groupGapfill.Controls.Add(this.dateTimePickerCopiedFrom);
			this.groupGapfill.Controls.Add(this.dateTimePickerFillFrom);
			this.groupGapfill.Controls.Add(this.labelCopiedFrom);
			this.groupGapfill.Controls.Add(this.buttonFill);
			this.groupGapfill.Controls.Add(this.label6);
			this.groupGapfill.Controls.Add(this.labelFillFrom);
			this.groupGapfill.Controls.Add(this.textBoxUserValue);
			this.groupGapfill.Controls.Add(this.comboBoxGapFillMethod);
			this.groupGapfill.Location = new System.Drawing.Point(8, 112);
			this.groupGapfill.Name = "groupGapfill";
			this.groupGapfill.Size = new System.Drawing.Size(336, 96);
			this.groupGapfill.TabIndex = 24;
			this.groupGapfill.TabStop = false;
			this.groupGapfill.Text = "Gap Fill";
			// 
			// labelValue
			// 
			this.labelValue.AutoSize = true;
			this.labelValue.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelValue.Location = new System.Drawing.Point(8, 40);
			this.labelValue.Name = "labelValue";
			this.labelValue.Size = new System.Drawing.Size(34, 13);
			this.labelValue.TabIndex = 49;
			this.labelValue.Text = "Value";
			// 
			// dateTimePickerTo
			// 
			this.dateTimePickerTo.Location = new System.Drawing.Point(208, 40);
			this.dateTimePickerTo.Name = "dateTimePickerTo";
			this.dateTimePickerTo.Size = new System.Drawing.Size(120, 20);
			this.dateTimePickerTo.TabIndex = 47;
			this.dateTimePickerTo.Value = new System.DateTime(2008, 1, 14, 12, 55, 56, 195);
			this.dateTimePickerTo.ValueChanged += new System.EventHandler(this.dateTimePickerTo_ValueChanged);
			// 
			// labelTo
			// 
			this.labelTo.AutoSize = true;
			this.labelTo.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelTo.Location = new System.Drawing.Point(184, 44);
			this.labelTo.Name = "labelTo";
			this.labelTo.Size = new System.Drawing.Size(20, 13);
			this.labelTo.TabIndex = 46;
			this.labelTo.Text = "To";
			// 
			// dateTimePickerCopiedFrom
			// 
			this.dateTimePickerCopiedFrom.Location = new System.Drawing.Point(80, 68);
			this.dateTimePickerCopiedFrom.Name = "dateTimePickerCopiedFrom";
			this.dateTimePickerCopiedFrom.Size = new System.Drawing.Size(120, 20);
			this.dateTimePickerCopiedFrom.TabIndex = 45;
			this.dateTimePickerCopiedFrom.ValueChanged += new System.EventHandler(this.dateTimePickerCopiedFrom_ValueChanged);
			// 
			// dateTimePickerFillFrom
			// 
			this.dateTimePickerFillFrom.Location = new System.Drawing.Point(64, 40);
			this.dateTimePickerFillFrom.Name = "dateTimePickerFillFrom";
			this.dateTimePickerFillFrom.Size = new System.Drawing.Size(120, 20);
			this.dateTimePickerFillFrom.TabIndex = 44;
			this.dateTimePickerFillFrom.ValueChanged += new System.EventHandler(this.dateTimePickerFillFrom_ValueChanged);
			// 
			// labelCopiedFrom
			// 
			this.labelCopiedFrom.AutoSize = true;
			this.labelCopiedFrom.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelCopiedFrom.Location = new System.Drawing.Point(8, 72);
			this.labelCopiedFrom.Name = "labelCopiedFrom";
			this.labelCopiedFrom.Size = new System.Drawing.Size(66, 13);
			this.labelCopiedFrom.TabIndex = 42;
			this.labelCopiedFrom.Text = "Copied From";
			// 
			// buttonFill
			// 
			this.buttonFill.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonFill.Location = new System.Drawing.Point(248, 64);
			this.buttonFill.Name = "buttonFill";
			this.buttonFill.Size = new System.Drawing.Size(75, 24);
			this.buttonFill.TabIndex = 24;
			this.buttonFill.Text = "Fill";
			this.buttonFill.Click += new System.EventHandler(this.buttonFill_Click);
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label6.Location = new System.Drawing.Point(8, 16);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(43, 13);
			this.label6.TabIndex = 20;
			this.label6.Text = "Method";
			// 
			// labelFillFrom
			// 
			this.labelFillFrom.AutoSize = true;
			this.labelFillFrom.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelFillFrom.Location = new System.Drawing.Point(8, 44);
			this.labelFillFrom.Name = "labelFillFrom";
			this.labelFillFrom.Size = new System.Drawing.Size(45, 13);
			this.labelFillFrom.TabIndex = 23;
			this.labelFillFrom.Text = "Fill From";
			// 
			// textBoxUserValue
			// 
			this.textBoxUserValue.Location = new System.Drawing.Point(64, 40);
			this.textBoxUserValue.Name = "textBoxUserValue";
			this.textBoxUserValue.Size = new System.Drawing.Size(100, 20);
			this.textBoxUserValue.TabIndex = 48;
			this.textBoxUserValue.TextChanged += new System.EventHandler(this.textBoxUserValue_TextChanged);
			// 
			// comboBoxGapFillMethod
			// 
			this.comboBoxGapFillMethod.ItemHeight = 13;
			this.comboBoxGapFillMethod.Location = new System.Drawing.Point(64, 11);
			this.comboBoxGapFillMethod.Name = "comboBoxGapFillMethod";
			this.comboBoxGapFillMethod.Size = new System.Drawing.Size(72, 21);
			this.comboBoxGapFillMethod.TabIndex = 31;
			this.comboBoxGapFillMethod.Text = "comboBox1";
			this.comboBoxGapFillMethod.SelectedIndexChanged += new System.EventHandler(this.comboBoxGapFillMethod_SelectedIndexChanged);
			// 
			// comboBoxMissingValuesDate
			// 
			this.comboBoxMissingValuesDate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.comboBoxMissingValuesDate.ItemHeight = 13;
			this.comboBoxMissingValuesDate.Location = new System.Drawing.Point(544, 40);
			this.comboBoxMissingValuesDate.Name = "comboBoxMissingValuesDate";
			this.comboBoxMissingValuesDate.Size = new System.Drawing.Size(128, 21);
			this.comboBoxMissingValuesDate.TabIndex = 50;
			this.comboBoxMissingValuesDate.Text = "comboBox1";
			this.comboBoxMissingValuesDate.SelectedIndexChanged += new System.EventHandler(this.comboBoxMissingValuesDate_SelectedIndexChanged);
			// 
			// label1MissingDataDates
			// 
			this.label1MissingDataDates.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label1MissingDataDates.AutoSize = true;
			this.label1MissingDataDates.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.label1MissingDataDates.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label1MissingDataDates.Location = new System.Drawing.Point(448, 48);
			this.label1MissingDataDates.Name = "label1MissingDataDates";
			this.label1MissingDataDates.Size = new System.Drawing.Size(91, 13);
			this.label1MissingDataDates.TabIndex = 51;
			this.label1MissingDataDates.Text = "No Data Dates";
			// 
			// label14
			// 
			this.label14.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.label14.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label14.Location = new System.Drawing.Point(16, 78);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(54, 40);
			this.label14.TabIndex = 32;
			this.label14.Text = "Derived Flows";
			// 
			// label20
			// 
			this.label20.AutoSize = true;
			this.label20.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.label20.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label20.Location = new System.Drawing.Point(292, 46);
			this.label20.Name = "label20";
			this.label20.Size = new System.Drawing.Size(39, 13);
			this.label20.TabIndex = 5;
			this.label20.Text = "Name";
			// 
			// textBoxSiteName
			// 
			this.textBoxSiteName.Location = new System.Drawing.Point(339, 42);
			this.textBoxSiteName.Name = "textBoxSiteName";
			this.textBoxSiteName.Size = new System.Drawing.Size(106, 20);
			this.textBoxSiteName.TabIndex = 35;
			this.textBoxSiteName.Text = "Derived Flow 1";
			this.textBoxSiteName.TextChanged += new System.EventHandler(this.textBoxSiteName_TextChanged);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.label5.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label5.Location = new System.Drawing.Point(460, 46);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(36, 13);
			this.label5.TabIndex = 36;
			this.label5.Text = "Units";
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.label7.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label7.Location = new System.Drawing.Point(414, 69);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(38, 13);
			this.label7.TabIndex = 37;
			this.label7.Text = "Start:";
			// 
			// label1StartDate
			// 
			this.label1StartDate.AutoSize = true;
			this.label1StartDate.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label1StartDate.Location = new System.Drawing.Point(450, 69);
			this.label1StartDate.Name = "label1StartDate";
			this.label1StartDate.Size = new System.Drawing.Size(110, 13);
			this.label1StartDate.TabIndex = 38;
			this.label1StartDate.Text = "10/01/2008 00:00:15";
			// 
			// labelEndDate
			// 
			this.labelEndDate.AutoSize = true;
			this.labelEndDate.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelEndDate.Location = new System.Drawing.Point(450, 92);
			this.labelEndDate.Name = "labelEndDate";
			this.labelEndDate.Size = new System.Drawing.Size(110, 13);
			this.labelEndDate.TabIndex = 40;
			this.labelEndDate.Text = "10/06/2008 00:23:45";
			// 
			// label17
			// 
			this.label17.AutoSize = true;
			this.label17.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.label17.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label17.Location = new System.Drawing.Point(415, 92);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(33, 13);
			this.label17.TabIndex = 39;
			this.label17.Text = "End:";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label4.Location = new System.Drawing.Point(104, 16);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(0, 13);
			this.label4.TabIndex = 41;
			// 
			// buttonAddGroup
			// 
			this.buttonAddGroup.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonAddGroup.Image = ((System.Drawing.Image)(resources.GetObject("buttonAddGroup.Image")));
			this.buttonAddGroup.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonAddGroup.Location = new System.Drawing.Point(25, 41);
			this.buttonAddGroup.Name = "buttonAddGroup";
			this.buttonAddGroup.Size = new System.Drawing.Size(23, 18);
			this.buttonAddGroup.TabIndex = 42;
			this.buttonAddGroup.Click += new System.EventHandler(this.buttonAddGroup_Click);
			// 
			// labelGroup
			// 
			this.labelGroup.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelGroup.Location = new System.Drawing.Point(81, 46);
			this.labelGroup.Name = "labelGroup";
			this.labelGroup.Size = new System.Drawing.Size(79, 13);
			this.labelGroup.TabIndex = 43;
			this.labelGroup.Text = "Group1";
			// 
			// checkBoxCumulative
			// 
			this.checkBoxCumulative.Checked = true;
			this.checkBoxCumulative.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxCumulative.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.checkBoxCumulative.Location = new System.Drawing.Point(418, 109);
			this.checkBoxCumulative.Name = "checkBoxCumulative";
			this.checkBoxCumulative.Size = new System.Drawing.Size(120, 24);
			this.checkBoxCumulative.TabIndex = 44;
			this.checkBoxCumulative.Text = "Include Cumulative";
			this.checkBoxCumulative.CheckedChanged += new System.EventHandler(this.checkBoxCumulative_CheckedChanged);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.pictureBox1.Location = new System.Drawing.Point(59, 43);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(16, 16);
			this.pictureBox1.TabIndex = 45;
			this.pictureBox1.TabStop = false;
			// 
			// pictureBox2
			// 
			this.pictureBox2.Enabled = false;
			this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
			this.pictureBox2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.pictureBox2.Location = new System.Drawing.Point(174, 43);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new System.Drawing.Size(17, 16);
			this.pictureBox2.TabIndex = 46;
			this.pictureBox2.TabStop = false;
			// 
			// labelSubgroup
			// 
			this.labelSubgroup.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelSubgroup.Location = new System.Drawing.Point(196, 46);
			this.labelSubgroup.Name = "labelSubgroup";
			this.labelSubgroup.Size = new System.Drawing.Size(88, 13);
			this.labelSubgroup.TabIndex = 44;
			this.labelSubgroup.Text = "Subgroup1";
			// 
			// errorProvider1
			// 
			this.errorProvider1.ContainerControl = this;
			this.errorProvider1.Icon = ((System.Drawing.Icon)(resources.GetObject("errorProvider1.Icon")));
			// 
			// labelUnits
			// 
			this.labelUnits.AutoSize = true;
			this.labelUnits.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelUnits.Location = new System.Drawing.Point(500, 46);
			this.labelUnits.Name = "labelUnits";
			this.labelUnits.Size = new System.Drawing.Size(19, 13);
			this.labelUnits.TabIndex = 47;
			this.labelUnits.Text = "l/s";
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.label8.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label8.Location = new System.Drawing.Point(548, 46);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(105, 13);
			this.label8.TabIndex = 48;
			this.label8.Text = "Interval (minutes)";
			// 
			// labelIntervalMinutes
			// 
			this.labelIntervalMinutes.AutoSize = true;
			this.labelIntervalMinutes.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelIntervalMinutes.Location = new System.Drawing.Point(652, 46);
			this.labelIntervalMinutes.Name = "labelIntervalMinutes";
			this.labelIntervalMinutes.Size = new System.Drawing.Size(19, 13);
			this.labelIntervalMinutes.TabIndex = 49;
			this.labelIntervalMinutes.Text = "15";
			// 
			// listViewDerivedFlows
			// 
			this.listViewDerivedFlows.Alignment = System.Windows.Forms.ListViewAlignment.Default;
			this.listViewDerivedFlows.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.listViewDerivedFlows.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader7,
            this.columnHeader11});
			this.listViewDerivedFlows.FullRowSelect = true;
			this.listViewDerivedFlows.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewDerivedFlows.HideSelection = false;
			this.listViewDerivedFlows.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem10,
            listViewItem12});
			this.listViewDerivedFlows.Location = new System.Drawing.Point(70, 70);
			this.listViewDerivedFlows.MultiSelect = false;
			this.listViewDerivedFlows.Name = "listViewDerivedFlows";
			this.listViewDerivedFlows.Size = new System.Drawing.Size(341, 56);
			this.listViewDerivedFlows.TabIndex = 27;
			this.listViewDerivedFlows.UseCompatibleStateImageBehavior = false;
			this.listViewDerivedFlows.View = System.Windows.Forms.View.Details;
			this.listViewDerivedFlows.Selected += new Valmebex.CommonStuff.ValmebexListView.SelectedDelegate(this.listViewDerivedFlows_Selected);
			// 
			// columnHeader7
			// 
			this.columnHeader7.Text = "Name";
			this.columnHeader7.Width = 248;
			// 
			// columnHeader11
			// 
			this.columnHeader11.Text = "Synthesised";
			this.columnHeader11.Width = 70;
			// 
			// DerivedSiteView
			// 
			this.AllowDrop = true;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(704, 646);
			this.Controls.Add(this.labelIntervalMinutes);
			this.Controls.Add(this.textBoxSiteName);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.labelUnits);
			this.Controls.Add(this.label20);
			this.Controls.Add(this.checkBoxCumulative);
			this.Controls.Add(this.labelGroup);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.labelEndDate);
			this.Controls.Add(this.label17);
			this.Controls.Add(this.labelSubgroup);
			this.Controls.Add(this.label1StartDate);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.label14);
			this.Controls.Add(this.pictureBox2);
			this.Controls.Add(this.buttonAddGroup);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.listViewDerivedFlows);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonSave);
			this.Controls.Add(this.groupBox1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "DerivedSiteView";
			this.ShowInTaskbar = false;
			this.Text = "Derived Flow";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.DerivedSiteView_Closing);
			this.Closed += new System.EventHandler(this.DerivedSiteView_Closed);
			this.Load += new System.EventHandler(this.DerivedSiteView_Load);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.DerivedSiteView_DragDrop);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.DerivedSiteView_DragEnter);
			this.DragOver += new System.Windows.Forms.DragEventHandler(this.DerivedSiteView_DragOver);
			this.groupBox1.ResumeLayout(false);
			this.contextMenuStrip1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.groupGapfill.ResumeLayout(false);
			this.groupGapfill.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
