/*
 * Models a derived site that combines the input and output flows of other sites into two derived
 * flows, one average and one cumulative, and stores it through the database library. Every source
 * flow added is paired with a cumulative partner through AssociatedFlow, and both kinds share the
 * input and output lists. Refresh first recomputes the shared interval, units and date range from
 * the source flows, then refreshes every flow and re-sorts the lists. Save either creates the site
 * object or renames and moves the existing one, then writes the configuration and the derived
 * flows. Clone and IsEqualTo let a caller compare an edited copy with the original.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using Valmebex.Measure;

namespace Valmebex.DerivedSite
{
	public class DerivedSite : DerivedSiteSkeleton
	{

		/// <summary>
		/// Stays true until the first Save. It decides whether FindDerivedFlow looks for stored
		/// flows, whether the constructor fills gaps, and whether Save adds a new site or updates
		/// the old one.
		/// </summary>
		protected bool						m_bIsNew = true;

		/// <summary>
		/// Recomputed by RefreshDetails as the least common multiple of the source intervals, kept
		/// separately for average and cumulative sources.
		/// </summary>
		protected int						m_IntervalSeconds;
		protected int						m_CumulativeIntervalSeconds;

		/// <summary>
		/// Input and output lists hold average and cumulative source flows mixed together;
		/// GetFlowsFrom splits them by IsCumulative.
		/// </summary>
		protected ArrayList					m_InputFlows = new ArrayList();
		protected ArrayList					m_OutputFlows = new ArrayList();
		/// <summary>
		/// The constructor puts one average and one cumulative entry here, and the derived-flow
		/// getters read indexes 0 and 1, so both must exist.
		/// </summary>
		protected ArrayList					m_DerivedFlows = new ArrayList();

		/// <summary>
		/// These defaults are replaced on every RefreshDetails call.
		/// </summary>
		protected DateTime					m_StartDateTime = DateRange.GetMinDateTime();
		protected DateTime					m_EndDateTime = DateRange.GetMaxDateTime();
		protected DateTime					m_CumulativeStartDateTime = DateRange.GetMinDateTime();
		protected DateTime					m_CumulativeEndDateTime = DateRange.GetMaxDateTime();

		protected Unit						m_units = new FlowUnit(FlowUnit.Units.VOLUME_PER_DAY);
		protected Unit						m_CumulativeUnits = new VolumeUnit(VolumeUnit.Units.VOLUME_TIMES_1E6);

		public static Form					M_AppMainForm;
		public static object[]				M_PlugIns;


		public DerivedSite(DataBase dataBase, PWObject pwObjectSite, bool bNew)
			: base(dataBase, pwObjectSite, bNew)
		{
			m_bIsNew = bNew;
			
			// create average and cumulative derived flow
			bool bCumulative = false;
			// For a new site FindDerivedFlow returns null, so each derived flow starts with no
			// stored object.
			m_DerivedFlows.Add(new DerivedFlow(this, bCumulative, FindDerivedFlow(m_PWObjectSite, bCumulative)));
			bCumulative = true;
			m_DerivedFlows.Add(new DerivedFlow(this, bCumulative, FindDerivedFlow(m_PWObjectSite, bCumulative)));
			m_DerivedFlows.Sort();

			// Runs only after both derived flows exist, because RefreshFlows refreshes them.
			Refresh();

			if (!m_bIsNew)
			{
				// An existing site reapplies its stored gap-fill method, which also refreshes both
				// derived flows.
				FillGaps(m_GapFillMethod);
			}
		}
		
		/// <summary>
		/// Used only by Clone, which sets every field itself.
		/// </summary>
		private DerivedSite()
		{
		}

		~DerivedSite()
		{
			Dispose();
		}

		public void Dispose()
		{
		}

		/// <summary>
		/// Builds a copy whose flows belong to the copy. Refresh is not called; the computed
		/// intervals and dates are copied directly instead.
		/// </summary>
		public DerivedSite Clone()
		{
			// create a duplicate except for source and derived flows
			DerivedSite clone = new DerivedSite();
			clone.m_bIncludeCumulative = m_bIncludeCumulative;
			clone.m_Name = m_Name;
			clone.m_DataBase = m_DataBase;
			clone.m_PWObjectSite = m_PWObjectSite;
			clone.m_bIsNew = m_bIsNew;
			clone.m_PWObjectGroup = m_PWObjectGroup;
			clone.m_units = (Unit) m_units.Clone();
			clone.m_CumulativeUnits = (Unit) m_CumulativeUnits.Clone();

			// add source flows
			foreach (Flow flow in GetAverageFlows())
			{
				// The average flow is cloned without a partner first, so its cumulative partner
				// can be cloned pointing at it. The link back is then set, and both clones end up
				// referring only to each other.
				Flow clonedFlow = flow.Clone (clone, null);				// without associated flow yet
				clone.PrivateAddFlow(clonedFlow);
				Flow clonedAssociatedFlow = flow.AssociatedFlow.Clone(clone, clonedFlow);
				clonedFlow.AssociatedFlow = clonedAssociatedFlow;
				clone.PrivateAddFlow (clonedAssociatedFlow);
			}

			// add derived flows
			foreach (DerivedFlow derivedFlow in m_DerivedFlows)
			{
				// PrivateAddFlow's default branch puts each cloned derived flow into the clone's
				// derived list.
				DerivedFlow clonedDerivedFlow = derivedFlow.Clone(clone);
				clone.PrivateAddFlow(clonedDerivedFlow);
			}

			clone.m_CumulativeStartDateTime = m_CumulativeStartDateTime;
			clone.m_CumulativeEndDateTime = m_CumulativeEndDateTime;
			clone.m_CumulativeIntervalSeconds = m_CumulativeIntervalSeconds;

			clone.m_StartDateTime = m_StartDateTime;
			clone.m_EndDateTime = m_EndDateTime;
			clone.m_IntervalSeconds = m_IntervalSeconds;

			return clone;
		}

		public bool IsEqualTo(DerivedSite derivedSite)
		{
			// Counts are checked before the loops so the indexed reads below stay in range. A site
			// object or group matches when both are null, or when the argument's is non-null and
			// IsEqualTo accepts it.
			if (
				derivedSite.m_Name == m_Name &&
				derivedSite.m_units.IsEqualTo(m_units) &&
				derivedSite.m_bIncludeCumulative == m_bIncludeCumulative &&
				derivedSite.m_bIsNew == m_bIsNew &&
				derivedSite.GetSourceFlows().Count == GetSourceFlows().Count &&
				derivedSite.m_DerivedFlows.Count == m_DerivedFlows.Count &&
				(
					(
						(derivedSite.m_PWObjectSite == null && m_PWObjectSite == null) ||
						(derivedSite.m_PWObjectSite != null && derivedSite.m_PWObjectSite.IsEqualTo(m_PWObjectSite))
					)
					&&
					(
						(derivedSite.m_PWObjectGroup == null && m_PWObjectGroup == null) ||
						(derivedSite.m_PWObjectGroup != null && derivedSite.m_PWObjectGroup.IsEqualTo(m_PWObjectGroup))
					)
				)
			)
			{
				// source flows must be in same order
				int i = 0;
				// Comparison is by position, so the same flows in a different order give false.
				ArrayList sourceFlows = derivedSite.GetSourceFlows();
				foreach (Flow flow in GetSourceFlows())
				{
					if (!flow.IsEqualTo((Flow) sourceFlows[i]))
					{
						return false;
					}
					i++;
				}

				// derived flows must be in same order
				i = 0;
				foreach (DerivedFlow derivedFlow in m_DerivedFlows)
				{
					if (!derivedFlow.IsEqualTo((DerivedFlow) derivedSite.m_DerivedFlows[i]))
					{
						return false;
					}
					i++;
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Matches against the stored configuration list by parent site name and flow name, not
		/// against the live flow lists. The flow's Parent must be a PWObject.
		/// </summary>
		public bool ContainsFlow(PWObject flow)
		{
			PWObject pwObjectSite = flow.Parent as PWObject;
			
			foreach (LoggingFunctionSkeleton loggingFunctionSkeleton in m_SourceLoggingFunctionSkeletons)
			{
				if (loggingFunctionSkeleton.m_SiteName == pwObjectSite.Name && loggingFunctionSkeleton.m_Name == flow.Name)
				{
					return true;
				}
			}

			return false;
		}

		public DataBase GetDataBase()
		{
			return m_DataBase;
		}

		public override string ToString()
		{
			return GetType().Name + "{" + Name + "}";
		}

		public void SetDetails (string name, bool bIncludeCumulative)
		{
			m_Name = name;
			if (m_bIncludeCumulative != bIncludeCumulative)
			{
				m_bIncludeCumulative = bIncludeCumulative;
			}

			// rename associated flows .. not persisted onto database until user hits save
			foreach (DerivedFlow derivedFlow in m_DerivedFlows)
			{
				// Renames only in memory; Save later writes the name to the database.
				derivedFlow.SetDetails(name);
			}
		}

		/// <summary>
		/// Picks by IsCumulative of the first entry, so it works whichever way Sort left the two.
		/// </summary>
		public DerivedFlow GetAverageDerivedFlow()
		{
			// first element should be average one
			return ((((DerivedFlow) m_DerivedFlows[0]).IsCumulative()) ? (DerivedFlow) m_DerivedFlows[1] : (DerivedFlow) m_DerivedFlows[0]);
		}

		/// <summary>
		/// With customer "A", billing cycle "B" and name "S" the result is "A - B - S"; without a
		/// group it is just "S".
		/// </summary>
		public string GetFullName()
		{
			string fullName = "";

			if (m_PWObjectGroup != null)
			{
				PWObject pwObjectCustomer = m_PWObjectGroup.GetObjectOfType(ObjectType.CUSTOMER);
				PWObject pwObjectBilling = m_PWObjectGroup.GetObjectOfType(ObjectType.BILLINGCYCLE);

				fullName = (pwObjectCustomer != null) ? pwObjectCustomer.Name + " - " : "";
				fullName += (pwObjectBilling != null) ? pwObjectBilling.Name + " - " : "";
			}

			fullName += Name;

			return fullName;
		}

		public void SetGroup(PWObject pwObject)
		{
			m_PWObjectGroup = pwObject;
		}

		public bool IsEmpty()
		{
			return GetAverageDerivedFlow().IsEmpty();
		}

		public bool IsNew()
		{
			return m_bIsNew;
		}

		/// <summary>
		/// With bSelectForFlow the object must not already be a source (matched by FullName) and
		/// its logging function must be a non-cumulative flow. Without it the object must be a
		/// customer or billing cycle. Objects whose associated site has the named logger family are
		/// always rejected; objects with no associated site skip that check.
		/// </summary>
		public bool IsValidToInclude(PWObject pwObject, LoggingFunction loggingFunction, bool bSelectForFlow)
		{
			if (pwObject == null)
			{
				return false;
			}

			if (bSelectForFlow)
			{
				// cannot already exist
				foreach (Flow flow in GetSourceFlows())
				{
					if (flow.GetOriginalObject() != null && pwObject.FullName == flow.GetOriginalObject().FullName)
					{
						return false;
					}
				}
			}

			if (pwObject.GetAssociatedSite()?.LoggerFamily.ToLower() == "xilog.wmr")
			{
				return false;
			}

			return ((!bSelectForFlow && (pwObject.DataObjectType == ObjectType.CUSTOMER || pwObject.DataObjectType == ObjectType.BILLINGCYCLE)) ||
				    (bSelectForFlow && loggingFunction != null && loggingFunction.IsFlow() && !loggingFunction.IsCumulative()));
		}

		public bool IsSame(PWObject pwObject)
		{
			// False when either side is null.
			return (pwObject != null && m_PWObjectSite != null && m_PWObjectSite.FullName == pwObject.FullName);
		}

		public ArrayList InputFlows
		{
			get
			{
				// Average flows come first; cumulative ones are appended only when cumulative is
				// included.
				ArrayList flows = new ArrayList(GetFlowsFrom(m_InputFlows, false));
				if (m_bIncludeCumulative)
				{
					flows.AddRange(GetFlowsFrom(m_InputFlows, true));
				}
				return flows;
			}
		}

		public ArrayList OutputFlows
		{
			get
			{
				ArrayList flows = new ArrayList(GetFlowsFrom(m_OutputFlows, false));
				if (m_bIncludeCumulative)
				{
					flows.AddRange(GetFlowsFrom(m_OutputFlows, true));
				}
				return flows;
			}
		}

		public ArrayList DerivedFlows
		{
			get 
			{
				ArrayList flows = new ArrayList();
				// The cumulative derived flow is listed only when cumulative is included.
				flows.Add((Flow) GetAverageDerivedFlow());
				if (m_bIncludeCumulative)
				{
					flows.Add((Flow) GetCumulativeDerivedFlow());
				}
				return flows;
			}
		}


		public void Save()
		{
			// For an existing site, links are removed first, then the name and the parent group
			// are compared with the stored object. The group is compared by reference.
			if (!m_bIsNew)
			{
				// remove any user defined links
				RemoveLinks(m_PWObjectSite);

				// check for renamed
				if (m_Name != ((PWObject) m_PWObjectSite).Name)
				{
					m_DataBase.RenamePWObject(m_PWObjectSite, m_Name);
				}

				// check for moved
				if (m_PWObjectGroup != m_PWObjectSite.Parent)
				{
					m_DataBase.MovePWObject(m_PWObjectSite, m_PWObjectGroup, false, false);
				}
			}
			else
			{
				// The new site object returned here is what later saves use.
				m_PWObjectSite = m_DataBase.AddDerivedSite(this, m_PWObjectGroup);
			}

			// save the config back to the database
			SaveConfig();

			// save the flows
			GetAverageDerivedFlow().Save();

			// save cumulative
			DerivedFlow cumulativeDerivedFlow = GetCumulativeDerivedFlow();
			// When cumulative is excluded or empty, any stored cumulative flow is removed.
			if (m_bIncludeCumulative && !cumulativeDerivedFlow.IsEmpty())
			{
				cumulativeDerivedFlow.Save();
			} 
			else
			{
				cumulativeDerivedFlow.Remove();
			}

			// Later saves take the update path.
			m_bIsNew = false;
		}

		public bool IsOKToSave(string name)
		{
			string errorMessage = null;
			// Needs at least two average source flows and a legal, unique name. The non-empty
			// check is on the stored m_Name, not the argument, and the error text is discarded.
			return (GetAverageFlows().Count >= 2 && IsValidName(name, ref errorMessage) && m_Name != "");
		}


		/// <summary>
		/// Passing false defers Refresh, so a batch of additions, as in LoadConfig, can be followed
		/// by one refresh.
		/// </summary>
		public void AddFlow(Flow flow, bool bRefresh)
		{
			PrivateAddFlow(flow);

			//add associated cumulative flow
			AddCumulativeFlowFor(flow);

			if (bRefresh)
			{
				Refresh();
			}
		}

		public void DeleteFlow(Flow flow)
		{
			PrivateDeleteFlow(flow);

			// The partner is removed too, and its back link is cleared so it no longer points at
			// the deleted flow.
			if (flow.AssociatedFlow != null)
			{
				PrivateDeleteFlow(flow.AssociatedFlow);	
			}

			if (flow.AssociatedFlow != null)
			{
				flow.AssociatedFlow.AssociatedFlow = null;
			}

			Refresh();
		}

		public bool IsValidName(string name, ref string error)
		{
			error = "";

			// Illegal characters and duplicates each set a localized message from the view's
			// resources.
			if (!DataBase.IsLegalPWObjectName(ref name))
			{
				error = DerivedSiteView.GetResourceManager().GetString("srContainsIllegalCharacters");
				return false;
			}

			PWObject pwObject = m_DataBase.Manager.FindObject(name, ObjectType.SITE, null, false);
			if (pwObject != null)
			{
				// A new site rejects any existing site with this name. An existing site passes
				// when the found object is in the same directory as its own site object.
				if (m_bIsNew || m_DataBase.GetDirectoryPath(pwObject) != m_DataBase.GetDirectoryPath(m_PWObjectSite))
				{
					error = DerivedSiteView.GetResourceManager().GetString("srDuplicateName");
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Each getter returns the cumulative or the average value computed by RefreshDetails.
		/// </summary>
		public int GetIntervalSeconds(bool bCumulative)
		{
			return (bCumulative) ? m_CumulativeIntervalSeconds : m_IntervalSeconds;
		}

		public Unit GetUnits(bool bCumulative)
		{
			return (bCumulative) ? m_CumulativeUnits : m_units;
		}

		public DateTime GetStartDateTime(bool bCumulative)
		{
			return (bCumulative) ? m_CumulativeStartDateTime : m_StartDateTime;
		}

		public DateTime GetEndDateTime(bool bCumulative)
		{
			return (bCumulative) ? m_CumulativeEndDateTime : m_EndDateTime;
		}

		public PWObject GetGroup(ObjectType type)
		{
			return (m_PWObjectGroup == null) ? null : m_PWObjectGroup.GetObjectOfType(type);
		}

		public void FillGaps(GapFillMethod gapfillMethod)
		{
			// Stores a clone of the given method, then refreshes both derived flows.
			m_GapFillMethod = gapfillMethod.Clone();

			// refresh derived average flow
			GetAverageDerivedFlow().Refresh();

			// refresh derived cumulative flow
			GetCumulativeDerivedFlow().Refresh();
		}

		/// <summary>
		/// Inputs come before outputs, each in its list's sorted order.
		/// </summary>
		public ArrayList GetAverageFlows()
		{
			ArrayList flows = new ArrayList();
			flows.AddRange(GetFlowsFrom(m_InputFlows, false));
			flows.AddRange(GetFlowsFrom(m_OutputFlows, false));
			return flows;
		}

		public ArrayList GetCumulativeFlows()
		{
			ArrayList flows = new ArrayList();
			flows.AddRange(GetFlowsFrom(m_InputFlows, true));
			flows.AddRange(GetFlowsFrom(m_OutputFlows, true));
			return flows;
		}

		/// <summary>
		/// Holds both average and cumulative flows; RefreshDetails and IsEqualTo use this mixed
		/// list.
		/// </summary>
		private ArrayList GetSourceFlows()
		{
			ArrayList flows = new ArrayList();
			flows.AddRange(m_InputFlows);
			flows.AddRange(m_OutputFlows);
			return flows;
		}

		/// <summary>
		/// Keeps the original order and returns a new list, so callers may change it.
		/// </summary>
		private ArrayList GetFlowsFrom(ArrayList flows, bool bCumulative)
		{
			ArrayList flowsCopy = new ArrayList();
			foreach (Flow flow in flows)
			{
				if (bCumulative == flow.IsCumulative())
				{
					flowsCopy.Add(flow);
				}
			}
			return flowsCopy;
		}

		private DerivedFlow GetCumulativeDerivedFlow()
		{
			// first element should be average one
			return (!((DerivedFlow) m_DerivedFlows[0]).IsCumulative()) ? (DerivedFlow) m_DerivedFlows[1] : (DerivedFlow) m_DerivedFlows[0];
		}

		/// <summary>
		/// Builds the cumulative partner and links both ways before adding it to the list its type
		/// selects.
		/// </summary>
		private void AddCumulativeFlowFor(Flow flow)
		{
			Flow cumulativeFlow = flow.GetCummulativeFlow();
    		
			// set the associated flows
			cumulativeFlow.AssociatedFlow = flow;
			flow.AssociatedFlow = cumulativeFlow;

			PrivateAddFlow(cumulativeFlow);
		}

		/// <summary>
		/// Every average flow must already have a partner, since AssociatedFlow is refreshed
		/// without a null check. Derived flows are refreshed after the source flows.
		/// </summary>
		private void RefreshFlows()
		{
			foreach (Flow flow in GetAverageFlows())
			{
				flow.Refresh();
				flow.AssociatedFlow.Refresh();
			}
			m_InputFlows.Sort();
			m_OutputFlows.Sort();

			foreach (DerivedFlow derivedFlow in m_DerivedFlows)
			{
				derivedFlow.Refresh();
			}	
			m_DerivedFlows.Sort();
		}

		private void PrivateDeleteFlow(Flow flow)
		{
			// Input and output types go to their own lists; any other type is treated as derived.
			// Each change re-sorts the affected list.
			switch (flow.GetEType())
			{
				case LoggingFunctionSkeleton.eType.eTypeInput:
				{
					m_InputFlows.Remove(flow);
					m_InputFlows.Sort();
					break;
				}
				case LoggingFunctionSkeleton.eType.eTypeOutput:
				{
					m_OutputFlows.Remove(flow);
					m_OutputFlows.Sort();
					break;
				}
				default:
				{
					m_DerivedFlows.Remove(flow);
					m_DerivedFlows.Sort();
					break;
				}
			}
		}

		private void PrivateAddFlow(Flow flow)
		{
			switch (flow.GetEType())
			{
				case LoggingFunctionSkeleton.eType.eTypeInput:
				{
					m_InputFlows.Add(flow);
					m_InputFlows.Sort();
					break;
				}
				case LoggingFunctionSkeleton.eType.eTypeOutput:
				{
					m_OutputFlows.Add(flow);
					m_OutputFlows.Sort();
					break;
				}
				default:
				{
					m_DerivedFlows.Add(flow);
					m_DerivedFlows.Sort();
					break;
				}
			}
		}

		/// <summary>
		/// Returns the first FLOW child whose readings type matches the requested kind, or null
		/// when there is none or the site is new.
		/// </summary>
		private PWObject FindDerivedFlow(PWObject parent, bool bCumulative)
		{
			if (m_bIsNew)
			{
				return null;
			}

			foreach (PWObject pwObject in parent.Children)
			{
				if (pwObject.DataObjectType == ObjectType.FLOW)
				{
					bool bCummulativeDerivedFlow = m_DataBase.GetLoggingFunction(pwObject, false).ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.Cummulative;
					if (bCumulative == bCummulativeDerivedFlow)
					{
						return pwObject;
					}
				}			
			}
			return null;
		}

		protected override void LoadConfig()
		{
			base.LoadConfig();

			foreach (LoggingFunctionSkeleton loggingFunctionSkeleton in m_SourceLoggingFunctionSkeletons)
			{
				// Each stored entry becomes a source flow, and AddFlow creates its cumulative
				// partner without refreshing.
				Flow flow = new Flow(this, loggingFunctionSkeleton.m_PWObject, loggingFunctionSkeleton.m_eType, null, false, false, true);
				AddFlow(flow, false);
			}
		}

		public override void SaveConfig()
		{
			// Only average flows are stored, because LoadConfig recreates the cumulative partners.
			// The gap-fill method is taken from the average derived flow before the base class
			// writes it all.
			m_SourceLoggingFunctionSkeletons.Clear();
			foreach (Flow flow in GetAverageFlows())
			{
				m_SourceLoggingFunctionSkeletons.Add(new LoggingFunctionSkeleton(m_DataBase, flow.SiteName, flow.GetOriginalObject().Name, flow.GetEType()));
			}

			m_GapFillMethod = GetAverageDerivedFlow().GapFillMethod;

			base.SaveConfig();
		}

		/// <summary>
		/// Euclid's method: gcd(900, 600) calls gcd(600, 300), then gcd(300, 0), and returns 300.
		/// </summary>
		private long gcd(long a, long b)
		{
			if (b == 0)
				return a;
			return gcd(b, a % b);
		}

		private long lcm(long a, long b)
		{
			// Dividing before multiplying keeps the product small: 900 / 300 * 600 = 1800.
			return (a / gcd(a, b) * b);
		}

		/// <summary>
		/// Recomputes everything from scratch on each call, so deleted sources no longer affect the
		/// result.
		/// </summary>
		private void RefreshDetails()
		{
			// calculate interval seconds based on source flows
			
			// default values
			m_CumulativeIntervalSeconds = m_IntervalSeconds = 1;			// ensure divide by zero exception doesn't occur in flow (still uses interval seconds to calc signal count (but this will be 0))

			// default units
			m_CumulativeUnits = new VolumeUnit(new DataUnitsType(DataUnitsType.GetDefaultUnits(LoggingFunctionEnum.Volume, LoggingFunction.GetDefaultUnits(LoggingFunctionEnum.Volume))));
			m_units = new FlowUnit(new DataUnitsType(DataUnitsType.GetDefaultUnits(LoggingFunctionEnum.Flow, LoggingFunction.GetDefaultUnits(LoggingFunctionEnum.Flow))));

			ArrayList flows = GetSourceFlows();
			bool bCumulative = true;
			bool bAverage = true;
			// Seeded from the first source flow, so the range is null only when there are no
			// sources.
			DateRange derivedDateRange	= (flows.Count > 0) ? ((Flow) flows[0]).GetDateRange() : null;
			DateRange cumulDateRange	= (flows.Count > 0) ? ((Flow) flows[0]).GetDateRange() : null;

			foreach (Flow flow in flows)
			{
				if (flow.IsCumulative())
				{
					if (bCumulative)
					{
						// The first flow of each kind replaces the seed; every flow then narrows
						// the range with Smallest. Average sources of 900 and 600 seconds give
						// lcm(900, 1) = 900, then lcm(600, 900) = 1800.
						cumulDateRange = flow.GetDateRange();
						bCumulative = false;
					}
					cumulDateRange = cumulDateRange == null ? cumulDateRange : flow.GetDateRange().Smallest(cumulDateRange);
					m_CumulativeIntervalSeconds = (int) lcm(flow.GetIntervalSeconds(), m_CumulativeIntervalSeconds);
				}
				else
				{
					if (bAverage)
					{
						derivedDateRange = flow.GetDateRange();
						bAverage = false;
					}
					derivedDateRange = derivedDateRange == null ? derivedDateRange : flow.GetDateRange().Smallest(derivedDateRange);
					m_IntervalSeconds = (int)lcm(flow.GetIntervalSeconds(), m_IntervalSeconds);
				}
			}
			m_StartDateTime = (derivedDateRange != null) ? derivedDateRange.m_Start : DateRange.GetMinDateTime();
			// Aligns the start to the interval using only minutes and seconds past the hour. A
			// start of 10:07:30 with 900 seconds gives test 450 and mod 450, so 450 seconds are
			// added, giving 10:15:00.
			int test = m_StartDateTime.Minute * 60 + m_StartDateTime.Second;
			int mod = test % m_IntervalSeconds;
			int addValue = (mod == 0) ? 0 : (m_IntervalSeconds - mod);
			m_StartDateTime = m_StartDateTime.AddSeconds(addValue);
			// The end is not aligned. With no sources, both start and end take the minimum date.
			m_EndDateTime = (derivedDateRange != null) ? derivedDateRange.m_End : DateRange.GetMinDateTime();

			m_CumulativeStartDateTime = (cumulDateRange != null) ? cumulDateRange.m_Start : DateRange.GetMinDateTime();
			m_CumulativeEndDateTime = (cumulDateRange != null) ? cumulDateRange.m_End : DateRange.GetMinDateTime();
		}

		private void Refresh()
		{
			// Details come first, so the flows read the new intervals, units and dates when they
			// refresh.
			RefreshDetails();
			RefreshFlows();
		}
	}
}
