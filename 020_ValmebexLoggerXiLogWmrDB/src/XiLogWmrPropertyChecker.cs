using System;

namespace Valmebex.Logger.XiLog.Wmr.DB
{
	/// <summary>
	/// Often for one property a number of functions have to be set,
	/// however getting all the functions correct is a time consuming and annoying process
	/// </summary>
	public class XiLogWmrPropertyChecker
	{
		/// <summary>
		/// The function to send the channel configuration
		/// </summary>
		public static bool SendChannelConfigurationDigital(string [] a_arModProperties, string [] a_arChannelA, string [] a_arChannelB)
		{
			// The module property list is not checked for null, unlike the channel lists, so
			// callers must pass an array, even an empty one.
			foreach(string strName in a_arModProperties)
			{
				// Names are matched in lower case, so the caller's property names may use any
				// casing; a null entry would throw here.
				string strFind = strName.ToLower();
				switch(strFind)
				{
					case "sensortype":
					case "smsreportflag":
					case "flowtotalunits":
					case "flowrateunits":
					case "reporttype":
					case "minflowratewindow":
						// Returns on the first match, so the order of the lists does not matter
						// and only whether any listed name was changed.
						return true;
				}
			}
			// Channel lists may be null or empty, meaning no channel property changed.
			if(a_arChannelA != null && a_arChannelA.Length > 0)
			{
				foreach(string strName in a_arChannelA)
				{
					string strFind = strName.ToLower();
					switch(strFind)
					{
						// Both channels trigger the same settings, so a change on either channel
						// resends the whole channel configuration.
						case "flashfire":
						case "pir":
						case "frm":
							return true;
					}
				}
			}
			if(a_arChannelB != null && a_arChannelB.Length > 0)
			{
				foreach(string strName in a_arChannelB)
				{
					string strFind = strName.ToLower();
					switch(strFind)
					{
						case "flashfire":
						case "pir":
						case "frm":
							return true;
					}
				}
			}
			return false;
		}


		/// <summary>
		/// The function to send the messagetransmittime
		/// </summary>
		public static bool SendMessageTransmitTime(string [] a_arModProperties)
		{
			foreach(string strName in a_arModProperties)
			{
				string strFind = strName.ToLower();
				switch(strFind)
				{
					case "messagetransmittime":
					// Period and day are sent with the transmit time, so a change to either needs
					// the time block sent again.
					case "period":
					case "day":
						return true;
				}
			}
			return false;
		}


		/// <summary>
		/// The function to send the messagereceivetime
		/// </summary>
		public static bool SendMessageReceiveTime(string [] a_arModProperties)
		{
			foreach(string strName in a_arModProperties)
			{
				string strFind = strName.ToLower();
				switch(strFind)
				{
					// Enabling SMS receipt needs the receive time sent along with it.
					case "enablesmsreceipt":
					case "messagereceivetime":
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The function to send the event triggers
		/// </summary>
		public static bool SendEventTriggerDigital(string [] a_arModProperties)
		{
			foreach(string strName in a_arModProperties)
			{
				string strFind = strName.ToLower();
				switch(strFind)
				{
					// Each alarm's enable flag and its threshold go in the same block, so changing
					// either one needs the whole block.
					case "enablehighalarma":
					case "enablelowalarma":
					case "enablehighalarmb":
					case "enablelowalarmb":
					case "highalarma":
					case "lowalarma":
					case "highalarmb":
					case "lowalarmb":
						return true;
				}
			}
			return false;
		}


		/// <summary>
		/// The function to send the meter flow index
		/// </summary>
		public static bool SendFlowIndex(string [] a_arChanProperties)
		{
			if(a_arChanProperties != null && a_arChanProperties.Length > 0)
			{
				foreach(string strName in a_arChanProperties)
				{
					// Only this one name is checked; a null entry in the array would throw.
					if(strName.ToLower() == "meterflowindex"){ return true;}
				}
			}
			return false;
		}


		/// <summary>
		/// This functions checks if we have change a property related to basic operations
		/// </summary>
		public static bool SendBasicOperatingParameters(string [] a_arModProperties)
		{
			foreach(string strName in a_arModProperties)
			{
				string strFind = strName.ToLower();
				switch(strFind)
				{
					// Any one of these names changed means the whole basic parameter block is
					// sent.
					case "sitename":
					case "virtualsitename":
					case "meternumbera":
					case "meternumberb":
					case "hostnumber":
					case "alarmnumber":
					case "credit":
						return true;
				}
			}
			return false;
		}
	}
}
