/*
 * Finds missing logger readings and asks subscribers to send requests for them. CheckGaps scans a
 * logging function's readings and stores the resulting Gaps in its site's GapFillConfig;
 * FillGapsRequest walks sites and logging functions, clips the recorded gaps to a scope, raises
 * SendGapRequest and records the returned message counts. Entries in SettingsList without their
 * own frequency inherit from the nearest ancestor entry.
 */
using System;
using System.Collections.Generic;
using DalleRex.DataBaseLibrary;
using DalleRex.CommonData;

namespace DalleRex.GapFill
{
	public class GapFillCore
	{
		private  DataBase m_LocalDatabase;

		private List<AutoGapSettings> m_SettingsList;

		/// <summary>
		/// List of Logger's families allowed to be used with GapFilling
		/// </summary>
		private List<String> m_AllowedLoggerFamilies;


		#region Properties AllowedLoggersFamilies access

		public List<AutoGapSettings> SettingsList
		{
			get { return m_SettingsList; }
			set { m_SettingsList = value; }
		}

		public DataBase LocalDatabase
		{
			get { return m_LocalDatabase; }
			set { m_LocalDatabase = value; }
		} 

		public List<string> AllowedLoggerFamilies
		{
			get { return m_AllowedLoggerFamilies; }
		}
		#endregion

		/// <summary>
		/// Raised synchronously by FillGaps; the handler reports how many messages it sent through
		/// the args' messagesSent, which is added to today's statistics.
		/// </summary>
		public event GapsEventHandler SendGapRequest;

		public GapFillCore(DataBase m_objDatabase)
		{
			this.m_LocalDatabase = m_objDatabase;
			m_SettingsList = new List<AutoGapSettings>();
			m_AllowedLoggerFamilies = new List<String>();
		}

		#region Private Methods

		private void CheckGaps(LoggingFunction lfSelected, GapFillConfig a_GapInfo)
		{
			if (!ValidLoggingFunctionInterval(lfSelected))
				return;
			
			//gap detection will be performed here
			double  dbReadingValue;
			DateTime nextReadingTime, currTime;
			Gaps gapRange = new Gaps(lfSelected);
				
			bool intervalValid = lfSelected.GetFirstReading(out dbReadingValue, out nextReadingTime, lfSelected.DataStart);
			// check outside the data in the databse
			currTime = nextReadingTime;

			// Walks readings until GetNextReading reports false. currTime starts at the first
			// reading's time, so the first pass finds no step gap. A NO_VALUE reading becomes a
			// gap at its time; otherwise a step longer than one interval becomes a gap, e.g. a
			// 5-minute interval with readings at 10:00 and 10:20 gives 10:05 to 10:20.
			while (intervalValid)
			{
				if (dbReadingValue == LoggingFunction.NO_VALUE)
					gapRange.AddGap(nextReadingTime, lfSelected.DataInterval);
				else
				{
					if (nextReadingTime - currTime > lfSelected.DataInterval)
						gapRange.AddGap(currTime + lfSelected.DataInterval, nextReadingTime);
				}
				// next date to check
				currTime = nextReadingTime;
				// next reading from database
				intervalValid = lfSelected.GetNextReading(out dbReadingValue, out nextReadingTime, lfSelected.DataFinish);
			}

			// Saved only when UpdateGapList reports a change: an old entry was removed or a
			// non-empty list was added.
			if (a_GapInfo.UpdateGapList(gapRange))
				SaveConfig(a_GapInfo);
		}

		private static bool ValidLoggingFunctionInterval(LoggingFunction lfSelected)
		{
			if (lfSelected == null )
				return false;
			// Intervals from 1 to 15 minutes inclusive pass; 30 seconds or 30 minutes are
			// rejected.
			if (lfSelected.DataInterval.TotalMinutes < 1 || lfSelected.DataInterval.TotalMinutes > 15)
				return false;
		    return true;
		}

		/// <summary>
		/// Will check if the given PW object is in the list (has own automation sittings). Current object should be a Site.
		/// </summary>
		/// <param name="currentObject">PW Object to check</param>
		/// <param name="a_AutoGapSettingList">Settings list</param>
		/// <returns>true if { a_AutoGapSettingList.PwSettingsObject.Equals(currentObject) == true }</returns>
		private bool HasOwnSettings(PWObject currentObject, List<AutoGapSettings> a_AutoGapSettingList)
		{
			foreach (AutoGapSettings aGapSettingItem in a_AutoGapSettingList)
			{
				if (aGapSettingItem.PwSettingsObject == currentObject)
					return true;
			}
			return false;
		}

		private DateRange GetScopeRange(TimeSpan a_logInterval, TimeSpan a_currentScope)
		{
			// Do not fill the last 96 readings; 
			long extension = -( a_logInterval.Ticks * 96 );
			
			// Runs from midnight one scope before today to now minus 96 intervals: a 15-minute
			// interval leaves out the last 24 hours, a 5-minute one the last 8 hours.
			return new DateRange( DateTime.Now.Date - a_currentScope, DateTime.Now.AddTicks(extension));
		}

