using System;
using System.Collections.Generic;
using DalleRex.CommonData;

namespace DalleRex.GapFill
{
	/// <summary>
	///  Container for each AutoGap setting item.
	/// </summary>
	public class AutoGapSettings
	{
		#region Fields

		// The time interval between checking for gaps to be filled.
		private TimeSpan m_Frequency;

		// The first point from which the frequency is measured.
		private DateTime m_StartingTime;

		// The time interval from the current time back to which to fill gaps.  
		private TimeSpan m_Scope;

		// The Site or Logging Function with which these settings are associated.
		private PWObject m_pwSettingsObject;

		// If ParentSettings == true the setting was read from the LoggingFunction's parent Site.  
		private bool m_ParentSettings;

		// Indicates the state of the settings CheckBox. Needed to save the setting in GapFillExe.StopFillGaps() 
		private bool? m_Selected;

		#endregion

		#region Properties

		/// <summary>
		///  The first point from which the frequency is measured. Probable upload date
		/// </summary>
		public DateTime StartingTime
		{
			get { return m_StartingTime; }
			// Whole seconds are removed on every assignment, so 10:15:42 is stored as 10:15:00;
			// EqualsBaseSettings compares these truncated values.
			set { m_StartingTime = value.AddSeconds(-value.Second); }
		}

		/// <summary>
		///  The time interval between checking for gaps to be filled.
		/// </summary>
		public TimeSpan Frequency
		{
			get { return m_Frequency; }
			set { m_Frequency = value; }
		}

		/// <summary>
		///  The time interval from the current time back to which to fill gaps.
		/// </summary>
		public TimeSpan Scope
		{
			get { return m_Scope; }
			set { m_Scope = value; }
		}

		/// <summary>
		///  The Site or Logging Function with which these settings are associated.
		/// </summary>
		public PWObject PwSettingsObject
		{
			get { return m_pwSettingsObject; }
			set { m_pwSettingsObject = value; }
		}

		/// <summary>
		///  If ParentSettings == true the setting was read from the LoggingFunction's parent Site.
		/// </summary>
		public bool ParentSettings
		{
			get { return m_ParentSettings; }
			set { m_ParentSettings = value; }
		}

		/// <summary>
		///  Indicates the state of the settings CheckBox. Needed to save the setting in GapFillExe.StopFillGaps() 
		/// </summary>
		public bool? Selected
		{
			get { return m_Selected; }
			set { m_Selected = value; }
		}

		public bool IsHoursFrequency
		{
			// Anything shorter than one day counts as an hours frequency; exactly one day or more
			// is a daily frequency.
			get { return Frequency < TimeSpan.FromDays(1); }
		}
		#endregion

		#region public Methods

		/// <summary>
		/// Defaults: check daily, start now, look back three days, no object, and mark the values
		/// as inherited from the parent Site.
		/// </summary>
		public AutoGapSettings()
			: this(TimeSpan.FromDays(1), DateTime.Now, TimeSpan.FromDays(3), null, true)
		{

		}

		public AutoGapSettings(TimeSpan a_Frequency, DateTime a_StartingTime, TimeSpan a_Scope, PWObject a_pwSettingsObject, bool a_ParentSettings)
		{
			m_Frequency = a_Frequency;
			m_StartingTime = a_StartingTime;
			m_Scope = a_Scope;
			m_pwSettingsObject = a_pwSettingsObject;
			m_ParentSettings = a_ParentSettings;
			// Selected always starts as false regardless of the other arguments.
			m_Selected = false;
		}

		public void AssignTimeOnly(DateTime a_dtTime)
		{
			// Keeps the stored date and takes only the hour and minute from the argument; seconds
			// are forced to zero.
			m_StartingTime = new DateTime(StartingTime.Year, StartingTime.Month, StartingTime.Day, a_dtTime.Hour, a_dtTime.Minute, 0);
		}

		/// <summary>
		/// Determine if the timespan can be represented in hours.
		/// </summary>
		/// <param name="a_Frequency">The timespan to check.</param>
		/// <returns>True if hours.</returns>
		public static bool IsHours(TimeSpan a_Frequency)
		{
			return a_Frequency < TimeSpan.FromDays(1);
		}

