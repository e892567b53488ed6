using System;

namespace DalleRex.CommonData
{
	/// <summary>
	/// The kind of a node of the object tree. The parts name some kinds in more than one way: those names are aliases
	/// of one value.
	/// </summary>
	public enum ObjectType
	{
		Root = 0,
		PWNetwork,
		Folder,
		AreaContainer,
		Area,
		SiteContainer,
		Site,
		Logger,
		Channel,
		LoggingFunction,
		EventData,
		AlarmData,
		AlarmChannel,
		Housing,
		Phase,
		Measuring_Point,
		Instrument,
		Communication,
		EventLogging,
		LowFlowClamp,
		Alarm,
		UserData,
		Submain,
		Front,
		Group,
		SubGroup,
		Customer,
		BillingCycle,
		DerivedSite,
		OutputPort,

		SITE = Site,
		Event = EventData,
		ePWObject_LoggingFunction = LoggingFunction,
		/// <summary>The graph plug-in's name for a node holding logged data.</summary>
		Meter = LoggingFunction,
		ePWObject_DerivedSite = DerivedSite,
		ePWObject_OutputPort = OutputPort,
		FLOW = LoggingFunction,
		// The derived-site editor names two levels of the tree in four ways: a group of sites (a hydraulics site, a
		// customer, a town) and a site in it (a hydraulics device, a billing cycle, a room), which holds logging
		// functions. Either can hold a derived site.
		ePWObject_HydraulicsSite = Group,
		GROUP = Group,
		CUSTOMER = Group,
		eTown = Group,
		ePWObject_HydraulicsDevice = Site,
		SUBGROUP = Site,
		BILLINGCYCLE = Site,
		eRoom = Site,
	}
}