		private int FillGaps(PWObject selectedSite, LoggingFunction lfSelected, TimeSpan a_currentScope)
		{
			// Returns 0 when nothing subscribes, the interval is invalid, or no gaps are recorded
			// for this function.
			if (!(SendGapRequest == null || !ValidLoggingFunctionInterval(lfSelected)))
			{
				GapFillConfig aGapConfig = AssignConfigData(selectedSite);
				// gapsRange is the object held in the loaded config's GapList, so a trailing gap
				// added to it is stored too when the config is saved.
				Gaps gapsRange = aGapConfig.SelectGapRange(lfSelected);
				if (gapsRange != null)
				{
					// create filling range
					DateRange dateScope = GetScopeRange(lfSelected.DataInterval, a_currentScope);
					// check if FinalDate  < FillDate  < Current 
					if (dateScope.Includes(lfSelected.DataFinish) && DateTime.Now - lfSelected.DataFinish > lfSelected.DataInterval)
						gapsRange.AddGap(lfSelected.DataFinish, DateTime.Now);

					// Before this, data missing since DataFinish was added as one gap if
					// DataFinish lies in the scope and is over one interval old; only gaps inside
					// the scope are sent.
					List<Gaps> gapsRangeList = new List<Gaps>();
					gapsRangeList.Add(gapsRange.GetGapsInScope(dateScope));
				
					GapsEventArgs aGapEvent = new GapsEventArgs(selectedSite, gapsRangeList);

					SendGapRequest(this, aGapEvent);
					aGapConfig.AddStatistics(DateTime.Today, aGapEvent.messagesSent);
					SaveConfig(aGapConfig);

					return aGapEvent.messagesSent;
				}
			}
			return 0;
		}

		private void SaveConfig(GapFillConfig gapConfig)
		{
			// Special configuration setting possible form Mobile RTUs.
			// For other RTUs LocalDatabase.SetConfigData(gapConfig) must be used.
			try
			{
				// Files ending in .virtual.setup.xml use the two-argument SetConfigData; any
				// exception is logged and not rethrown, so callers carry on.
				if (gapConfig.FileName.EndsWith(".virtual.setup.xml"))
				{
					m_LocalDatabase.SetConfigData(gapConfig, true);
				}
				else
				{
					m_LocalDatabase.SetConfigData(gapConfig);
				}
			}
			catch (Exception e)
			{
				CommonLib.ApplicationLog.Instance.Error(e);
			}
		}

       
		/// <summary>
		/// Searches SettingsList for an Equals match, then the parent, and so on up. An entry with
		/// zero Frequency counts as no settings and the search moves on; null is returned once the
		/// chain ends or Parent is not a PWObject.
		/// </summary>
		private AutoGapSettings FindParentInTheList(PWObject currentPWObject)
		{
			if (currentPWObject == null)
				return null;
			if (m_SettingsList == null)
				return null;

			foreach (AutoGapSettings item in m_SettingsList)
			{
				if (item == null)
					continue;

				if (currentPWObject.Equals(item.PwSettingsObject))
				{
					if (item.Frequency == TimeSpan.Zero) 
						break;
					return item;
				}
			}
			// scan upwards
			return FindParentInTheList(currentPWObject.Parent as PWObject);
		}

		#endregion

		#region Public Methods

		public void CheckGaps(PWObject a_PWObject)
		{
			// Non-derived sites scan every logging function child against their own config; a
			// logging function uses its parent's config; anything else is descended into child by
			// child.
			if (a_PWObject.IsSite() && !a_PWObject.IsDerivedSite)
			{
				// gap list should be created only for non-derived sites
				
				// this one returns the default object if the profile info does not exist
				GapFillConfig aGapInfo = AssignConfigData(a_PWObject);
	
				foreach (PWObject pwObjectSelection in a_PWObject.Children)
				{
					if (pwObjectSelection.IsLoggingFunction())
					{
						LoggingFunction lfObject = m_LocalDatabase.GetLoggedData(pwObjectSelection);
						CheckGaps(lfObject, aGapInfo );
					}
				}
			}
			else
			{
				// we might have LF in the list
				if (a_PWObject.IsLoggingFunction())
				{
					GapFillConfig aGapInfo = AssignConfigData(a_PWObject.Parent as PWObject);
					LoggingFunction lfObject = m_LocalDatabase.GetLoggedData(a_PWObject);
					
					CheckGaps(lfObject, aGapInfo);
				}
				else // we might have not loggers but a site in the list 
				{
					if (a_PWObject.Children.Count > 0)
					{
						foreach (PWObject objectSelection in a_PWObject.Children)
						{
							CheckGaps(objectSelection);
						}
					}
				}
			}
		}