		public AutoGapSettings Clone(bool a_ParentSettings)
		{
			// PwSettingsObject and Selected are not carried over, so the clone has no owner and
			// Selected is false.
			return  new AutoGapSettings { StartingTime = StartingTime, Scope = Scope, Frequency = Frequency, ParentSettings = a_ParentSettings };
		}

		public bool FindAndCopy(List<AutoGapSettings> list)
		{
			foreach (AutoGapSettings aSettingItem in list)
			{
				// PwSettingsObject must not be null here, or Equals throws; only the first match
				// is copied.
				if (PwSettingsObject.Equals(aSettingItem.PwSettingsObject))
				{
					Copy(aSettingItem);
					return true;
				}
			}
			return false;
		}

		public void Copy(AutoGapSettings settingItem)
		{
			m_Frequency = settingItem.Frequency;
			m_StartingTime = settingItem.StartingTime;
			m_Scope = settingItem.Scope;
			// PwSettingsObject is not copied, because it is the key used to find this item.
			m_Selected = settingItem.m_Selected;		// Retained setting
			m_ParentSettings = settingItem.m_ParentSettings;
		}

		public bool Find(List<AutoGapSettings> a_SettingsList)
		{
			foreach (AutoGapSettings aGapSetting in a_SettingsList)
			{
				if (PwSettingsObject.Equals(aGapSetting.PwSettingsObject))
				{
					return true;
				}
			}
			return false;
		}


		public bool EqualsBaseSettings(AutoGapSettings autoGapSettings)
		{
			// Only the schedule values are compared; the owner, ParentSettings and Selected are
			// ignored.
			return m_Frequency == autoGapSettings.Frequency &&
				   m_StartingTime == autoGapSettings.StartingTime &&
				   m_Scope == autoGapSettings.Scope;
		}

		/// <summary>
		/// Set Starting Date to be the last "upload"/fill gaps event. 
		/// If Minutes/Hours Frequency setting - Align the StartingTime to the failed event
		/// </summary>
		public void SetLastAutoGapDate(bool checkCurrent)
		{
			// If the scheduled time of day has not come yet, the run belongs to the previous
			// period. With a 1 day frequency at 08:00 and a start of 09:30, the date becomes
			// yesterday.
			DateTime aLastFillDate;

			// Start calculations from the FillGap moment onward
			if (DateTime.Now.TimeOfDay < StartingTime.TimeOfDay && checkCurrent)
				aLastFillDate = DateTime.Now.AddTicks(-Frequency.Ticks);
			else
				aLastFillDate = DateTime.Now;

			// The date assigned to be last SENT date.
			StartingTime = new DateTime(	aLastFillDate.Year, 
											aLastFillDate.Month, 
											aLastFillDate.Day, 
											StartingTime.Hour,
											StartingTime.Minute, 
											StartingTime.Second); 
			// Align StartingDate and time to the FillGap event time if the HOURS synchronization failed
			if (!IsHoursFrequency || (StartingTime.AddTicks(Frequency.Ticks) >= DateTime.Now))
				return;

			// Set the time to Invoker's appearance
			aLastFillDate = new DateTime(	  	aLastFillDate.Year, 
											   	aLastFillDate.Month, 
											   	aLastFillDate.Day, 
											   	StartingTime.Hour,
											   	StartingTime.Minute, 
											   	StartingTime.Second);
			// Add one frequency step
			aLastFillDate = aLastFillDate.AddTicks(Frequency.Ticks);

			// And correct it to show last Sent date
			StartingTime = new DateTime(StartingTime.Year, 
											StartingTime.Month, 
											StartingTime.Day,
											aLastFillDate.Hour,
											aLastFillDate.Minute,
											aLastFillDate.Second); 
		}
		
		/// <summary>
		/// Move the Starting Date one day forward, keeping its time of day.
		/// </summary>
		public void SetLastAutoGapDate()
		{
			// Adding one day keeps the time of day, so this moves 2:00 on one day to 2:00 on the
			// next.
			DateTime aLastFillDate = m_StartingTime.AddTicks(TimeSpan.FromDays(1).Ticks);
			 // The date assigned to be last SENT date. 
					  
			m_StartingTime = new DateTime(	  aLastFillDate.Year, 
											   aLastFillDate.Month, 
											   aLastFillDate.Day, 
											   m_StartingTime.Hour,
											   m_StartingTime.Minute, 
											   m_StartingTime.Second); 
		}

		#endregion

	}
}
