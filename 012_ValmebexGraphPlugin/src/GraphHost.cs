/*
 * Hosts a WPF chart that plots logged meter and event data read from a DataBase, and lets the user
 * choose view ranges, units, derivation intervals, labels, overlays, screenshots and printouts.
 * Objects passed to AddPWObject, or dropped on the control, are searched for events and meters.
 * Each one becomes a LoggingFunction wrapped in a TraceData and goes through SetupTrace, which
 * makes all normal traces share one date X axis and gives each data-type key one Y axis and one
 * choice of display units. Changing the legend selection drives most other controls through
 * LegendSelectionChanged. Overlay mode replaces the bound legend with a hand-filled list holding a
 * shiftable copy of the selected trace, plus an optional difference trace. The
 * m_IgnoreChartRangeChanges flag keeps the chart range and the ViewRange dependency properties
 * from feeding changes back to each other.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Linq;
using Valmebex.Graph;
using Valmebex.Graph.Elements;
using Valmebex.Graph.DataModel;
using System.Diagnostics;
using Valmebex.Graph.DataModel.AxisCalculation;
using Valmebex.Graph.DataModel.EventArgs;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using System.Windows.Threading;
using Valmebex.UILibrary;
using System.Windows.Xps.Packaging;
using Valmebex.UILibrary.Wpf;
using System.IO;
using Microsoft.Win32;
using Trace = Valmebex.Graph.Trace;
using DataLabel = DalleRex.CommonData.LoggingFunction.DataLabel;
using SerialRect = DalleRex.CommonData.LoggingFunction.DataLabel.SerialRect;
using PluginResources = Valmebex.GraphPlugin.Resources;

namespace Valmebex.GraphPlugin
{
    /// <summary>
    /// Interaction logic for GraphHost.xaml
    /// </summary>
    public partial class GraphHost : UserControl, INotifyPropertyChanged
    {
        #region Constants
        /// <summary>
        /// Key of the X axis shared by every normal trace and by the compare trace. The overlay
        /// copy is built on DATETIME_AXIS_OVERLAY_KEY instead, so its axis transform can be shifted
        /// without moving the others.
        /// </summary>
        public const string DATETIME_AXIS_KEY = "dateaxis";
        public const string DATETIME_AXIS_OVERLAY_KEY = "dateaxis_overlay";
        /// <summary>
        /// Opacities given to the stroke and fill brushes built in PopulateTraceColors.
        /// </summary>
        private const double ALPHA_STROKE = 1.0;
        private const double ALPHA_FILL = 0.20;
        #endregion

        #region Variables
        /// <summary>
        /// Set while this control itself moves the chart or writes ViewRangeStart and ViewRangeEnd,
        /// so that the range-changed callbacks do not push the same change back again.
        /// </summary>
        private bool m_IgnoreChartRangeChanges = false;
        private bool m_IsDataCompareAbsolute;
        private bool m_MovingLabel = false;
        /// <summary>
        /// Size handed to ChartLabel.Edit for a newly placed label; EditLabel uses the same 150 by
        /// 50 size.
        /// </summary>
        private Size LABEL_EDIT_SIZE = new Size(150, 50);
        /// <summary>
        /// Label picked by its Move menu item. While m_MovingLabel is set, the next chart-area
        /// click moves this label there, and LabelMoveOff then clears both fields.
        /// </summary>
        private ChartLabel m_LabelToMove = null;
        /// <summary>
        /// Fixed colours for the overlay copy and the compare trace. They replace the colour the
        /// trace would otherwise take from m_ColorList.
        /// </summary>
        private readonly Color OVERLAY_COLOUR = Colors.DarkMagenta;
        private readonly Color COMPARE_COLOUR = Colors.RoyalBlue;
        /// <summary>
        /// Every overlay step option, built once in AddIntervals. AddOverlayIntervals places in the
        /// overlay combo only the subset that fits the selected trace's data interval.
        /// </summary>
        private ComboBoxItem[] m_OverlayIntervalOptions = null;
        /// <summary>
        /// Next position in m_ColorList; it wraps back to 0 after the last colour.
        /// </summary>
        private int m_ColourIndex;
        private DataBase m_Database;
        /// <summary>
        /// Overlay state: the trace being overlaid, its shifted copy, and the difference trace.
        /// They are null until overlay mode is turned on and are set back to null when it is turned
        /// off; m_CompareTrace stays null until a compare is first built.
        /// </summary>
        private TraceData m_RootOverlayTrace;
        private TraceData m_OverlayTrace;
        private TraceData m_CompareTrace;

        #endregion

        #region Property Accessors
        /// <summary>
        /// Required to be a dependency property for data binding
        /// </summary>
        public DateTime ViewRangeStart
        {
            get { return (DateTime)GetValue(ViewRangeStartProperty); }
            set { SetValue(ViewRangeStartProperty, value); }
        }

        /// <summary>
        /// The default start is today's midnight and the default end (below) is the time of
        /// registration. Both defaults are read once, when the static field is initialised.
        /// </summary>
        public static readonly DependencyProperty ViewRangeStartProperty =
            DependencyProperty.Register("ViewRangeStart", typeof(DateTime), typeof(GraphHost), new UIPropertyMetadata(DateTime.Today, OnViewRangeStartChanged));
        /// <summary>
        /// Runs on every ViewRangeStart change. A change made by the user moves the chart through
        /// SetDateRange; one written by Chart_RangeChanged is skipped because the flag is set at
        /// that moment.
        /// </summary>
        private static void OnViewRangeStartChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            GraphHost owner = sender as GraphHost;
            if (!owner.m_IgnoreChartRangeChanges == true)
            {
                owner.SetDateRange();
            }
        }
        /// <summary>
        /// Required to be a dependency property for data binding
        /// </summary>
        public DateTime ViewRangeEnd
        {
            get { return (DateTime)GetValue(ViewRangeEndProperty); }
            set { SetValue(ViewRangeEndProperty, value); }
        }
        public static readonly DependencyProperty ViewRangeEndProperty =
            DependencyProperty.Register("ViewRangeEnd", typeof(DateTime), typeof(GraphHost), new PropertyMetadata(DateTime.Now, OnViewRangeEndChanged));
        /// <summary>
        /// Same rule as the start callback: only changes made outside Chart_RangeChanged move the
        /// chart.
        /// </summary>
        private static void OnViewRangeEndChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            GraphHost owner = sender as GraphHost;
            if (!owner.m_IgnoreChartRangeChanges == true)
            {
                owner.SetDateRange();
            }
        }
        private Axis m_DateTimeAxis;
        /// <summary>
        /// Holds the X axis taken from the first trace set up, and raises PropertyChanged so that
        /// bindings refresh.
        /// </summary>
        public Axis DateTimeAxis
        {
            get { return m_DateTimeAxis; }
            private set
            {
                m_DateTimeAxis = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("DateTimeAxis"));
                }
            }
        }
        /// <summary>
        /// Null when the legend is missing, when nothing is selected, or when the selected item is
        /// not a TraceData; most handlers test for this before use.
        /// </summary>
        public TraceData SelectedTrace
        {
            get 
            {
                if(m_Legend != null) return m_Legend.SelectedItem as TraceData;
                else return null;
            }
        }
        /// <summary>
        /// Only valid once SetupTrace has assigned the date axis; reading it before the first trace
        /// dereferences a null m_DateTimeAxis.
        /// </summary>
        public DateTimeAxisCalculator DateTimeAxisCalculator
        {
            get
            {
                return m_DateTimeAxis.AxisCalculator as DateTimeAxisCalculator;
            }
        }
        #endregion

        #region Event Handling
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Collections
        /// <summary>
        /// Stroke colours handed out in turn by PopulateTraceColors; the ninth trace gets red
        /// again.
        /// </summary>
        Color[] m_ColorList =
        {
            Colors.Red, 
            Colors.Blue, 
            Colors.Green,
            Colors.Purple, 
            Colors.MediumSlateBlue,
            Colors.Peru,
            Colors.Teal,
            Colors.Maroon
        };
        /// <summary>
        /// A list of the data source objects that are currently listed in the data legend
        /// </summary>
        public ObservableCollection<TraceData> TraceData { get { return m_TraceDataCollection; } }
        // data storage objects
        private ObservableCollection<TraceData> m_TraceDataCollection = new ObservableCollection<TraceData>();
        /// <summary>
        /// Store the axis associated with a given data type
        /// </summary>
        private Dictionary<string, Axis> m_ValueAxisList = new Dictionary<string, Axis>();
        /// <summary>
        /// Track the currently used units for each type of data
        /// </summary>
        private Dictionary<string, DataUnitsType> m_CurrentUnitsDict = new Dictionary<string, DataUnitsType>();
        /// <summary>
        /// Units each data-type key can be converted to. StoreCollections fills this from the first
        /// trace of that type, and the list becomes the units combo's items when such a trace is
        /// selected.
        /// </summary>
        private Dictionary<string, List<DataUnitsType>> m_UnitsCollections = new Dictionary<string, List<DataUnitsType>>();
        #endregion

        #region Constructors
        /// <summary>
        /// Fills the interval combos, then selects index 8, the 20 minute entry. The database is
        /// kept for walking objects, reading event and logged data, and saving.
        /// </summary>
        public GraphHost(DataBase a_Database)
        {
            InitializeComponent();

            m_Database = a_Database;

            AddIntervals();

            m_ComboBox_Interval.SelectedIndex = 8;
        }
        /// <summary>
        /// Fills the interval combo with 19 fixed steps, from 1 minute to 1 week. It also builds
        /// the overlay step options but does not show them yet; the month and year steps are fixed
        /// spans of 30 and 365 days.
        /// </summary>
        private void AddIntervals()
        {
            AddIntervalComboItem(m_ComboBox_Interval, "1 " + PluginResources.strIntervalMinute, new TimeSpan(0, 0, 1, 0));
            AddIntervalComboItem(m_ComboBox_Interval, "2 " + PluginResources.strIntervalMinutes, new TimeSpan(0, 0, 2, 0));
            AddIntervalComboItem(m_ComboBox_Interval, "3 " + PluginResources.strIntervalMinutes, new TimeSpan(0, 0, 3, 0));
            AddIntervalComboItem(m_ComboBox_Interval, "4 " + PluginResources.strIntervalMinutes, new TimeSpan(0, 0, 4, 0));
            AddIntervalComboItem(m_ComboBox_Interval, "5 " + PluginResources.strIntervalMinutes, new TimeSpan(0, 0, 5, 0));
            AddIntervalComboItem(m_ComboBox_Interval, "6 " + PluginResources.strIntervalMinutes, new TimeSpan(0, 0, 6, 0));
            AddIntervalComboItem(m_ComboBox_Interval, "10 " + PluginResources.strIntervalMinutes, new TimeSpan(0, 0, 10, 0));
            AddIntervalComboItem(m_ComboBox_Interval, "15 " + PluginResources.strIntervalMinutes, new TimeSpan(0, 0, 15, 0));
            AddIntervalComboItem(m_ComboBox_Interval, "20 " + PluginResources.strIntervalMinutes, new TimeSpan(0, 0, 20, 0));
            AddIntervalComboItem(m_ComboBox_Interval, "30 " + PluginResources.strIntervalMinutes, new TimeSpan(0, 0, 30, 0));
            AddIntervalComboItem(m_ComboBox_Interval, "1 " + PluginResources.strIntervalHour, new TimeSpan(0, 1, 0, 0));
            AddIntervalComboItem(m_ComboBox_Interval, "2 " + PluginResources.strIntervalHours, new TimeSpan(0, 2, 0, 0));
            AddIntervalComboItem(m_ComboBox_Interval, "3 " + PluginResources.strIntervalHours, new TimeSpan(0, 3, 0, 0));
            AddIntervalComboItem(m_ComboBox_Interval, "4 " + PluginResources.strIntervalHours, new TimeSpan(0, 4, 0, 0));
            AddIntervalComboItem(m_ComboBox_Interval, "5 " + PluginResources.strIntervalHours, new TimeSpan(0, 5, 0, 0));
            AddIntervalComboItem(m_ComboBox_Interval, "6 " + PluginResources.strIntervalHours, new TimeSpan(0, 6, 0, 0));
            AddIntervalComboItem(m_ComboBox_Interval, "12 " + PluginResources.strIntervalHours, new TimeSpan(0, 12, 0, 0));
            AddIntervalComboItem(m_ComboBox_Interval, "1 " + PluginResources.strIntervalDay, new TimeSpan(1, 0, 0, 0));
            AddIntervalComboItem(m_ComboBox_Interval, "1 " + PluginResources.strIntervalWeek, new TimeSpan(7, 0, 0, 0));

            // These items are created with no parent. Only AddOverlayIntervals places them into
            // the overlay combo.
            m_OverlayIntervalOptions = new ComboBoxItem[]
            {
                GetComboBoxItem(m_ComboBox_OverlayControlInterval, "15 " + PluginResources.strIntervalMinutes, new TimeSpan(0, 0, 15, 0)),
                GetComboBoxItem(m_ComboBox_OverlayControlInterval, "1 " + PluginResources.strIntervalHour, new TimeSpan(0, 1, 0, 0)),
                GetComboBoxItem(m_ComboBox_OverlayControlInterval, "12 " + PluginResources.strIntervalHours, new TimeSpan(0, 12, 0, 0)),
                GetComboBoxItem(m_ComboBox_OverlayControlInterval, "1 " + PluginResources.strIntervalDay, new TimeSpan(1, 0, 0, 0)),
                GetComboBoxItem(m_ComboBox_OverlayControlInterval, "1 " + PluginResources.strIntervalWeek, new TimeSpan(7, 0, 0, 0)),
                GetComboBoxItem(m_ComboBox_OverlayControlInterval, "1 " + PluginResources.strIntervalMonth, new TimeSpan(30, 0, 0, 0)),
                GetComboBoxItem(m_ComboBox_OverlayControlInterval, "1 " + PluginResources.strIntervalYear, new TimeSpan(365, 0, 0, 0))
            };
        }
        /// <summary>
        /// Uses a 50 millisecond floor. Every option is a whole multiple of it, so all seven are
        /// listed.
        /// </summary>
        private void AddOverlayIntervals()
        {
            AddOverlayIntervals(new TimeSpan(0, 0, 0, 0, 50));
        }
        /// <summary>
        /// Keeps an option only when the longer of it and a_MinInterval is a whole multiple of the
        /// shorter. For a 15 minute data interval all seven options remain; for 7 minutes only the
        /// week remains (604800 s is 1440 × 420 s). The 1 day option becomes the default when kept,
        /// otherwise the first kept item does. A zero-length interval makes the modulo divide by
        /// zero.
        /// </summary>
        private void AddOverlayIntervals(TimeSpan a_MinInterval)
        {
            // The same ComboBoxItem instances are added again on every call, so they must first be
            // detached from the combo.
            m_ComboBox_OverlayControlInterval.Items.Clear();
            int defaultIndex = 0;
            foreach (ComboBoxItem item in m_OverlayIntervalOptions)
            {
                TimeSpan currentInterval = (TimeSpan)(item.Tag);
                if (Math.Max(a_MinInterval.Ticks, currentInterval.Ticks) % Math.Min(a_MinInterval.Ticks, currentInterval.Ticks) == 0)
                {
                    m_ComboBox_OverlayControlInterval.Items.Add(item);
                    if (currentInterval.TotalDays == 1)
                    {
                        defaultIndex = m_ComboBox_OverlayControlInterval.Items.IndexOf(item);
                    }
                }
            }
            m_ComboBox_OverlayControlInterval.SelectedIndex = defaultIndex;
        }
        /// <summary>
        /// Tag holds the TimeSpan, and the handlers cast Tag straight back to TimeSpan, so every
        /// item in both interval combos has to be built here.
        /// </summary>
        private ComboBoxItem GetComboBoxItem(ComboBox a_Parent, string a_Text, TimeSpan timeSpan)
        {
            ComboBoxItem item = new ComboBoxItem() { Content = a_Text, Tag = timeSpan };
            return item;
        }
        private void AddIntervalComboItem(ComboBox a_Parent, string a_Text, TimeSpan timeSpan)
        {
            ComboBoxItem item = GetComboBoxItem(a_Parent, a_Text, timeSpan);
            a_Parent.Items.Add(item);
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Writes every trace flagged NeedsSaving to the database, showing a wait cursor during
        /// each write.
        /// </summary>
        public void SaveAll()
        {
            foreach (TraceData trace in m_TraceDataCollection)
            {
                if (trace.NeedsSaving == true)
                {
                    this.Cursor = Cursors.Wait;
                    SaveLoggedData(trace);
                    this.Cursor = Cursors.Arrow;
                }
            }
        }
        /// <summary>
        /// Add a given object to the list of data sources. Will find all graphable objects within
        /// this objects children and add them.
        /// </summary>
        /// <param name="a_Data"></param>
        public void AddPWObject(PWObject a_Data)
        {
            // IsGraphableRecurseHandler appends every Event and Meter object found under a_Data to
            // this list, and traces are added in the order FastReverse yields them. isInitialAdd
            // is read before anything is added: the first trace is framed by AddTraceToChart,
            // while later batches are reframed on the selected trace at the end.
            List<PWObject> objects = new List<PWObject>();
            RecurseObjectsHandler getGraphableObjectsHandler = new RecurseObjectsHandler(IsGraphableRecurseHandler);
            bool isInitialAdd = (m_TraceDataCollection.Count == 0);
            m_Database.RecurseObjects(getGraphableObjectsHandler, a_Data, objects);
            foreach (PWObject o in objects.FastReverse())
            {
                switch (o.DataObjectType)
                {
                    case ObjectType.Event:
                        {
                            AddEventData(o);
                            break;
                        }
                    case ObjectType.Meter:
                        {
                            LoggingFunction loggedData = m_Database.GetLoggedData(o);
                            ReadingsTypeEnum readType = loggedData.ReadingsType.ReadingsTypeEnum;
                            // Cumulative meter readings are drawn as steps, all others as lines.
                            if (readType == ReadingsTypeEnum.Cumulative)
                            {
                                AddLoggedData(loggedData, DrawMode.Step, "", DATETIME_AXIS_KEY);
                            }
                            else
                            {
                                AddLoggedData(loggedData, DrawMode.Line, "", DATETIME_AXIS_KEY);
                            }
                            break;
                        }
                }
            }
            if (isInitialAdd == false)
            {
                ViewTrace(SelectedTrace, false);
            }
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Adds all relevant logged data from the given event block (indicated by a_Data) to the graph for display
        /// </summary>
        /// <param name="a_Data"></param>
        private void AddEventData(PWObject a_Data)
        {
            // Only pulse count, binary status and binary event blocks are graphed. Any other block
            // type, or a channel missing from the event data, adds nothing.
            EventData eventData = m_Database.GetEventData(a_Data);
            // The block type and the channel come from CustomValues; both keys must exist and hold
            // these types, or the casts throw.
            EventDataBlockTypes eventType = (EventDataBlockTypes)a_Data.CustomValues["EventDataType"];
            string channel = (string)a_Data.CustomValues["Channel"];
            if ((eventType == EventDataBlockTypes.PulseCount) ||
                (eventType == EventDataBlockTypes.BinaryStatus) ||
                (eventType == EventDataBlockTypes.BinaryEvent))
            {
                // get the individual measures channel from the data
                EventDataBlock nonDerivedDataBlock = eventData.GetEventDataBlock(eventType, channel);
                // if the channel exists on the eventdata, get the logging functions
                if (nonDerivedDataBlock != null)
                {
                    // Builds three functions: the raw one, a 15 minute interval average, and a
                    // cumulative total in litres taken from that average. PulseCount adds all
                    // three, BinaryStatus the first two, and BinaryEvent only the raw one drawn as
                    // steps. RederiveSelectedTrace later tells these traces apart by draw mode
                    // (Line is the average, Step is the total), so the modes set here must stay in
                    // step with it.
                    LoggingFunction nonDerivedLoggedFunction = eventData.CreateNonDerivedLoggingFunction(nonDerivedDataBlock);
                    LoggingFunction intervalDerivedLoggedFunction = eventData.CreateDerivedLoggingFunction(new TimeSpan(0, 15, 0), nonDerivedDataBlock);
                    LoggingFunction cumlativeTotalLoggedFunction = intervalDerivedLoggedFunction.CreateDerivedCumulativeTotalLoggingFunction(intervalDerivedLoggedFunction.DataInterval, DataUnitsEnum.Litres);
                    switch (eventType)
                    {
                        case (EventDataBlockTypes.BinaryEvent):
                            AddLoggedData(nonDerivedLoggedFunction, DrawMode.Step, "", DATETIME_AXIS_KEY);
                            break;
                        case (EventDataBlockTypes.BinaryStatus):
                            AddLoggedData(nonDerivedLoggedFunction, DrawMode.LineMarkers, "", DATETIME_AXIS_KEY);
                            AddLoggedData(intervalDerivedLoggedFunction, DrawMode.Line, PluginResources.strDerivedAverage, DATETIME_AXIS_KEY);
                            break;
                        case (EventDataBlockTypes.PulseCount):
                            AddLoggedData(nonDerivedLoggedFunction, DrawMode.LineMarkers, "", DATETIME_AXIS_KEY);
                            AddLoggedData(intervalDerivedLoggedFunction, DrawMode.Line, PluginResources.strDerivedAverage, DATETIME_AXIS_KEY);
                            AddLoggedData(cumlativeTotalLoggedFunction, DrawMode.Step, PluginResources.strDerivedCumulativeTotal, DATETIME_AXIS_KEY);
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Add a given set of logged data to the graph for display. 
        /// </summary>
        /// <param name="a_LoggedData">The logged data to add</param>
        /// <param name="a_DrawMode">The draw mode to display</param>
        /// <param name="a_CustomSuffix">A custom suffix to add to the name of the data</param>
        /// <returns></returns>
        private TraceData AddLoggedData(LoggingFunction a_LoggedData, DrawMode a_DrawMode, string a_CustomSuffix, string XAxisKey)
        {
            // Creates a chart trace on the given X axis key and on the Y axis key of the data
            // type, then names it, sets it up and adds it. The name joins the site, interval,
            // readings type, type and the second word of the logging function's name. For a name
            // 'Flow Rate' that word is 'Rate'; a one-word name adds nothing.
            DateTime startTime = DateTime.Now;
            Trace trace = Chart.GetNewTrace(XAxisKey, global::Valmebex.GraphPlugin.TraceData.GetDataTypeKey(a_LoggedData));
            string[] splitName = a_LoggedData.Name.Split(' ');
            trace.Name = string.Format("{0} - {1} {2} {3} {4} {5}", a_LoggedData.SiteName, a_LoggedData.MostAppropriateDataIntervalUnits,
                                        a_LoggedData.MostAppropriateDataIntervalUnitsDesc, a_LoggedData.ReadingsType.ToString(),
                                        a_LoggedData.Type.ToString(), (splitName.Length > 1) ? splitName[1] : string.Empty);
            trace.DrawOptions.DrawMode = a_DrawMode;
            TraceData traceData = new TraceData(trace, a_LoggedData);
            traceData.AdditionalInfo = a_CustomSuffix;
            // SetupTrace must run first. It shares the axes, fixes the units and parses the points
            // that AddTraceToChart then scales and frames.
            SetupTrace(traceData, a_DrawMode);
            TimeSpan totalTime = DateTime.Now.Subtract(startTime);
            AddTraceToChart(traceData);
            return traceData;
        }

        private delegate void TraceCreatedDelegate(Trace a_NewTrace, TimeSpan a_TimeTaken);
        
        /// <summary>
        /// Sets the axis transform so that desiredRange.Start × scale + offset equals
        /// dataRange.Start, where scale is the ratio of the two sizes. Example: data 0..100 shown
        /// in 10..20 gives scale 10 and offset −100, so 10 maps to 0 and 20 maps to 100. A
        /// zero-size data range leaves the transform untouched.
        /// </summary>
        private void ScaleAxisToFitRange(Axis axis, Range dataRange, Range desiredRange)
        {
            if (dataRange.Size != 0)
            {
                double scaleValue = dataRange.Size / desiredRange.Size;
                axis.Transform.Scale = scaleValue;
                axis.Transform.Offset = dataRange.Start - (desiredRange.Start * scaleValue);
            }
        }
        /// <summary>
        /// Calls itself again on the UI thread when used from another thread, because it changes
        /// the legend's bound collection and the chart.
        /// </summary>
        private void AddTraceToChart(TraceData a_TraceData)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action<TraceData>(AddTraceToChart), a_TraceData);
                return;
            }
            m_TraceDataCollection.Add(a_TraceData);
            Chart.AddTrace(a_TraceData.Trace, false);
            // Only the first trace on a Y axis rescales that axis to fit the current Y view. Later
            // traces of the same data type reuse the axis as it already is.
            if (a_TraceData.Trace.YAxis.AttachedTraces.Length == 1)
            {
                Range currentYRange = Chart.GetCurrentRange(AxisOrientation.Y);
                Range traceYRange = new Range(a_TraceData.Trace.DataBounds.Top, a_TraceData.Trace.DataBounds.Bottom);
                ScaleAxisToFitRange(a_TraceData.Trace.YAxis, traceYRange, currentYRange);
            }
            LoadLabels(a_TraceData);
            m_Legend.SelectedItem = a_TraceData;
            AutoSizeLegendColumns();
            // The very first trace on the chart is framed at once, without animation.
            if (Chart.Traces.Count == 1)
            {
                ViewTrace(a_TraceData, false);
            }
        }
        /// <summary>
        /// Gives the trace the next colour from m_ColorList at full stroke opacity, then advances
        /// the index with wrap-around.
        /// </summary>
        private void PopulateTraceColors(Trace a_Trace)
        {
            Color nextColour = m_ColorList[m_ColourIndex++];
            if (m_ColourIndex == m_ColorList.Length)
            {
                m_ColourIndex = 0;
            }
            SolidColorBrush strokeBrush = new SolidColorBrush(nextColour);
            strokeBrush.Opacity = ALPHA_STROKE;
            SolidColorBrush fillBrush = new SolidColorBrush(nextColour);
            fillBrush.Opacity = ALPHA_FILL;

            a_Trace.DrawOptions.StrokeColour = strokeBrush;
        }
        /// <summary>
        /// The first trace's X axis becomes the shared DateTimeAxis, with a calculator anchored at
        /// today's date. Every later trace is parsed through that calculator.
        /// </summary>
        private void SetupTrace(TraceData a_NewTraceData, DrawMode a_DrawMode)
        {
            string dataType = a_NewTraceData.DataTypeKey;
            // check if we've already created the date axis
            if (m_DateTimeAxis == null)
            {
                DateTimeAxis = a_NewTraceData.Trace.XAxis;
                // setup the new axis
                DateTimeAxis.AxisCalculator = AxisCalculators.GetDateTimeCalculator(DateTime.Now.Date);
                DateTimeAxis.Label = string.Empty;
            }
            // Order matters here. The unit list and the current units must be stored before
            // parsing, because ParseLoggingFunction is given m_CurrentUnitsDict[key], and the
            // indexer throws for an unknown key.
            StoreCollections(a_NewTraceData, dataType);
            CreateValueAxes(a_NewTraceData, dataType);
            SetupAxisUnits(a_NewTraceData);
            a_NewTraceData.ParseLoggingFunction(a_NewTraceData.LoggedData, DateTimeAxisCalculator, m_CurrentUnitsDict[a_NewTraceData.DataTypeKey]);
            PopulateTraceColors(a_NewTraceData.Trace);
        }

        /// <summary>
        /// The first trace of a data type hands its own Y axis to m_ValueAxisList and labels it
        /// with units and translated type names, adding the readings type for cumulative data.
        /// Later traces of that type are moved onto the stored axis, so one axis serves each type.
        /// </summary>
        private void CreateValueAxes(TraceData a_NewTraceData, string dataType)
        {
            // if this data type has not been parsed before, add this axis to the list of known axis
            if (m_ValueAxisList.ContainsKey(dataType) == false)
            {
                m_ValueAxisList.Add(dataType, a_NewTraceData.Trace.YAxis);
                m_ValueAxisList[dataType].UnitAbbreviation = a_NewTraceData.LoggedData.DataUnits.ShortDescription;
                m_ValueAxisList[dataType].UnitLabel = a_NewTraceData.LoggedData.DataUnits.Description;
                if (a_NewTraceData.LoggedData.IsCumulative())
                {
                    m_ValueAxisList[dataType].Label = string.Format("{0} - {1}",
                        a_NewTraceData.LoggedData.Type.LoggingFunctionEnum.ToTranslatedString(typeof(LoggingFunctionEnum), PluginResources.ResourceManager, "strReadingType"),
                        a_NewTraceData.LoggedData.ReadingsType.ReadingsTypeEnum.ToTranslatedString(typeof(ReadingsTypeEnum), PluginResources.ResourceManager, "strReadingType"));
                }
                else
                {
                    m_ValueAxisList[dataType].Label = a_NewTraceData.LoggedData.Type.LoggingFunctionEnum.ToTranslatedString(typeof(LoggingFunctionEnum), PluginResources.ResourceManager, "strReadingType");
                }
                LoggingFunctionEnum type = a_NewTraceData.LoggedData.Type.LoggingFunctionEnum;
                // State-range data gets a state calculator on its axis.
                if (type == LoggingFunctionEnum.StateRange)
                {
                    m_ValueAxisList[dataType].AxisCalculator = AxisCalculators.GetStateCalculator(m_ValueAxisList[dataType]);
                }
            }
            else
            {
                // apply the existing axis
                a_NewTraceData.Trace.YAxis = m_ValueAxisList[dataType];
            }
        }

        /// <summary>
        /// Looks up the units a data type can be converted to. Cumulative Volume is looked up as a
        /// litres-per-second flow rate, and cumulative Dosage or Standard as Rate; a null result
        /// becomes an empty list. Only the first trace of a key stores its list.
        /// </summary>
        private void StoreCollections(TraceData a_NewTraceData, string dataType)
        {
            LoggingFunctionEnum loggingFunction = a_NewTraceData.LoggedData.Type.LoggingFunctionEnum;
            if (a_NewTraceData.LoggedData.ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.Cumulative)
            {
                switch (a_NewTraceData.LoggedData.Type.LoggingFunctionEnum)
                {
                    case LoggingFunctionEnum.Volume:
                        loggingFunction = LoggingFunctionEnum.FlowRateLitresPerSecond;
                        break;
                    case LoggingFunctionEnum.Dosage:
                    case LoggingFunctionEnum.Standard:
                        loggingFunction = LoggingFunctionEnum.Rate;
                        break;
                }
            }
            DataUnitsType[] units = DataUnitsType.GetConvertableUnits(loggingFunction, a_NewTraceData.LoggedData.DataUnits.DataUnitsEnum);
            if (units == null)
            {
                units = new DataUnitsType[0];
            }
            if (!m_UnitsCollections.ContainsKey(dataType))
            {
                m_UnitsCollections.Add(dataType, new List<DataUnitsType>(units));
            }
        }
        /// <summary>
        /// Records the display units once per data type, and later traces inherit them. Cumulative
        /// pulse counts start in litres and cumulative binary status in megalitres; the other
        /// listed block types keep the default from GetDefaultUnits.
        /// </summary>
        private void SetupAxisUnits(TraceData a_NewTraceData)
        {
            string dataType = a_NewTraceData.DataTypeKey;
            // store the units used for this type of data
            if (m_CurrentUnitsDict.ContainsKey(a_NewTraceData.DataTypeKey) == false)
            {
                DataUnitsType existingUnits = (DataUnitsType)DataUnitsType.GetDefaultUnits(a_NewTraceData.LoggedData);
                // some cumulative totals are displayed in units other than their defaults
                if (a_NewTraceData.LoggedData.IsCumulative())
                {
                    switch (a_NewTraceData.GetEventBlockType())
                    {
                        case EventDataBlockTypes.BinaryEvent:
                        case EventDataBlockTypes.BinaryStatus2:
                        case EventDataBlockTypes.BinaryStatusLow:
                        case EventDataBlockTypes.BinaryStatusHigh:
                            break;
                        case EventDataBlockTypes.PulseCount:
                            existingUnits = new DataUnitsType(DataUnitsEnum.Litres);
                            break;
                        case EventDataBlockTypes.BinaryStatus:
                            existingUnits = new DataUnitsType(DataUnitsEnum.MegaLitres);
                            break;
                    }
                }
                m_CurrentUnitsDict.Add(a_NewTraceData.DataTypeKey, existingUnits);
            }
        }
        #endregion

        #region Other Functions
        /// <summary>
        /// Moves the X view to the span chosen in the data-range combo. Rolling spans end at a
        /// reference time. That time is the selected trace's last reading or, with no selection,
        /// the latest last reading of all traces, but never earlier than now. The numeric spans
        /// treat one axis unit as one day: Last24Hours subtracts 1 and Last7Days subtracts 7.
        /// </summary>
        private void UpdateDataRange()
        {
            if (IsLoaded == true && m_DateTimeAxis != null)
            {
                bool useAnimation = true;
                Range range = null;
                DateTime referenceDateTime = DateTime.Now;
                if (SelectedTrace == null)
                {
                    if (TraceData.Count > 0)
                    {
                        foreach (TraceData data in TraceData)
                        {
                            if (data.LoggedData.DataFinish > referenceDateTime)
                            {
                                referenceDateTime = data.LoggedData.DataFinish;
                            }
                        }
                    }
                }
                else
                {
                    referenceDateTime = SelectedTrace.LoggedData.DataFinish;
                }
                DateTimeAxisCalculator dateTimeCalculator = m_DateTimeAxis.AxisCalculator as DateTimeAxisCalculator;
                DataRange dateRange = (DataRange)(m_ComboBox_DataRange.SelectedItem as EnumUIObject).Value;
                switch (dateRange)
                {
                    case DataRange.Last24Hours:
                        double endValue = 0;
                        endValue = dateTimeCalculator.DateTimeToDouble(referenceDateTime);

                        range = new Range(endValue - 1, endValue);
                        break;
                    case DataRange.Last7Days:
                        if (m_DateTimeAxis != null)
                        {
                            double end = 0;
                            end = dateTimeCalculator.DateTimeToDouble(referenceDateTime);

                            range = new Range(end - 7, end);
                        }
                        break;
                    case DataRange.LastWeek:
                        referenceDateTime = DateTime.Now;
                        referenceDateTime = referenceDateTime.Date;
                        // This goes back to the Sunday before this week's Monday, and adding 1 gives
                        // that Monday. On Wednesday the 10th this is Monday the 8th; on Sunday the
                        // 14th it is also Monday the 8th.
                        referenceDateTime = referenceDateTime.AddDays(-(((int)referenceDateTime.DayOfWeek + 6) % 7) - 1);
                        // Last week runs from the Monday seven days earlier up to this week's
                        // Monday. On Wednesday the 10th that is Monday the 1st to Monday the 8th.
                        DateTime thisWeekStart = referenceDateTime.AddDays(1);
                        range = new Range(DateTimeAxisCalculator.DateTimeToDouble(thisWeekStart.AddDays(-7)), DateTimeAxisCalculator.DateTimeToDouble(thisWeekStart));
                        break;
                    // This week runs from this week's Monday, found as above, to the following
                    // Monday.
                    case DataRange.ThisWeek:
                        referenceDateTime = DateTime.Now;
                        referenceDateTime = referenceDateTime.Date;
                        referenceDateTime = referenceDateTime.AddDays(-(((int)referenceDateTime.DayOfWeek + 6) % 7) - 1);
                        DateTime LastWeekStart = referenceDateTime.AddDays(1);
                        range = new Range(DateTimeAxisCalculator.DateTimeToDouble(LastWeekStart), DateTimeAxisCalculator.DateTimeToDouble(LastWeekStart) + 7);
                        break;
                    case DataRange.Last2Weeks:
                        double end2 = 0;
                        end2 = dateTimeCalculator.DateTimeToDouble(referenceDateTime);

                        range = new Range(end2 - 14, end2);
                        break;
                    case DataRange.Last30Days:
                        double end30 = 0;
                        end30 = dateTimeCalculator.DateTimeToDouble(referenceDateTime);

                        range = new Range(end30 - 30, end30);
                        break;
                    // Steps back Day − 1 days: on the 17th it goes back 16 days to the 1st. The
                    // span runs from the 1st of the previous month up to that day.
                    case DataRange.LastMonth:
                        referenceDateTime = DateTime.Now;
                        referenceDateTime = referenceDateTime.Date;
                        DateTime thisMonthStart = referenceDateTime.AddDays(-DateTime.Now.Day + 1);
                        DateTime lastMonthStart = thisMonthStart.AddMonths(-1);
                        range = new Range(DateTimeAxisCalculator.DateTimeToDouble(lastMonthStart), DateTimeAxisCalculator.DateTimeToDouble(thisMonthStart));
                        break;
                    // This month runs from the 1st up to the 1st of next month.
                    case DataRange.ThisMonth:
                        referenceDateTime = DateTime.Now;
                        referenceDateTime = referenceDateTime.Date;
                        DateTime thisMonthStartB = referenceDateTime.AddDays(-DateTime.Now.Day + 1);
                        DateTime thisMonthEnd = thisMonthStartB.AddMonths(1);
                        range = new Range(DateTimeAxisCalculator.DateTimeToDouble(thisMonthStartB), DateTimeAxisCalculator.DateTimeToDouble(thisMonthEnd));
                        break;
                    // A rolling 365 axis units back from the reference time, not the previous
                    // calendar year.
                    case DataRange.LastYear:
                        double end365 = 0;
                        end365 = dateTimeCalculator.DateTimeToDouble(referenceDateTime);

                        range = new Range(end365 - 365, end365);
                        break;
                    // Steps back DayOfYear − 1 days to 1 January (on 1 February, day 32, that is
                    // 31 days) and spans one calendar year.
                    case DataRange.ThisYear:
                        referenceDateTime = DateTime.Now;
                        referenceDateTime = referenceDateTime.Date;
                        DateTime thisYearStart = referenceDateTime.AddDays(-DateTime.Now.DayOfYear + 1);
                        DateTime thisYearEnd = thisYearStart.AddYears(1);
                        range = new Range(DateTimeAxisCalculator.DateTimeToDouble(thisYearStart), DateTimeAxisCalculator.DateTimeToDouble(thisYearEnd));
                        break;
                }
                // The view moves only when a trace is selected and the option produced a range.
                // The ends are passed through that trace's X axis scale and offset, and the flag
                // makes any RangeChanged raised during ViewRange ignored.
                if (SelectedTrace != null && range != null)
                {
                    range.Start = SelectedTrace.Trace.XAxis.ApplyScaleAndOffset(range.Start);
                    range.End = SelectedTrace.Trace.XAxis.ApplyScaleAndOffset(range.End);
                    m_IgnoreChartRangeChanges = true;
                    Chart.ViewRange(range, AxisOrientation.X, useAnimation, true);
                    m_IgnoreChartRangeChanges = false;
                }
            }
        }

        /// <summary>
        /// Will toggle the display between normal single data and overlay. Will always result in only two traces being diplayed,
        /// if SelectedTrace is already part of an overlay, will just remove all other traces
        /// </summary>
        private void ToggleOverlayMode(TraceData a_TraceToOverlay, bool a_OverlayStatus)
        {
            // Both branches depend only on a_OverlayStatus. Turning overlay on shows its controls,
            // creates the shifted copy and replaces the legend's bound source with a hand-filled
            // list of the copy and the original. ItemsSource must be cleared before Items is used,
            // since WPF does not allow both at once. LegendSelectionChanged then runs
            // QueryTraceIsolation, which hides every trace not in that list.
            bool overlayOn = true;
            if (a_OverlayStatus == overlayOn && a_OverlayStatus == true)
            {
                m_Button_Compare.IsEnabled = true;
                m_Button_IssolateSelected.IsEnabled = false;
                m_RootOverlayTrace = a_TraceToOverlay;
                m_Button_Compare.Visibility = Visibility.Visible;
                m_ComboBox_OverlayControlInterval.Visibility = Visibility.Visible;
                m_StackPanel_OverlayOffsetControls.Visibility = Visibility.Visible;
                // A null a_TraceToOverlay yields no copy, and m_OverlayTrace keeps its earlier
                // value.
                TraceData overlayTrace = CreateOverlayTrace(a_TraceToOverlay);
                if (overlayTrace != null)
                {
                    m_OverlayTrace = overlayTrace;
                }
                m_Legend.ItemsSource = null;
                m_Legend.Items.Add(m_OverlayTrace);
                m_Legend.Items.Add(a_TraceToOverlay);
                m_Legend.SelectedItem = a_TraceToOverlay;
                LegendSelectionChanged(SelectedTrace);
            }
            else if (a_OverlayStatus == false)
            {
                // Turning overlay off restores the bound legend, reselects the original trace, and
                // removes the copy from the chart and the collection. Compare is unchecked before
                // m_CompareTrace is cleared, because the Unchecked handler still reads that field.
                m_Button_Compare.IsEnabled = false;
                m_Button_Compare.Visibility = Visibility.Collapsed;
                m_ComboBox_OverlayControlInterval.Visibility = Visibility.Collapsed;
                m_StackPanel_OverlayOffsetControls.Visibility = Visibility.Collapsed;
                m_Button_Compare.IsChecked = false;
                m_Button_IssolateSelected.IsEnabled = true;
                m_Legend.ItemsSource = null;
                m_Legend.Items.Clear();
                m_Legend.ItemsSource = m_TraceDataCollection;
                m_Legend.SelectedItem = a_TraceToOverlay;
                m_Legend.SelectedItem = m_RootOverlayTrace;
                m_RootOverlayTrace = null;
                LegendSelectionChanged(SelectedTrace);
                Chart.RemoveTrace(m_OverlayTrace.Trace, true);
                m_TraceDataCollection.Remove(m_OverlayTrace);
                m_CompareTrace = null;
                m_OverlayTrace = null;
            }
        }
        /// <summary>
        /// Adds a second trace over the same logged data on the overlay X axis. It takes the
        /// original's units, the overlay colour, a calculator anchored at the main calculator's
        /// zero date, and the original's scale and offset, so it starts exactly on top of the
        /// original. OffsetOverlay later shifts only this axis.
        /// </summary>
        private TraceData CreateOverlayTrace(TraceData a_TraceToOverlay)
        {
            if (a_TraceToOverlay != null)
            {
                TraceData traceData = AddLoggedData(a_TraceToOverlay.LoggedData, a_TraceToOverlay.Trace.DrawOptions.DrawMode, PluginResources.strOverlay, DATETIME_AXIS_OVERLAY_KEY);
                traceData.Units = a_TraceToOverlay.Units;
                traceData.Trace.DrawOptions.StrokeColour = new SolidColorBrush(OVERLAY_COLOUR);
                // start the offset controls at 0
                traceData.Trace.XAxis.AxisCalculator = AxisCalculators.GetDateTimeCalculator(DateTimeAxisCalculator.ZeroValueDate);
                traceData.Trace.XAxis.Transform.Scale = a_TraceToOverlay.Trace.XAxis.Transform.Scale;
                traceData.Trace.XAxis.Transform.Offset = a_TraceToOverlay.Trace.XAxis.Transform.Offset;
                return traceData;
            }
            return null;
        }
        /// <summary>
        /// Builds or rebuilds the difference trace. offset is the gap between the two X axis
        /// offsets, used as days: after one 1-day Previous step the copy's offset is one lower, so
        /// offset is 1. Each copy reading at time t is matched with the original's reading
        /// containing t + offset days + one data interval. The point plotted at that time is the
        /// original's value minus the copy's.
        /// </summary>
        private TraceData CreateCompareTrace(TraceData a_OverlayTrace, TraceData a_OverlayRootTrace)
        {
            List<PointBlock> pointBlocks = new List<PointBlock>();
            PointBlock pointBlock = new PointBlock();
            double offset = a_OverlayRootTrace.Trace.XAxis.Transform.Offset - a_OverlayTrace.Trace.XAxis.Transform.Offset;
            DateTime readingDateTime = DateTime.Now;
            double value1 = 0;
            double value2 = 0;
            // The copy's first reading is requested in the current display units of its data type.
            // With no first reading, no points are built and the existing m_CompareTrace, possibly
            // null, is returned.
            if (a_OverlayTrace.LoggedData.GetFirstReading(ref value1, ref readingDateTime, (DataUnitsEnum)m_CurrentUnitsDict[a_OverlayTrace.DataTypeKey]))
            {
                do
                {
                    bool pointBlockFinished = false;
                    DateTime thisDateTime = readingDateTime.AddDays(offset);
                    thisDateTime = thisDateTime.Add(a_OverlayTrace.LoggedData.DataInterval);
                    if (a_OverlayRootTrace.LoggedData.GetReadingContaining(thisDateTime, out value2))
                    {
                        if (value1 != LoggingFunction.NO_VALUE && value2 != LoggingFunction.NO_VALUE)
                        {
                            // The original's value is converted from its stored units to the
                            // current display units for its type before subtracting.
                            value2 = DataUnitsType.ConvertUnits(value2, (DataUnitsEnum)a_OverlayRootTrace.LoggedData.DataUnits, (DataUnitsEnum)m_CurrentUnitsDict[a_OverlayRootTrace.DataTypeKey]);
                            double diff = (value2 - value1);
                            double date = DateTimeAxisCalculator.DateTimeToDouble(readingDateTime);
                            // With no shift both series hold the same data, so the difference is
                            // forced to exactly 0.
                            if (offset == 0)
                            {
                                diff = 0;
                            }
                            pointBlock.PointList.Add(new Point(DateTimeAxisCalculator.DateTimeToDouble(thisDateTime), diff));
                        }
                        else
                        {
                            // A missing or NO_VALUE reading closes the current block, so the drawn
                            // line breaks at the gap.
                            pointBlockFinished = true;
                        }
                    }
                    else
                    {
                        pointBlockFinished = true;
                    }
                    if (pointBlockFinished == true)
                    {
                        // When a block closes, RenderedPoints is set to one less than the point
                        // count if it is below that count, and only non-empty blocks are kept. The
                        // last open block gets the same treatment after the loop.
                        if (pointBlock.PointList.Count > pointBlock.RenderedPoints)
                        {
                            pointBlock.RenderedPoints = pointBlock.PointList.Count - 1;
                        }
                        if (pointBlock.PointList.Count > 0)
                        {
                            pointBlocks.Add(pointBlock);
                        }
                        pointBlock = new PointBlock();
                    }
                }
                while (a_OverlayTrace.LoggedData.GetNextReading(out value1, out readingDateTime) == true);

                if (pointBlock.PointList.Count > pointBlock.RenderedPoints)
                {
                    pointBlock.RenderedPoints = pointBlock.PointList.Count - 1;
                }
                if (pointBlock.PointList.Count > 0)
                {
                    pointBlocks.Add(pointBlock);
                }

                Trace trace = null;
                // The compare trace is created once, on the main date axis and the copy's Y axis,
                // and then reused. Later calls only replace its point blocks, with redraw
                // suspended during the swap.
                if (m_CompareTrace == null)
                {
                    trace = Chart.GetNewTrace(DATETIME_AXIS_KEY, a_OverlayTrace.Trace.YAxis.Key);
                    trace.Name = PluginResources.strComparedTrace;
                    m_CompareTrace = new TraceData(trace, a_OverlayTrace.LoggedData);
                    m_CompareTrace.Units = a_OverlayTrace.LoggedData.DataUnits;
                }
                else
                {
                    trace = m_CompareTrace.Trace;
                }
                trace.SuspendRedraw();
                trace.DrawOptions.StrokeColour = new SolidColorBrush(COMPARE_COLOUR);
                trace.DrawOptions.DrawMode = a_OverlayTrace.Trace.DrawOptions.DrawMode;
                trace.PointBlockList.Clear();
                foreach (PointBlock block in pointBlocks)
                {
                    trace.PointBlockList.Add(block);
                }
                trace.ResumeRedraw();
                // It is added to the legend and the chart only when the legend lacks it: on the
                // first build, or after unchecking Compare removed it.
                if(m_Legend.Items.Contains(m_CompareTrace) == false)
                {
                    m_Legend.Items.Add(m_CompareTrace);
                    Chart.AddTrace(m_CompareTrace.Trace, true);
                }
                m_CompareTrace.Trace.Geometry.Visibility = Visibility.Visible;
            }
            return m_CompareTrace;
        }
        /// <summary>
        /// Respond to a new item being selected in the legend
        /// </summary>
        /// <param name="a_NewLegendSelection"></param>
        private void LegendSelectionChanged(TraceData a_NewLegendSelection)
        {
            // Refreshes everything that follows the selection. That covers line widths (1.5 for
            // the selected trace, 0.8 for the rest), the units combo for its data type, the
            // interval panel (enabled for derived data only), and the label button (disabled on
            // overlay and compare traces). It also updates the interval and overlay-step combos,
            // trace visibility and axis sides, then raises PropertyChanged for SelectedTrace.
            Chart.SelectedTrace = a_NewLegendSelection.Trace;
            foreach (TraceData data in m_TraceDataCollection)
            {
                if (data != this.SelectedTrace)
                {
                    data.Trace.DrawOptions.LineWidth = 0.8;
                }
                else
                {
                    data.Trace.DrawOptions.LineWidth = 1.5;
                }
            }
            List<DataUnitsType> unitsAvailableForCurrentSelection = null;
            // A data type with no stored unit list leaves the units combo as it was.
            if (m_UnitsCollections.TryGetValue(a_NewLegendSelection.DataTypeKey, out unitsAvailableForCurrentSelection))
            {
                // set the avail units for the value axis combo
                m_ComboBox_Units.ItemsSource = unitsAvailableForCurrentSelection;
                m_ComboBox_Units.SelectedValue = m_CurrentUnitsDict[a_NewLegendSelection.DataTypeKey];
            }
            if (SelectedTrace.LoggedData.IsDerived)
            {
                m_StackPanel_Interval.IsEnabled = true;
            }
            else
            {
                m_StackPanel_Interval.IsEnabled = false;
            }
            m_Button_Overlay.IsEnabled = true;
            if(SelectedTrace == m_CompareTrace || SelectedTrace == m_OverlayTrace)
            {
                m_Button_AddLabel.IsChecked = false;
                m_Button_AddLabel.IsEnabled = false;
            }
            else
            {
                m_Button_AddLabel.IsEnabled = true;
            }
            // Sets the interval combo to the trace's own interval. If that raises the combo's
            // handler, RederiveSelectedTrace sees an unchanged interval and does nothing.
            SelectInterval(SelectedTrace.LoggedData.DataInterval);
            AddOverlayIntervals(a_NewLegendSelection.LoggedData.DataInterval);
            QueryTraceIsolation();
            AdjustAxisLocations();
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("SelectedTrace"));
            }
        }
        /// <summary>
        /// Picks the entry whose Tag equals a_TimeSpan. An interval not in the list, such as 7
        /// minutes, falls back to the first entry, 1 minute.
        /// </summary>
        private void SelectInterval(TimeSpan a_TimeSpan)
        {
            foreach (ComboBoxItem item in m_ComboBox_Interval.Items)
            {
                if ((TimeSpan)item.Tag == a_TimeSpan)
                {
                    m_ComboBox_Interval.SelectedItem = item;
                    return;
                }
            }
            m_ComboBox_Interval.SelectedIndex = 0;
        }
        /// <summary>
        /// for each item in list of data selections, move the Axis to the right or left based on the seleciton
        /// </summary>
        private void AdjustAxisLocations()
        {
            // The selected trace's Y axis takes the normal position, and every other Y axis takes
            // the alternate one.
            if (SelectedTrace != null)
            {
                foreach (Axis axis in Chart.YAxisList.Values)
                {
                    if (axis != SelectedTrace.Trace.YAxis)
                    {
                        axis.IsAltPosition = true;
                    }
                    else
                    {
                        axis.IsAltPosition = false;
                    }
                }
            }
        }
        /// <summary>
        /// Removes the selected trace from the chart and the collection, then selects the first
        /// remaining legend item.
        /// </summary>
        private void RemoveSelectedTrace()
        {
            if (SelectedTrace != null)
            {
                var selectedTraceData = m_Legend.SelectedItem as TraceData;
                Chart.RemoveTrace(selectedTraceData.Trace, true);
                m_TraceDataCollection.Remove(selectedTraceData);
                m_Legend.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Does nothing when the units are unchanged. Otherwise every trace of the same data type
        /// (from GetMatchingDataTypes, plus a_TraceData itself) is re-parsed into the new units.
        /// The shared Y axis unit text is then updated and the new units are stored for the type.
        /// </summary>
        private void ConvertUnits(DataUnitsType a_NewUnits, TraceData a_TraceData)
        {
            if (a_NewUnits != m_CurrentUnitsDict[a_TraceData.DataTypeKey])
            {
                List<TraceData> matchingTraces = m_TraceDataCollection.GetMatchingDataTypes(a_TraceData);
                if (matchingTraces.Contains(a_TraceData) == false)
                {
                    matchingTraces.Add(a_TraceData);
                }
                foreach (TraceData trace in matchingTraces)
                {
                    trace.ReparseExistingLoggingFunction(DateTimeAxisCalculator, a_NewUnits);
                }
                a_TraceData.Trace.YAxis.UnitAbbreviation = a_NewUnits.ShortDescription;
                a_TraceData.Trace.YAxis.UnitLabel = a_NewUnits.Description;
                m_CurrentUnitsDict[a_TraceData.DataTypeKey] = a_NewUnits;
            }
        }
        /// <summary>
        /// Frames the trace's derived bounds with vertical padding. Equal bounds get 50 added to
        /// the lower value and 50 taken from the upper. Otherwise the lower value grows by 10% of
        /// the span, and the upper then shrinks by 10% of the new span: an upper of 0 and a lower
        /// of 100 become −11 and 110.
        /// </summary>
        private void ViewTrace(TraceData a_Trace, bool a_Animate)
        {
            Trace trace = a_Trace.Trace;
            double actualUpperVal = trace.AxisDerivedBounds.Top;
            double actualLowerVal = trace.AxisDerivedBounds.Bottom;
            if (actualLowerVal == actualUpperVal)
            {
                actualLowerVal += 50;
                actualUpperVal -= 50;
            }
            else
            {
                actualLowerVal += Math.Abs(actualLowerVal - actualUpperVal) * 0.1;
                actualUpperVal -= Math.Abs(actualLowerVal - actualUpperVal) * 0.1;
            }
            Rect viewRect = new Rect(new Point(trace.AxisDerivedBounds.Left, actualLowerVal), new Point(trace.AxisDerivedBounds.Right, actualUpperVal));
            Chart.ViewRange(viewRect, true, a_Animate);
        }
        /// <summary>
        /// Sets the visibility of every trace. Traces not in the legend (the rest of the collection
        /// during overlay mode) are hidden, and the selected one is shown. The others are hidden
        /// only while Isolate is checked.
        /// </summary>
        private void QueryTraceIsolation()
        {
            if (SelectedTrace != null)
            {
                foreach (TraceData data in m_TraceDataCollection)
                {
                    if (m_Legend.Items.Contains(data) == true)
                    {
                        if (data == SelectedTrace)
                        {
                            data.Trace.Geometry.Visibility = Visibility.Visible;
                        }
                        else if (m_Button_IssolateSelected.IsChecked == true)
                        {
                            data.Trace.Geometry.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            data.Trace.Geometry.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        data.Trace.Geometry.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds a derived trace at a new interval from its source event data block. Raw traces,
        /// traces without a derived block, and an unchanged interval are left alone. The new points
        /// replace the trace's data in the current display units.
        /// </summary>
        private void RederiveSelectedTrace(TimeSpan a_NewInterval)
        {
            if (SelectedTrace != null && SelectedTrace.LoggedData.IsDerived)
            {
                ComboBoxItem selectedInterval = m_ComboBox_Interval.SelectedItem as ComboBoxItem;
                TimeSpan newInterval = (TimeSpan)selectedInterval.Tag;
                if (SelectedTrace.LoggedData.DataInterval != a_NewInterval)
                {
                    if (SelectedTrace.LoggedData.DerivedEventDataBlock != null)
                    {
                        EventDataBlock block = SelectedTrace.LoggedData.DerivedEventDataBlock;
                        EventData data = (SelectedTrace.LoggedData.DerivedDataOrigin as EventData);
                        LoggingFunction nonderivedLog = data.CreateNonDerivedLoggingFunction(block);
                        LoggingFunction derivedLog = data.CreateDerivedLoggingFunction(a_NewInterval, block);
                        LoggingFunction derivedLog2 = derivedLog.CreateDerivedCumulativeTotalLoggingFunction(derivedLog.DataInterval, (DataUnitsEnum)derivedLog.DataUnits);
                        switch (block.Type)
                        {
                            // A pulse-count block yields two derived traces, and the draw mode set
                            // in AddEventData tells which of them is selected.
                            case EventDataBlockTypes.PulseCount:
                                switch (SelectedTrace.Trace.DrawOptions.DrawMode)
                                {
                                    case DrawMode.Line:
                                        // this is the derived average trace
                                        SelectedTrace.ParseLoggingFunction(derivedLog, DateTimeAxisCalculator, m_CurrentUnitsDict[SelectedTrace.DataTypeKey]);
                                        break;
                                    case DrawMode.Step:
                                        // this is the cumulative total trace
                                        SelectedTrace.ParseLoggingFunction(derivedLog2, DateTimeAxisCalculator, m_CurrentUnitsDict[SelectedTrace.DataTypeKey]);
                                        break;
                                }
                                break;
                            case EventDataBlockTypes.BinaryStatus:
                                SelectedTrace.ParseLoggingFunction(derivedLog, DateTimeAxisCalculator, m_CurrentUnitsDict[SelectedTrace.DataTypeKey]);
                                break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Save the current set of logged data to the database
        /// </summary>
        private void SaveLoggedData(TraceData a_TraceToSave)
        {
            m_Database.AddLoggingFunction(a_TraceToSave.LoggedData, false);
        }
        /// <summary>
        /// Saves only the selected trace, then clears its NeedsSaving flag.
        /// </summary>
        private void SaveLoggedData()
        {
            if (SelectedTrace != null)
            {
                SaveLoggedData(SelectedTrace);
                SelectedTrace.NeedsSaving = false;
            }
        }
        #endregion

        #region Chart Labels
        /// <summary>
        /// Copies a chart label's location and text into its stored DataLabel, marked
        /// CURRENT_VERSION so the saved X and Y are read back as a data location. A label with no
        /// Tag gets a new DataLabel with a default date, linked through Tag and added to its
        /// trace's list. The rectangle always gets a fixed 100 by 100 size, and the owning trace is
        /// flagged for saving.
        /// </summary>
        private void UpdateLabel(ChartLabel a_LabelToUpdate)
        {
            TraceData traceWithLabel = null;
            foreach (TraceData data in m_TraceDataCollection)
            {
                if (data.Trace.Labels.Contains(a_LabelToUpdate))
                {
                    traceWithLabel = data;
                }
            }
            SerialRect loggedLabelRect = new SerialRect(a_LabelToUpdate.Location.X,
                                                        a_LabelToUpdate.Location.Y,
                                                        100, 100);
            if (a_LabelToUpdate.Tag == null)
            {
                DataLabel newLabel = new DataLabel(loggedLabelRect, new DateTime(), a_LabelToUpdate.SummaryText);
                newLabel.Version = DataLabel.VersionEnum.CURRENT_VERSION;
                a_LabelToUpdate.Tag = newLabel;
                traceWithLabel.LoggedData.DataLabels.Add(newLabel);
            }
            else
            {
                DataLabel updateLabel = a_LabelToUpdate.Tag as DataLabel;
                updateLabel.LabelRectangle = loggedLabelRect;
                updateLabel.Text = a_LabelToUpdate.SummaryText;
                updateLabel.Version = DataLabel.VersionEnum.CURRENT_VERSION;
            }
            traceWithLabel.NeedsSaving = true;
        }
        /// <summary>
        /// Rebuilds a chart label for each stored DataLabel on the trace. The Tag link lets later
        /// edits and removals reach the same DataLabel.
        /// </summary>
        private void LoadLabels(TraceData a_TraceData)
        {
            var labelsToLoad = a_TraceData.LoggedData.DataLabels;
            foreach (DataLabel dataLabel in labelsToLoad)
            {
                Point point = GetLabelLocationValue(a_TraceData, dataLabel);
                ChartLabel label = GetNewLabel(point, a_TraceData.Trace, a_TraceData.Trace.DrawOptions.StrokeColour);
                label.Tag = dataLabel;
                label.SummaryText = dataLabel.Text;
                a_TraceData.Trace.Labels.Add(label);
            }
        }
        /// <summary>
        /// Beta labels stored only a date. For them the point is the reading at that date in
        /// current units, mapped through the date axis transform; the date is passed by ref, so
        /// GetReading may move it. Current labels stored the data point itself and are aligned to
        /// the trace's axes. Any other version gives (0, 0).
        /// </summary>
        public Point GetLabelLocationValue(TraceData a_Data, DataLabel a_DataLabel)
        {
            switch (a_DataLabel.Version)
            {
                case DataLabel.VersionEnum.BETA_VERSION:
                    // this uses a rough way to find the data point from the label's date
                    DateTime datetime = a_DataLabel.LabelDateTime;
                    // Rebuilding from Ticks gives a DateTime whose Kind is Unspecified.
                    datetime = new DateTime(datetime.Ticks);
                    double value = a_Data.LoggedData.GetReading(ref datetime, true, (DataUnitsEnum)m_CurrentUnitsDict[a_Data.DataTypeKey]);
                    double location = DateTimeAxisCalculator.DateTimeToDouble(datetime);
                    location = m_DateTimeAxis.ApplyScaleAndOffset(location);
                    return new Point(location, value);
                case DataLabel.VersionEnum.CURRENT_VERSION:
                    // more accuratly, we save the actual data location when this label is added
                    return a_Data.Trace.AlignPointWithAxis(new Point(a_DataLabel.LabelRectangle.X, a_DataLabel.LabelRectangle.Y));
            }
            return new Point();
        }
        /// <summary>
        /// Create a chart label at a given screen location on the selected trace and start editing it
        /// </summary>
        /// <param name="a_Location"></param>
        private void CreateAndEditNewLabel(Point a_Location)
        {
            // Places the label on the selected trace, flags the trace for saving and opens the
            // label editor at once.
            if (SelectedTrace != null)
            {
                ChartLabel label = GetNewLabel(a_Location, SelectedTrace.Trace, SelectedTrace.Trace.DrawOptions.StrokeColour);
                SelectedTrace.Trace.Labels.Add(label);
                SelectedTrace.NeedsSaving = true;
                label.Edit(LABEL_EDIT_SIZE, LABEL_EDIT_SIZE, false, true);
            }
        }
        /// <summary>
        /// Builds a retracted label at the chart point for a_Location, with Edit, Move and Remove
        /// menu items. The menu's Tag holds the label so the handlers can find it. LabelMoveeOn and
        /// LabelMoveOff reach the Move item by index 1, so the item order must stay as it is.
        /// </summary>
        private ChartLabel GetNewLabel(Point a_Location, Trace a_ParentTrace, Brush a_PointBrush)
        {
            Point point = Chart.GetLabelPointFromScreen(a_Location, a_ParentTrace);
            ChartLabel label = new ChartLabel("", "", point);
            label.PointBrush = a_PointBrush;
            label.Retract(false);
            label.LabelChanged += new RoutedEventHandler(ChartLabel_LabelChanged);
            ContextMenu contextMenu = new ContextMenu();
            MenuItem itemEdit = new MenuItem();
            itemEdit.Header = PluginResources.strEdit;
            itemEdit.Click += new RoutedEventHandler(LabelEdit_MenuItem_Click);
            MenuItem itemMove = new MenuItem();
            itemMove.IsCheckable = true;
            itemMove.Header = PluginResources.strMove;
            itemMove.Checked += new RoutedEventHandler(LabelMove_Checked);
            itemMove.Unchecked += new RoutedEventHandler(LabelMove_Unchecked);
            MenuItem itemRemove = new MenuItem();
            itemRemove.Header = PluginResources.strRemove;
            itemRemove.Click += new RoutedEventHandler(LabelRemove_MenuItem_Click);
            contextMenu.Items.Add(itemEdit);
            contextMenu.Items.Add(itemMove);
            contextMenu.Items.Add(itemRemove);
            contextMenu.Tag = label;
            label.ContextMenu = contextMenu;
            return label;
        }
        private void EditLabel(ChartLabel a_LabelToEdit)
        {
            Size size = new Size(150, 50);
            a_LabelToEdit.Edit(size, size, false, true);
        }
        /// <summary>
        /// Converts the click position into a label point on the label's own trace.
        /// </summary>
        private void MoveLabel(ChartLabel a_Label, Point point)
        {
            Point movePoint = Chart.GetLabelPointFromScreen(point, a_Label.ParentTrace);
            a_Label.Location = movePoint;
        }
        /// <summary>
        /// Arms move mode and turns chart navigation off until LabelMoveOff runs, so the next
        /// chart-area click places this label.
        /// </summary>
        private void LabelMoveeOn(ChartLabel clickedLabel)
        {
            ((clickedLabel.ContextMenu.Items[1] as MenuItem).IsChecked) = true;
            m_LabelToMove = clickedLabel;
            m_MovingLabel = true;
            Chart.AllowNavigation = false;
        }
        /// <summary>
        /// Unchecking the Move item raises its Unchecked event, which calls this method again. The
        /// nested call finds the item already unchecked and raises nothing more, and both calls end
        /// with navigation on and no label armed.
        /// </summary>
        private void LabelMoveOff()
        {
            if (m_LabelToMove != null)
            {
                ((m_LabelToMove.ContextMenu.Items[1] as MenuItem).IsChecked) = false;
            }
            Chart.AllowNavigation = true;
            m_MovingLabel = false;
            m_LabelToMove = null;
        }
        #endregion

        #region Offset Overlay
        /// <summary>
        /// Shifts only the overlay copy's X axis by a_OffsetPeriod axis units. The callers pass
        /// TotalDays, so a 15 minute step is about 0.0104. The sum is formed in decimal and
        /// converted back to double, and an existing compare trace is rebuilt for the new shift.
        /// </summary>
        private void OffsetOverlay(double a_OffsetPeriod)
        {
            decimal currentOffset =     Convert.ToDecimal(m_OverlayTrace.Trace.XAxis.Transform.Offset);
            currentOffset +=            Convert.ToDecimal(a_OffsetPeriod);
            m_OverlayTrace.Trace.XAxis.Transform.Offset = Convert.ToDouble(currentOffset);
            if(m_CompareTrace != null)
            {
                CreateCompareTrace(m_OverlayTrace, m_RootOverlayTrace);
            }
        }
        #endregion

        /// <summary>
        /// Clears the legend selection during the capture and restores it afterwards. The chosen
        /// file is created or overwritten with a PNG of the screenshot grid, and the user may then
        /// open it with the default program.
        /// </summary>
        private void TakeScreenShot()
        {
            var temp = m_Legend.SelectedItem;
            m_Legend.SelectedItem = null;
            SaveFileDialog win = new SaveFileDialog();
            win.AddExtension = true;
            win.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            win.Filter = "Portable Network Graphics (.png)|*.png";
            win.CheckPathExists = true;
            win.ValidateNames = true;
            if (win.ShowDialog() == true)
            {
                RenderTargetBitmap renderTarget = this.m_Grid_ScreenshotArea.RenderToBitmap();
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(renderTarget));
                Stream stream = File.Create(win.FileName);
                encoder.Save(stream);
                stream.Close();
                if (MessageBox.Show(PluginResources.strViewScreenshot, PluginResources.strViewScreenshotCaption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Process.Start(win.FileName);
                }
            }
            m_Legend.SelectedItem = temp;
        }
        /// <summary>
        /// Prints the print area in landscape with a 50 unit margin on each side, so a printable
        /// width of 1056 gives a page width of 956. The selection, the wrapper's visibility and the
        /// border are changed for printing and set back afterwards; a cancelled dialog changes
        /// nothing.
        /// </summary>
        private void Print()
        {
            PrintDialog dlg = new PrintDialog();
            if (dlg.ShowDialog() == true)
            {
                int oldIndex = m_Legend.SelectedIndex;
                m_Legend.SelectedIndex = -1;
                dlg.PrintTicket.PageOrientation = System.Printing.PageOrientation.Landscape;
                int border = 50;
                m_Grid_PrintWrapper.Visibility = Visibility.Hidden;
                m_Border_PrintBorder.BorderThickness = new Thickness(1);
                Size pageSize = new Size(dlg.PrintableAreaWidth - (border * 2), dlg.PrintableAreaHeight - (border * 2));
                Size previousSize = new Size(this.Chart.ActualWidth, this.Chart.ActualHeight);

                // Measure and Arrange size the print grid to the page, and the chart is then
                // resized and redrawn so the printed visual uses the new size.
                m_Grid_PrintArea.Measure(pageSize);
                m_Grid_PrintArea.Arrange(new Rect(new Point(border, border), pageSize));
                this.Chart.OnResize(previousSize);

                Size newSize = new Size(this.Chart.ActualWidth, this.Chart.ActualHeight);

                this.Chart.RedrawAll();
                dlg.PrintVisual(m_Grid_PrintArea, PluginResources.strGraphPrint);
                m_Legend.SelectedIndex = oldIndex;
                m_Grid_PrintArea.ClearValue(WidthProperty);
                m_Grid_PrintArea.ClearValue(HeightProperty);
                m_Grid_PrintArea.InvalidateVisual();
                m_Border_PrintBorder.BorderThickness = new Thickness(0);
                m_Grid_PrintWrapper.Visibility= Visibility.Visible;
            }
        }
        /// <summary>
        /// sets the active view range to the manaully input dates. Called when the dates of the custom range toolbar controls change
        /// </summary>
        private void SetDateRange()
        {
            // Unlike UpdateDataRange, this passes the dates to the chart without applying any
            // trace's X axis scale or offset.
            if (IsLoaded == true)
            {
                if (m_DateTimeAxis != null)
                {
                    bool useAnimation = true;
                    DateTimeAxisCalculator calculator = m_DateTimeAxis.AxisCalculator as DateTimeAxisCalculator;
                    Chart.ViewRange(new Range(calculator.DateTimeToDouble(ViewRangeStart), calculator.DateTimeToDouble(ViewRangeEnd)), AxisOrientation.X, useAnimation, true);
                }
            }
        }
        /// <summary>
        /// A GridViewColumn with Width set to NaN sizes itself to its content. A column already at
        /// NaN is first set to its actual width, so that the NaN assignment is a real change and
        /// the column re-measures.
        /// </summary>
        private void AutoSizeLegendColumns()
        {
           // update the size of the column width to fit the longest file name
            GridView gridView = m_Legend.View as GridView;
            if (gridView != null)
            {
                foreach (GridViewColumn column in gridView.Columns)
                {
                    if (double.IsNaN(column.Width))
                    {
                        column.Width = column.ActualWidth;
                    }
                    column.Width = double.NaN;
                }
            }
        }
        #region Recursive Objects
        /// <summary>
        /// Callback for RecurseObjects: appends events and meters to the list passed in as state.
        /// </summary>
        private PWObject IsGraphableRecurseHandler(PWObject a_CurrentPWObject, object a_GraphableObjectsList, bool a_IsFirstPass) 
        {
            if (a_CurrentPWObject.DataObjectType == ObjectType.Event ||
                a_CurrentPWObject.DataObjectType == ObjectType.Meter)
            {
                (a_GraphableObjectsList as List<PWObject>).Add(a_CurrentPWObject);
            }
            return null;
        }
        #endregion

        #region Event Handling
        private void m_ComboBox_DataRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateDataRange();
        }
        /// <summary>
        /// After the chart range changes outside this control's own moves, recomputes each legend
        /// item's metrics. It then copies the new X range into ViewRangeStart and ViewRangeEnd with
        /// the flag set, so SetDateRange is not run again, and sets the data-range combo to its
        /// first entry. The legend columns are resized even when the control is not loaded.
        /// </summary>
        private void Chart_RangeChanged(object sender, RangeChangedEventArgs e)
        {
            if (IsLoaded == true)
            {
                if (m_IgnoreChartRangeChanges == false && m_DateTimeAxis != null)
                {
                    // SourceCollection is the bound trace collection normally, and the hand-filled
                    // item list in overlay mode.
                    foreach(TraceData data in m_Legend.Items.SourceCollection)
                    {
                        data.CalculateMetrics();
                    }
                    DateTimeAxisCalculator dateCalculator = m_DateTimeAxis.AxisCalculator as DateTimeAxisCalculator;
                    m_IgnoreChartRangeChanges = true;
                    ViewRangeStart = dateCalculator.DoubleToDateTime(e.X.Start);
                    ViewRangeEnd = dateCalculator.DoubleToDateTime(e.X.End);
                    m_IgnoreChartRangeChanges = false;
                    if (m_IgnoreChartRangeChanges == false)
                    {
                        m_ComboBox_DataRange.SelectedIndex = 0;
                    }
                }
            }
                AutoSizeLegendColumns();
        }
        private void m_Button_UndoZoom_Click(object sender, RoutedEventArgs e)
        {
            Chart.UndoZoom(true);
        }
        private void m_Legend_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectedTrace != null)
            {
                LegendSelectionChanged(SelectedTrace);
            }
            else
            {
                m_Button_Overlay.IsEnabled = false;
            }
        }
        private void m_MenuItem_Remove_Click(object sender, RoutedEventArgs e)
        {
            RemoveSelectedTrace();
            e.Handled = true;
        }
        /// <summary>
        /// Multiplies the Y axis scale by the factor for one unit: if ConvertUnits returns 1000 for
        /// one old unit, the scale is multiplied by 1000. It then re-parses the data; in overlay
        /// mode that covers both the copy and the original, and rebuilds any checked compare trace.
        /// </summary>
        private void m_ComboBox_Units_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((e.AddedItems.Count > 0 && SelectedTrace != null))
            {
                // resize the column to fit if the user changes the axis scale
                (m_Legend.View as GridView).Columns[0].Width = double.NaN;
                DataUnitsType newUnits = e.AddedItems[0] as DataUnitsType;
                double scale = DataUnitsType.ConvertUnits(1, (DataUnitsEnum)SelectedTrace.Units, (DataUnitsEnum)newUnits);
                SelectedTrace.Trace.YAxis.Transform.Scale *= scale;
                if (m_Button_Overlay.IsChecked == true)
                {
                    ConvertUnits(newUnits, m_OverlayTrace);
                    ConvertUnits(newUnits, m_RootOverlayTrace);
                    if (m_Button_Compare.IsChecked == true)
                    {
                        CreateCompareTrace(m_OverlayTrace, m_RootOverlayTrace);
                    }
                }
                else
                {
                    ConvertUnits(newUnits, this.SelectedTrace);
                }
            }
            AutoSizeLegendColumns();
        }
        private void m_MenuItem_ViewAll_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedTrace != null)
            {
                ViewTrace(SelectedTrace, true);
            }
        }
        private void m_Button_IssolateSelected_Checked(object sender, RoutedEventArgs e)
        {
            QueryTraceIsolation();
        }
        private void m_Button_ViewAll_Click(object sender, RoutedEventArgs e)
        {
            Chart.ViewEntireDataRange(true, false);
        }
        /// <summary>
        /// Rederives the selected trace at the interval just chosen.
        /// </summary>
        private void m_ComboBox_Interval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                TimeSpan newInterval = (TimeSpan)(e.AddedItems[0] as ComboBoxItem).Tag;
                RederiveSelectedTrace(newInterval);
            }
        }
        private void m_Button_SaveData_Click(object sender, RoutedEventArgs e)
        {
            SaveLoggedData();
        }
        /// <summary>
        /// Isolation is forced off and disabled while overlay mode is on; ToggleOverlayMode enables
        /// it again when overlay mode is left.
        /// </summary>
        private void m_Button_Overlay_Checked(object sender, RoutedEventArgs e)
        {
            m_Button_IssolateSelected.IsChecked = false;
            m_Button_IssolateSelected.IsEnabled = false;
            ToggleOverlayMode(this.SelectedTrace, true);
        }
        /// <summary>
        /// Passes the copy, but ToggleOverlayMode then selects the stored original trace.
        /// </summary>
        private void m_Button_Overlay_Unchecked(object sender, RoutedEventArgs e)
        {
            ToggleOverlayMode(m_OverlayTrace, false);

        }
        /// <summary>
        /// A compare is only built in overlay mode.
        /// </summary>
        private void m_Button_Compare_Checked(object sender, RoutedEventArgs e)
        {
            if (m_Button_Overlay.IsChecked == true)
            {
                CreateCompareTrace(m_OverlayTrace, m_RootOverlayTrace);
            }
        }

        /// <summary>
        /// Removes the compare trace from the legend and the chart but keeps m_CompareTrace. If the
        /// selection was lost, the original trace is selected again.
        /// </summary>
        private void m_Button_Compare_Unchecked(object sender, RoutedEventArgs e)
        {
            m_Legend.Items.Remove(m_CompareTrace);
            Chart.RemoveTrace(m_CompareTrace.Trace, true);
            if (m_Legend.SelectedItem == null)
            {
                m_Legend.SelectedItem = m_RootOverlayTrace;
            }
        }
        /// <summary>
        /// Shifts the overlay back by the step chosen in the overlay-step combo, counted in days.
        /// </summary>
        private void m_Button_OverlayControlPrevious_Click(object sender, RoutedEventArgs e)
        {
            OffsetOverlay(-(((TimeSpan)((m_ComboBox_OverlayControlInterval.SelectedValue as ComboBoxItem).Tag)).TotalDays));
        }
        private void m_Button_OverlayControlNext_Click(object sender, RoutedEventArgs e)
        {
            OffsetOverlay(((TimeSpan)((m_ComboBox_OverlayControlInterval.SelectedValue as ComboBoxItem).Tag)).TotalDays);
        }

        /// <summary>
        /// The overlay copy and the compare trace cannot be removed from the legend's menu.
        /// </summary>
        private void m_Legend_ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            if (SelectedTrace == m_CompareTrace || SelectedTrace == m_OverlayTrace)
            {
                m_MenuItem_Remove.Visibility = Visibility.Collapsed;
            }
            else
            {
                m_MenuItem_Remove.Visibility = Visibility.Visible;
            }
        }
        #region Chart Label Functions
        /// <summary>
        /// A click places a new label when Add Label is checked, and unchecks it, so each click
        /// adds at most one label. A click also drops an armed moving label at the click position.
        /// </summary>
        private void Chart_ChartAreaClick(object sender, MouseButtonEventArgs e)
        {
            if (m_Button_AddLabel.IsChecked == true)
            {
                CreateAndEditNewLabel(e.GetPosition(Chart.TraceArea));
                m_Button_AddLabel.IsChecked = false;
            }
            if (m_MovingLabel == true)
            {
                MoveLabel(m_LabelToMove, e.GetPosition(Chart.TraceArea));
                LabelMoveOff();
            }
        }

        private void LabelEdit_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var source = sender as MenuItem;
            var parent = source.Parent as ContextMenu;
            EditLabel(parent.Tag as ChartLabel);
        }
        private void LabelMove_Unchecked(object sender, RoutedEventArgs e)
        {
            LabelMoveOff();
        }

        private void LabelMove_Checked(object sender, RoutedEventArgs e)
        {
            var source = sender as MenuItem;
            var parent = source.Parent as ContextMenu;
            ChartLabel clickedLabel = parent.Tag as ChartLabel;
            LabelMoveeOn(clickedLabel);
        }
        /// <summary>
        /// Removes the label's DataLabel from every trace that shows the label and flags that trace
        /// for saving, then removes the label from its parent trace.
        /// </summary>
        private void LabelRemove_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var source = sender as MenuItem;
            var parent = source.Parent as ContextMenu;
            ChartLabel clickedLabel = parent.Tag as ChartLabel;
            foreach (var trace in m_TraceDataCollection)
            {
                if (trace.Trace.Labels.Contains(clickedLabel))
                {
                    trace.LoggedData.DataLabels.Remove(clickedLabel.Tag as DataLabel);
                    trace.NeedsSaving = true;
                }
            }
            clickedLabel.ParentTrace.Labels.Remove(clickedLabel);
        }
        private void m_Button_AddLabel_Click(object sender, RoutedEventArgs e)
        {
            LabelMoveOff();
        }
        private void m_Button_RegionZoom_Click(object sender, RoutedEventArgs e)
        {
            LabelMoveOff();
        }
        /// <summary>
        /// Every edit to a label is written back to its DataLabel.
        /// </summary>
        private void ChartLabel_LabelChanged(object sender, RoutedEventArgs e)
        {
            UpdateLabel(e.OriginalSource as ChartLabel);
        } 
        #endregion

        /// <summary>
        /// The Left and Right arrow keys step the overlay just like the Previous and Next buttons.
        /// </summary>
        private void Host_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case (Key.Left):
                    OffsetOverlay(-(((TimeSpan)((m_ComboBox_OverlayControlInterval.SelectedValue as ComboBoxItem).Tag)).TotalDays));
                    break;
                case (Key.Right):
                    OffsetOverlay(((TimeSpan)((m_ComboBox_OverlayControlInterval.SelectedValue as ComboBoxItem).Tag)).TotalDays);
                    break;
            }

        }
        private void m_Button_TakeScreenshot_Click(object sender, RoutedEventArgs e)
        {
            TakeScreenShot();
        }
        private void m_Button_Print_Click(object sender, RoutedEventArgs e)
        {
            Print();
        }
        private void ZoomOut_Click(object sender, RoutedEventArgs e)
        {
            Chart.Zoom(1.1);
        }

        private void ZoomIn_Click(object sender, RoutedEventArgs e)
        {
            Chart.Zoom(0.9);
        }
        /// <summary>
        /// Accepts a dragged PWObject as a copy only for the listed object types; anything else
        /// shows no drop effect.
        /// </summary>
        private void Host_DragEnter(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            if (e.Data.GetDataPresent(typeof(PWObject)))
            {
                switch ((e.Data.GetData(typeof(PWObject)) as PWObject).DataObjectType)
                {
                    case ObjectType.Site:
                    case ObjectType.Folder:
                    case ObjectType.Front:
                    case ObjectType.Submain:
                    case ObjectType.Logger:
                    case ObjectType.Event:
                    case ObjectType.Meter:
                    case ObjectType.UserData:
                        {
                            e.Effects = DragDropEffects.Copy;
                            break;
                        }
                }
            }
            e.Handled = true;
        }
        /// <summary>
        /// Adds the dropped object, and AddPWObject then searches it for events and meters.
        /// </summary>
        private void Host_Drop(object sender, DragEventArgs e)
        {
            object data = e.Data.GetData(typeof(PWObject));
            switch ((data as PWObject).DataObjectType)
            {
                case ObjectType.Site:
                case ObjectType.Folder:
                case ObjectType.Front:
                case ObjectType.Submain:
                case ObjectType.Logger:
                case ObjectType.Event:
                case ObjectType.Meter:
                case ObjectType.UserData:
                    {
                        this.AddPWObject(data as PWObject);
                        break;
                    }
            }
        }
        #endregion

        private void Chart_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