		public int FillGapsRequest(PWObject a_PWObject, List<AutoGapSettings> a_AutoGapSettingList, TimeSpan a_currentScope)
		{
			int messagesSent = 0;
			if (a_PWObject == null)
				return messagesSent;
			
			// it's a LoggingFunction
			if (a_PWObject.IsLoggingFunction())
			{
				// Gaps are rescanned before filling; a logging function whose parent has no phone
				// number sends nothing. Parent must not be null here.
				CheckGaps(a_PWObject);

				// if no parent site is found no SMS to send
				if (!string.IsNullOrEmpty(a_PWObject.Parent.PhoneNumber))
				{
					LoggingFunction lfSelected = m_LocalDatabase.GetLoggedData(a_PWObject);
					messagesSent = FillGaps(a_PWObject.Parent as PWObject, lfSelected, a_currentScope);
				}
			}
			else if (a_PWObject.Children.Count > 0) // it's a site
			{
				foreach (var pwNode in a_PWObject.Children.ToArray())
				{
					// Children with their own list entry are skipped because they are processed as
					// their own item, so nothing is sent twice.
					if (!HasOwnSettings(pwNode, a_AutoGapSettingList))
						messagesSent += FillGapsRequest(pwNode, a_AutoGapSettingList, a_currentScope);
				}
			}

			return messagesSent;
		}

		/// <summary>
		/// Will check up all LoggingFunctions in the list 
		/// </summary>
		/// <param name="a_AutoGapSettingList">list of LoggingFunctions or Sites</param>
		public int FillGapsRequest(List<AutoGapSettings> a_AutoGapSettingList)
		{
			int messagesSent = 0;

			a_AutoGapSettingList.ForEach(p =>
			{
				messagesSent += FillGapsRequest(p.PwSettingsObject, a_AutoGapSettingList, p.Scope);
			});

			return messagesSent;
		}

		public void FillGapsRequest(object state)
		{
			// Callback shape matching WaitCallback; state must be a GapFillCallback. After
			// filling, StartingTime moves to the last fill and, for inherited settings, is copied
			// to the ancestor entry.
			GapFillCallback objCallBack = state as GapFillCallback;

			if (objCallBack.AssignedAutoGapSetting.PwSettingsObject != null)
			{
				FillGapsRequest(objCallBack.AssignedAutoGapSetting.PwSettingsObject, m_SettingsList, objCallBack.AssignedAutoGapSetting.Scope);
				objCallBack.AssignedAutoGapSetting.SetLastAutoGapDate(true);
				SetParentLastAutoGapDate(objCallBack.AssignedAutoGapSetting); // Set parent setting to the last gapfill event
			}
			// Set even when the setting has no object, so a waiting thread is released.
			objCallBack.SendingCompleted.Set();
		}

		public GapFillConfig AssignConfigData(PWObject a_PWObject)
		{
			GapFillConfig objGapInfo = m_LocalDatabase.GetConfigData(a_PWObject, typeof(GapFillConfig)) as GapFillConfig;
			// Without a stored config, a new empty one named after the object is returned; it is
			// stored only when SaveConfig runs.
			if (objGapInfo == null)
				objGapInfo = new GapFillConfig(a_PWObject.Name);
			return objGapInfo;
		}

		public bool GetParentSettings(AutoGapSettings objSettings)
		{
			// A nonzero Frequency means own settings. Otherwise Frequency, StartingTime and Scope
			// come from the nearest ancestor entry with nonzero Frequency; false means none exists
			// and nothing changes.
			if (objSettings.Frequency!= TimeSpan.Zero)
				return true;
			
			AutoGapSettings ownerSettings = null;

			if (objSettings.PwSettingsObject != null)
			{
				ownerSettings = FindParentInTheList(objSettings.PwSettingsObject.Parent as PWObject);
			}
			if (ownerSettings != null)
			{
				objSettings.Frequency = ownerSettings.Frequency;
				objSettings.StartingTime = ownerSettings.StartingTime;
				objSettings.Scope = ownerSettings.Scope;
				return true;
			}
			return false;
		}

		public bool SetParentLastAutoGapDate(AutoGapSettings objSettings)
		{
			// Only inherited settings propagate their StartingTime to the ancestor entry; false is
			// returned only when no ancestor entry is found.
			if (!objSettings.ParentSettings)
				return true;

			AutoGapSettings groupSetting = FindParentInTheList(objSettings.PwSettingsObject.Parent as PWObject);
			if (groupSetting != null)
			{
				groupSetting.StartingTime = objSettings.StartingTime;
				return true;
			}
			return false;
		}

		public void UpdateLoggerList(IEnumerable<string> iEnumerable)
		{
			AllowedLoggerFamilies.AddRange(iEnumerable);
		}
		
		#endregion
		public bool ValidLoggingFunction(PWObject pwobjLoggingFunction)
		{
			return pwobjLoggingFunction.IsLoggingFunction() && ValidLoggingFunctionInterval(LocalDatabase.GetLoggedData(pwobjLoggingFunction));
		}
	}
}
