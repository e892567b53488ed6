/*
 * Wraps one logged series from the database for a derived site, as either a flow rate or a
 * cumulative volume, and includes a dialog for picking a group or a flow from the object tree. A
 * Flow loads its data when built: a stored cumulative series has the gaps between its blocks
 * filled by linear interpolation, while a synthetic cumulative has no object of its own and turns
 * its associated rate flow's readings into daily running totals. Refresh rebuilds the ranges of
 * missing data and must run before Initialise, which fixes interval and units from the loaded
 * series. Clone copies blocks and skips the database, so a clone's missing ranges stay empty until
 * Refresh is called. SiteBrowser builds a filtered, sorted tree of database objects, enables
 * Select only for nodes valid in its mode, and keeps the chosen node when it closes.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using Valmebex.Measure;

using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;


namespace Valmebex.DerivedSite
{
	// *************************************************************************************************

	public class Flow : IComparable
	{
		// *********************************************************************************************

		// Protected constructor to enforce the use of a method to create new instances
		protected Flow()
		{
		}

		/// <summary>
		/// With bGetLoggingFunction false nothing is loaded and m_LoggingFunction stays null, so
		/// the caller must fill it, as Clone does. A synthetic cumulative needs a non-null
		/// averageFlow, because Refresh reads that flow's original object.
		/// </summary>
		public Flow( DerivedSite derivedSite, PWObject pwOriginalObject, LoggingFunctionSkeleton.eType type,
			Flow averageFlow, bool bCumulative, bool bIsSyntheticCumulative, bool bGetLoggingFunction )
		{
			m_DerivedSite = derivedSite;
			m_pwOriginalObject = pwOriginalObject;
			m_bCumulative = bCumulative;
			m_eType = type;
			m_AssociatedFlow = averageFlow;
			m_bIsSyntheticCumulative = bIsSyntheticCumulative;

			if ( bGetLoggingFunction )
			{
				LoadValues();
			}
		}

		public Flow Clone( DerivedSite derivedSite, Flow associatedFlow )
		{
			// Passing false skips the database load; the copy gets its readings from this
			// instance's blocks in CloneInitialise.
			Flow answer = new Flow( derivedSite, m_pwOriginalObject, m_eType, associatedFlow, m_bCumulative, m_bIsSyntheticCumulative, false );
			CloneInitialise( answer );
			
			return answer;
		}

		public ArrayList GetDataBlocks()
		{
			return m_LoggingFunction.GetDataBlocks();
		}

		// for the interface IComparable
		public virtual int CompareTo( Object x )
		{
			// Ordering is by the GetFullName string, so sorted flows group by their site, device
			// and group prefix before the series description.
			return GetFullName().CompareTo( ( x as Flow ).GetFullName() );
		}

		public LoggingFunctionSkeleton.eType GetEType()
		{
			return m_eType;
		}

		public virtual int GetIntervalSeconds()
		{
			return m_IntervalSeconds;
		}

		public virtual Unit GetUnits()
		{
			return m_Units;
		}

		public virtual DateTime GetStartDateTime()
		{
			return m_LoggingFunction.DataStart;
		}

		public virtual DateTime GetEndDateTime()
		{
			return m_LoggingFunction.DataFinish;
		}

		public virtual bool IsDerivedFlow()
		{
			return false;
		}

		public bool IsSyntheticCumulative()
		{
			return m_bIsSyntheticCumulative;
		}

		public bool IsCumulative()
		{
			return m_bCumulative;
		}

		public bool IsEmpty()
		{
			// Unlike most members here, this tolerates a flow whose logging function was never
			// loaded.
			return m_LoggingFunction == null || m_LoggingFunction.GetDataBlocks().Count == 0;
		}

		public virtual bool IsEqualTo( Flow flow )
		{
			// Two flows match when type, logged series and units agree and either both have no
			// original object or the other's object compares equal to this one's.
			return flow != null
				&& flow.m_eType == m_eType
				&& flow.m_LoggingFunction.IsEqualTo( m_LoggingFunction )
				&& flow.GetUnits().IsEqualTo( GetUnits() )
				&& ( ( m_pwOriginalObject == null && flow.m_pwOriginalObject == null )
				|| ( flow.m_pwOriginalObject != null && flow.m_pwOriginalObject.IsEqualTo( m_pwOriginalObject ) ) );
		}

		public Flow AssociatedFlow
		{
			get
			{
				return m_AssociatedFlow;
			}
			set
			{
				m_AssociatedFlow = value;
			}
		}

		public bool HasGaps()
		{
			// A stored cumulative reports no gaps without inspecting its readings, since loading
			// filled the gaps between its blocks.
			if( m_bCumulative && !IsSyntheticCumulative() )
				return false;

			int siteIntervalSeconds = GetIntervalSeconds();
			DateTime siteStart = m_DerivedSite.GetStartDateTime( m_bCumulative );
			DateTime siteEnd = m_DerivedSite.GetEndDateTime( m_bCumulative );

			foreach( LoggedDataBlock loggedDataBlock in m_LoggingFunction.GetDataBlocks() )
			{
				// Each block is first clipped to the site's window, so NO_VALUE readings outside
				// that window do not count as gaps.
				LoggedDataBlock block = GetBlockFrom( loggedDataBlock, siteStart, siteEnd, siteIntervalSeconds );
				if (block != null) {
					foreach( object data in block.DataReadings )
						if( (double)data == LoggingFunction.NO_VALUE )
							return true;
				}
			}

			return false;
		}

		public string GetFullName()
		{
			// For example site "S1", device "D1" and group "G" give "S1 - D1 - G - " followed by
			// the series description.
			return GroupAndSiteName() + GetName();
		}

		public string SiteName
		{
			get
			{
				return m_LoggingFunction == null ? "" : m_LoggingFunction.SiteName;
			}
			set
			{
				m_LoggingFunction.SiteName = value;
			}
		}

		public override string ToString()
		{
			return GetType().Name + " {" + GetFullName() + "}";
		}
		
		public virtual string GetName()
		{
			return m_LoggingFunction.FullDescription;
		}

		public PWObject GetOriginalObject()
		{
			return m_pwOriginalObject;
		}

		public DateRange GetDateRange()
		{
			return new DateRange( GetStartDateTime(), GetEndDateTime() );
		}

		public ArrayList GetMissingDateRanges()
		{
			return m_MissingDateRanges;
		}
		
		/// <summary>
		/// Looks among the sibling objects for a cumulative logging function with the same name as
		/// this flow's; if one exists it becomes a loaded, interpolated stored cumulative.
		/// Otherwise a synthetic cumulative is built with this flow as its associated flow. Needs
		/// an original object that has a parent.
		/// </summary>
		public Flow GetCummulativeFlow()
		{
			Flow cummulativeFlow = null;
			// first check to see if the associated cummulative flow is included in the selection
			foreach( PWObject pwObject in m_pwOriginalObject.Parent.Children )
			{
				if( pwObject != m_pwOriginalObject && pwObject.DataObjectType == ObjectType.ePWObject_LoggingFunction )
				{
					LoggingFunction lf = m_DerivedSite.GetDataBase().GetLoggingFunction( pwObject, true );
					if( lf.ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.eCumulative && lf.Name == m_LoggingFunction.Name )
					{
						cummulativeFlow = new Flow( m_DerivedSite, pwObject, m_eType, null, true, false, true );
						break;
					}
				}
			}

			if( cummulativeFlow == null )
				cummulativeFlow = new Flow( m_DerivedSite, null, m_eType, this, true, true, true );

			return cummulativeFlow;
		}

		protected void CloneInitialise( Flow answer )
		{
			// clone m_LoggingFunction
			answer.m_CumulativeStartValue = m_CumulativeStartValue;
			// The header fields are copied one by one and each block is cloned against the new
			// function, so the copy owns its own blocks.
			answer.m_LoggingFunction = new LoggingFunction( m_LoggingFunction.Name, m_LoggingFunction.SiteName,
				(LoggingFunctionEnum)m_LoggingFunction.Type, m_LoggingFunction.ReadingsType.ReadingsTypeEnum,
				(DataUnitsEnum)m_LoggingFunction.DataUnits, m_LoggingFunction.DataInterval );
			foreach( LoggedDataBlock lfdb in m_LoggingFunction.GetDataBlocks() )
				answer.m_LoggingFunction.AddDataBlock( lfdb.Clone( answer.m_LoggingFunction ) );

			// Initialise reads the copied function, so it has to follow the block copy.
			answer.Initialise();
		}

		// *********************************************************************************************
		// Protected Services

		protected virtual string GroupAndSiteName()
		{
			// A synthetic cumulative is built with no original object, so its names come from the
			// rate flow it was synthesised from.
			PWObject originalObject = IsSyntheticCumulative() ? m_AssociatedFlow.GetOriginalObject() : m_pwOriginalObject;
			PWObject siteObject =  originalObject.GetObjectOfType( ObjectType.ePWObject_HydraulicsSite );
			PWObject deviceObject = originalObject.GetObjectOfType( ObjectType.ePWObject_HydraulicsDevice );
			string groupName = originalObject.Parent.Name;

			return ( siteObject != null ? siteObject.Name + " - " : "" )
				+ ( deviceObject != null ? deviceObject.Name + " - " : "" )
				+ groupName + " - ";
		}

		/// <summary>
		/// Returns null unless the input is a non-cumulative flow. The result has one reading per
		/// calendar day at a one-day interval. total is never reset, so each day holds the rounded
		/// running total since the first reading, not that day's volume alone.
		/// </summary>
		private LoggingFunction SynthesiseCumulativeFlowValuesFrom( LoggingFunction loggingFunction )
		{
			if( !loggingFunction.IsFlow() || loggingFunction.IsCumulative() )
				return null;

			LoggingFunction loggingFunctionAnswer = new LoggingFunction( loggingFunction.Name + " - " + Valmebex.DerivedSite.DerivedSiteView.GetResourceManager().GetString( "srSynthesised" ), loggingFunction.SiteName,
				LoggingFunctionEnum.eLoggingFunctionStraight, ReadingsTypeEnum.eCumulative, DataUnitsEnum.eUnits_ML, new TimeSpan( 1, 0, 0, 0 ) );

			FlowUnit flowUnit = new FlowUnit( loggingFunction.DataUnits );
			double total = 0.0;
			double partial;
			DateTime blockDateTime = loggingFunction.DataStart.Date, presetBlockDateTime;
			int presetDay;
			double[] daysValue = new double[1];
			int intervalSeconds = (int) loggingFunction.DataInterval.TotalSeconds;
			DateTime lastLDB = loggingFunction.DataStart.Date;
			bool missing = false;
			foreach( LoggedDataBlock ldb in loggingFunction.GetDataBlocks() )
			{
				presetBlockDateTime = ldb.DataStart;
				// A block starting on a new date closes the day in progress. That day is marked
				// NO_VALUE if it had a missing reading or if the readings stopped before midnight
				// (lastLDB earlier than the new date).
				if ( presetBlockDateTime.Date != blockDateTime )
				{
					daysValue[0] = missing || lastLDB < presetBlockDateTime.Date ? LoggingFunction.NO_VALUE : Math.Round( total, 0 );
					loggingFunctionAnswer.AddLoggedDataBlock( blockDateTime, daysValue, (DataUnitsEnum) loggingFunctionAnswer.DataUnits );
					missing = false;
					lastLDB = presetBlockDateTime.Date;
				}
				blockDateTime = ldb.DataStart.Date;
				presetDay = presetBlockDateTime.Day;

				// Now we create a missing day, if necessary
				if ( !missing && (presetBlockDateTime - lastLDB).TotalSeconds > loggingFunction.DataInterval.TotalSeconds )
				{
					missing = true;
				}
				lastLDB = new DateTime(ldb.DataStart.Ticks);


				foreach ( double d in ldb.DataReadings )
				{
					// The day check runs before the reading is added. With 15-minute readings from
					// 23:30, the reading stamped 00:00 first flushes the earlier day and then
					// counts toward the new one.
					if ( presetBlockDateTime.Day != presetDay )
					{
						daysValue[0] = missing ? LoggingFunction.NO_VALUE : Math.Round( total, 0 );
						loggingFunctionAnswer.AddLoggedDataBlock( blockDateTime, daysValue, (DataUnitsEnum) loggingFunctionAnswer.DataUnits ); // restart
						blockDateTime = new DateTime( presetBlockDateTime.Year, presetBlockDateTime.Month, presetBlockDateTime.Day );
						presetDay = presetBlockDateTime.Day;
						missing = false;
					}

					lastLDB = lastLDB + loggingFunction.DataInterval;

					// Now check for missing values...
					missing = missing || d == LoggingFunction.NO_VALUE;
					
					// convert the rate to a volume over the interval
					partial = d * ( flowUnit.BaseValue / flowUnit.ToTimeUnit().BaseValue ) * intervalSeconds;

					// NO_VALUE readings add nothing to the total; they only mark the day missing.
					if ( d != LoggingFunction.NO_VALUE )
						total += partial;
					presetBlockDateTime = presetBlockDateTime.AddSeconds( intervalSeconds );
				}
			}
			
			return loggingFunctionAnswer;
		}

		/**
		Returns a new LoggedDataBlock clipped to the Site's start and end dates, null if out of bounds
		*/
		protected LoggedDataBlock GetBlockFrom( LoggedDataBlock loggedDataBlock, DateTime siteStart, DateTime siteEnd, int siteIntervalSeconds )
		{
			// Example: a block from 00:00 to 23:45 with the site starting at 06:00 is cut to start
			// at 06:00; a block entirely outside the window gives null.
			LoggedDataBlock result = loggedDataBlock;
			if( loggedDataBlock.DataFinish < siteStart || loggedDataBlock.DataStart > siteEnd )
				return null;

			if( loggedDataBlock.DataStart < siteStart )
				result = result.GetDataFrom( siteStart );

			if( loggedDataBlock.DataFinish > siteEnd )
				result = result.GetDataUpto( siteEnd );

			return result;
		}

		// *********************************************************************************************
		// Private Services

		private void LoadValues()
		{
			// get logging function
			m_LoggingFunction = m_pwOriginalObject != null ? m_DerivedSite.GetDataBase().GetLoggingFunction( m_pwOriginalObject, true ) : null;
			
			// Only stored cumulatives are interpolated; a synthetic one gets its data from
			// Refresh.
			if( m_bCumulative && !IsSyntheticCumulative() )
				InterpolateMissingCumulativeValues();

			// Refresh must come first: for a synthetic cumulative m_LoggingFunction is still null
			// until Refresh synthesises it, and Initialise reads its units.
			Refresh();
			Initialise();
		}

		private void Initialise()
		{
			// One day matches the interval given to synthesised series.
			TimeSpan timeSpan = IsSyntheticCumulative() ? new TimeSpan( 1,0,0,0 ) : m_LoggingFunction.DataInterval;
			m_IntervalSeconds = (int)timeSpan.TotalSeconds;
			// Cumulative flows are measured in volume units and rate flows in flow units, both
			// built from the series' own data units.
			m_Units = ( m_bCumulative ? (Unit)new VolumeUnit( m_LoggingFunction.DataUnits ) : new FlowUnit( m_LoggingFunction.DataUnits ) );
		}

		public virtual void Refresh()
		{
			// A synthetic cumulative rereads its associated flow's series from the database and
			// resynthesises, replacing its earlier data.
			if( m_bIsSyntheticCumulative )
			{
				LoggingFunction lf = m_DerivedSite.GetDataBase().GetLoggingFunction( m_AssociatedFlow.GetOriginalObject(), true );
				m_LoggingFunction = SynthesiseCumulativeFlowValuesFrom( lf );
			}
			RefreshMissingDateRanges();
		}

		// interpolate missing cumulative values to make the site report the same total volume over the whole period
		private void InterpolateMissingCumulativeValues()
		{
			// back up what was last recorded
			LoggingFunction originalLoggingFunction = m_LoggingFunction.Clone();
			// All readings are rebuilt into one block that starts where the original series
			// started.
			m_LoggingFunction.ClearDataBlocks();
			LoggedDataBlock destinationLoggedDataBlock = new LoggedDataBlock( m_LoggingFunction );
			destinationLoggedDataBlock.DataStart = originalLoggingFunction.DataStart;
			m_LoggingFunction.AddDataBlock( destinationLoggedDataBlock );

			DateTime? lastDateTime = originalLoggingFunction.DataStart;
			double lastValue = 0.0;
			foreach( LoggedDataBlock originLoggedDataBlock in originalLoggingFunction.GetDataBlocks() )
			{
				// A block that starts later than the next reading was due leaves a gap. For
				// example, 2700 seconds at a 900-second interval means 3 readings are missing;
				// they are filled toward that block's first reading.
				if( ( originLoggedDataBlock.DataStart - lastDateTime ).Value.TotalSeconds != 0.0 && originLoggedDataBlock.DataReadings.Count > 0 )
				{
					// interpolate up to here
					int numberOfMissingValues = (int)(( originLoggedDataBlock.DataStart - lastDateTime ).Value.TotalSeconds / originalLoggingFunction.DataInterval.TotalSeconds);
					Interpolate( destinationLoggedDataBlock,lastValue, (double)originLoggedDataBlock.DataReadings[0], numberOfMissingValues );
					// Resets the expected time to the block's start so the per-reading steps below
					// stay aligned with it.
					lastDateTime = originLoggedDataBlock.DataStart;
				}

				for( int i = 0; i < originLoggedDataBlock.DataReadings.Count; i++ )
				{
					destinationLoggedDataBlock.DataReadings.Add( originLoggedDataBlock.DataReadings[i] );
					lastValue = (double)originLoggedDataBlock.DataReadings[i];
					// After a block, lastDateTime is the time its next reading would have been
					// due.
					lastDateTime = lastDateTime + originalLoggingFunction.DataInterval;
				}
			}
			
		}

		private void Interpolate( LoggedDataBlock destinationLoggedDataBlock, double lastValue, double nextValue, int numberOfMissingValues )
		{
			// Values step evenly from lastValue toward nextValue without reaching it. For example,
			// 100 to 160 with 2 missing gives a delta of 20 and inserts 120 and 140; each step is
			// rounded to a whole number.
			double delta = ( nextValue - lastValue ) / ( numberOfMissingValues + 1 );
			double midway = lastValue;
			for( int j = 0; j < numberOfMissingValues; j++ )
			{
				midway += delta;
				midway = Math.Round( midway, 0 );
				destinationLoggedDataBlock.DataReadings.Add( midway );
			}
		}

		protected bool BlockHasMissingRange( LoggedDataBlock loggedDataBlock )
		{
			// A cumulative block whose first reading is NO_VALUE counts as missing even when the
			// block carries no gap flag.
			return loggedDataBlock.m_bHasGaps
				|| ( m_bCumulative  && loggedDataBlock.DataReadings.Count > 0 && (double)loggedDataBlock.DataReadings[0] == LoggingFunction.NO_VALUE );
		}

		private void RefreshMissingDateRanges()
		{
			// Cleared first so that repeated Refresh calls do not duplicate ranges.
			m_MissingDateRanges.Clear();
			foreach( LoggedDataBlock ldb in m_LoggingFunction.GetDataBlocks() )
				if( BlockHasMissingRange( ldb ) )
					m_MissingDateRanges.Add( new DateRange( ldb.DataStart, ldb.DataFinish ) );
		}

		protected int ToSampleIndex( DateTime blockDateTime )
		{
			// Truncated count of site intervals since the site start: with a 00:00 start and a
			// 900-second interval, 01:00 gives 4.
			return (int)( ( blockDateTime - m_DerivedSite.GetStartDateTime( m_bCumulative ) ).TotalSeconds / m_DerivedSite.GetIntervalSeconds( m_bCumulative ) );
		}

		// *********************************************************************************************
		// Data

		private LoggingFunctionSkeleton.eType m_eType = LoggingFunctionSkeleton.eType.eAll;
		/// <summary>
		/// For a synthetic cumulative, the rate flow it is built from; GetCummulativeFlow leaves it
		/// null for a stored cumulative.
		/// </summary>
		private Flow m_AssociatedFlow;
		/// <summary>
		/// Within this class it is only copied by CloneInitialise.
		/// </summary>
		private double m_CumulativeStartValue; // don't like this, but it seems we need to do this to be compatible with PrimeWork's LoggingFunction class
		private Unit m_Units;
		/// <summary>
		/// Set by Initialise; GetIntervalSeconds returns it.
		/// </summary>
		private int m_IntervalSeconds;

		// data from the database
		protected PWObject m_pwOriginalObject;
		protected bool m_bCumulative;
		protected bool m_bIsSyntheticCumulative;
		/// <summary>
		/// Null until loaded, and when the flow has no original object and is not synthetic.
		/// </summary>
		protected LoggingFunction m_LoggingFunction;
		protected DerivedSite m_DerivedSite;
		/// <summary>
		/// GetMissingDateRanges hands out this list itself, so callers see later refreshes.
		/// </summary>
		protected ArrayList m_MissingDateRanges = new ArrayList();
		// *********************************************************************************************
	}

	// *****************************************************************************************************

	// a browser bar dialogue to allow the user to select site, then group, then log out type or file  
	public class SiteBrowser : System.Windows.Forms.Form
	{
		/// <summary>
		/// In group mode sites and devices are offered; in flow mode logging functions are the
		/// selectable items.
		/// </summary>
		public enum eType
		{
			group,
			flow
		}

		//*****************************************************************************************************

		public SiteBrowser( DerivedSite derivedSite, eType type )
		{
			InitializeComponent();
			m_DerivedSite = derivedSite;
			m_DataBase = derivedSite.GetDataBase();
			m_eType = type;

			// Removes the node the designer code loads from resources, so the tree comes only from
			// the database.
			treeView1.Nodes.Clear();

			RefreshAll();
		}

		public PWObject GetSelected()
		{
			// Reads the node kept by OnClosing; null when cancelled, when nothing was selected, or
			// when the tag is not a PWObject.
			return m_bCancelled || m_SelectedNode == null ? null : m_SelectedNode.Tag as PWObject;
		}

		public bool IsCanceled()
		{
			return m_bCancelled;
		}

		// *****************************************************************************************************
		// Implementation - methods

		private void RefreshAll()
		{
			Text = "Select a " + ( m_eType == eType.flow ? "Flow" : "Group" );		
			RefreshTree();
			RefreshButtons();
		}

		private void RefreshTree()
		{
			// NewNode selects each node it creates, so the final selection is set explicitly at
			// the end of the build.
			TreeNode rootNode = NewNode( null, m_DataBase.RootPWObject );
			treeView1.Nodes.Add( rootNode );
			CreateNodes( m_DataBase.RootPWObject, rootNode );
			if( m_eType == eType.flow )
				RemoveEmptySitesAndGroups( rootNode );
			
			rootNode.ExpandAll();
			// Starts on the last straight logging function created in traversal order, or on the
			// root if there is none.
			treeView1.SelectedNode = m_LastCreatedFlowNode != null ? m_LastCreatedFlowNode : rootNode;
			treeView1.Select();
		}

		private void RefreshButtons()
		{
			PWObject pwObject = treeView1.SelectedNode != null ? treeView1.SelectedNode.Tag as PWObject : null;

			// Select is enabled only when the selected node is valid for the current mode and the
			// tree reports it as selected.
			buttonSelect.Enabled = pwObject != null && IsValidToSelect( pwObject ) && treeView1.SelectedNode.IsSelected;
		}

		private void RemoveEmptySitesAndGroups( TreeNode parentNode )
		{
			// Iterates a copy because nodes are removed from the collection inside the loop.
			foreach( TreeNode node in new ArrayList( parentNode.Nodes ) )
			{
				PWObject pwObject = node.Tag as PWObject;
				LoggingFunction loggingFunction = m_DataBase.GetLoggingFunction( pwObject, false );
				// A leaf node with no logging function is dropped; every other node is kept and
				// its children are checked.
				if( node.Nodes.Count == 0 && loggingFunction == null )
				{
					parentNode.Nodes.Remove( node );
				}
				else
					RemoveEmptySitesAndGroups( node );
			}
		}

		private void CreateNodes( PWObject pwObject, TreeNode parentNode )
		{
			// The children are copied before sorting, so the object model's own order is left
			// unchanged.
			ArrayList sorted = new ArrayList( pwObject.Children );
			sorted.Sort();
			foreach( PWObject childObject in sorted )
			{
				LoggingFunction loggingFunction = m_DataBase.GetLoggingFunction( childObject, false );

				bool intermediateNode = childObject.DataObjectType == ObjectType.ePWObject_HydraulicsSite
					|| childObject.DataObjectType == ObjectType.ePWObject_HydraulicsDevice;
				// In group mode only sites and devices are shown. In flow mode these are shown
				// along with derived sites and anything DerivedSite.IsValidToInclude accepts.
				// Children of a rejected object are never visited.
				if( // only show groups if groups are what we want to see
					( m_eType == SiteBrowser.eType.group && intermediateNode )
						|| (
							// always show groups when we're choosing flows
							m_eType == SiteBrowser.eType.flow && (
								intermediateNode
						
									// always show derived site groups...
								|| childObject.DataObjectType == ObjectType.ePWObject_DerivedSite
									// ...but only filtered logging functions
								|| m_DerivedSite.IsValidToInclude( childObject, loggingFunction, true )
								)
						) )
				{
					TreeNode newNode = NewNode( parentNode, childObject );
					if( loggingFunction != null && loggingFunction.Type.LoggingFunctionEnum == LoggingFunctionEnum.eLoggingFunctionStraight )
						m_LastCreatedFlowNode = newNode;
					CreateNodes( childObject, newNode );
				}
			}
		}

		private int GetImageIndex( PWObject pwObject )
		{
			int imageIndex = 0;

			switch ( pwObject.DataObjectType )
			{
				case ObjectType.ePWObject_OutputPort: imageIndex = 0; break;
				case ObjectType.ePWObject_DerivedSite: imageIndex = 1; break;
				case ObjectType.ePWObject_LoggingFunction: imageIndex = 2; break;
				case ObjectType.ePWObject_HydraulicsDevice: imageIndex = 3; break;
				case ObjectType.ePWObject_HydraulicsSite: imageIndex = 4; break;
			}
			// A derived-site object always gets image 5, whatever its type; unlisted types keep
			// image 0.
			imageIndex = pwObject.IsDerivedSite ? 5 : imageIndex;

			return imageIndex;
		}

		private bool IsValidToSelect( PWObject pwObject )
		{
			// Group mode accepts any object, including the root; flow mode accepts only logging
			// function objects.
			return pwObject != null && ( m_eType == SiteBrowser.eType.group
				|| ( m_eType == SiteBrowser.eType.flow
					&& pwObject.DataObjectType == ObjectType.ePWObject_LoggingFunction ) );
		}

		private TreeNode NewNode( TreeNode parent, PWObject pwObject )
		{
			TreeNode node = new TreeNode( pwObject.Name );
			node.ImageIndex = GetImageIndex( pwObject );
			node.SelectedImageIndex = GetImageIndex( pwObject );
			node.Tag = pwObject;

			if( parent != null )
				parent.Nodes.Add( node );

			// Every new node becomes the selection, which RefreshTree overrides once the build
			// ends.
			treeView1.SelectedNode = node;

			return node;
		}

		private void buttonSelect_Click(object sender, System.EventArgs e)
		{
			// The cancel flag stays false, so GetSelected returns the node kept by OnClosing.
			Close();
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			// Set before closing so GetSelected returns null.
			m_bCancelled = true;
			Close();
		}

		private void treeView1_DoubleClick( object sender, System.EventArgs e )
		{
			PWObject pwObject = treeView1.SelectedNode != null ? treeView1.SelectedNode.Tag as PWObject : null;
			// A double-click closes the dialog only on a node that is valid to select in the
			// current mode.
			if( IsValidToSelect( pwObject ) )
				Close();
		}


		private void treeView1_Click( object sender, System.EventArgs e )
		{

		}

		private void treeView1_MouseUp( object sender, System.Windows.Forms.MouseEventArgs e )
		{
			RefreshButtons();
		}

		private void treeView1_NodeMouseClick( object sender, System.Windows.Forms.TreeNodeMouseClickEventArgs e )
		{
			// The clicked node is selected explicitly so the button state reflects it.
			treeView1.SelectedNode = e.Node;
			RefreshButtons();

		}

		private void treeView1_NodeMouseDoubleClick( object sender, System.Windows.Forms.TreeNodeMouseClickEventArgs e )
		{
		}

		private void SiteBrowser_Load( object sender, System.EventArgs e )
		{
			RefreshButtons();
		}

		protected override void OnClosing( System.ComponentModel.CancelEventArgs e )
		{
			// The selection is kept for GetSelected: Mono's tree view no longer knows it once the
			// closed dialog has lost its window handle.
			m_SelectedNode = treeView1.SelectedNode;
			base.OnClosing( e );
		}

		// ************************************************************************************************
		// Implementation - Data
		private DataBase m_DataBase;
		private eType m_eType;
		private bool m_bCancelled;
		private TreeNode m_LastCreatedFlowNode;
		private TreeNode m_SelectedNode;
		private DerivedSite m_DerivedSite;

		//************************************************************************************************
		// Windows generated / imports

		#region Windows Form Designer generated code
		private System.Windows.Forms.TreeView treeView1;
		private System.Windows.Forms.ImageList imageList1;
		private System.ComponentModel.IContainer components;

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		// Required method for Designer support - do not modify
		// the contents of this method with the code editor.
		private System.Windows.Forms.Button buttonSelect;
		private System.Windows.Forms.Button buttonCancel;

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SiteBrowser));
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.buttonSelect = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// treeView1
			// 
			this.treeView1.AccessibleDescription = null;
			this.treeView1.AccessibleName = null;
			resources.ApplyResources(this.treeView1, "treeView1");
			this.treeView1.BackgroundImage = null;
			this.treeView1.Font = null;
			this.treeView1.ImageList = this.imageList1;
			this.treeView1.ItemHeight = 16;
			this.treeView1.Name = "treeView1";
			this.treeView1.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            ((System.Windows.Forms.TreeNode)(resources.GetObject("treeView1.Nodes")))});
			this.treeView1.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView1_NodeMouseDoubleClick);
			this.treeView1.DoubleClick += new System.EventHandler(this.treeView1_DoubleClick);
			this.treeView1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.treeView1_MouseUp);
			this.treeView1.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView1_NodeMouseClick);
			this.treeView1.Click += new System.EventHandler(this.treeView1_Click);
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "");
			this.imageList1.Images.SetKeyName(1, "");
			this.imageList1.Images.SetKeyName(2, "");
			this.imageList1.Images.SetKeyName(3, "");
			this.imageList1.Images.SetKeyName(4, "");
			this.imageList1.Images.SetKeyName(5, "");
			// 
			// buttonSelect
			// 
			this.buttonSelect.AccessibleDescription = null;
			this.buttonSelect.AccessibleName = null;
			resources.ApplyResources(this.buttonSelect, "buttonSelect");
			this.buttonSelect.BackgroundImage = null;
			this.buttonSelect.Font = null;
			this.buttonSelect.Name = "buttonSelect";
			this.buttonSelect.Click += new System.EventHandler(this.buttonSelect_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.AccessibleDescription = null;
			this.buttonCancel.AccessibleName = null;
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.BackgroundImage = null;
			this.buttonCancel.Font = null;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// SiteBrowser
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.ControlBox = false;
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonSelect);
			this.Controls.Add(this.treeView1);
			this.Font = null;
			this.Name = "SiteBrowser";
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.SiteBrowser_Load);
			this.ResumeLayout(false);

		}
		#endregion
		//************************************************************************************************
	}
}
