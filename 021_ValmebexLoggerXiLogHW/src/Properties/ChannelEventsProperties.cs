/*
 * Keeps a channel's daily and windowed event trigger sets, which are saved to XML as strings under
 * "DailyEvents" and "WindowsEvents" and parsed back from them. The events count as dirty when
 * either set is dirty.
 */
using System.Xml;

using Valmebex.Logger.XiLog.HW.Utilities;

namespace Valmebex.Logger.XiLog.HW.Properties
{
	public class ChannelEventsProperties
	{
		private ChannelProperties	m_Channel;
		public ChannelEventsProperties(ChannelProperties channel)
		{
			this.m_Channel			= channel;
		}

		public ChannelProperties Channel
		{
			get
			{
				return this.m_Channel;
			}
		}

		public void LoadXml(XmlElement e, XmlDocument doc)
		{
			XmlHelper xml = new XmlHelper(doc);
			// Parses into the existing Triggers objects instead of replacing them, so references
			// already taken from DailyEvents or WindowedEvents stay valid.
			this.m_DailyEventAlarmTriggers.Parse(xml.GetItemString(e, "DailyEvents"));
			this.m_WindowedEventAlarmTriggers.Parse(xml.GetItemString(e, "WindowsEvents"));
		}

		public void SaveXml(XmlElement e, XmlDocument doc)
		{
			XmlHelper xml = new XmlHelper(doc);
			xml.SaveItem(e, "DailyEvents", this.DailyEvents.ToString());
			xml.SaveItem(e, "WindowsEvents", this.WindowedEvents.ToString());
		}

		public Triggers	DailyEvents
		{
			get
			{
				return m_DailyEventAlarmTriggers;
			}
		}
		
		public Triggers	WindowedEvents
		{
			get
			{
				return m_WindowedEventAlarmTriggers;
			}
		}

		internal bool	IsDirty
		{
			get
			{
				return this.DailyEvents.IsDirty || this.WindowedEvents.IsDirty;
			}
		}

		#region Private Properties
		private Triggers	m_WindowedEventAlarmTriggers	= new Triggers();
		private Triggers	m_DailyEventAlarmTriggers		= new Triggers();
		#endregion
	}
}
