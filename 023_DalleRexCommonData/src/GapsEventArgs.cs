using System;
using System.Collections.Generic;

namespace DalleRex.CommonData
{
	/// <summary>
	/// A request to fill the gaps of a site: its gaps per logging function. The logger plug-in that sends the
	/// requests fills in how many messages it sent and whether all went.
	/// </summary>
	public class GapsEventArgs : EventArgs
	{
		//----------------------------------------------------------------
		public PWObject sitePWObject;
		public List<Gaps> gapList;
		public int messagesSent;
		public bool allMessagesSent;

		//----------------------------------------------------------------
		public GapsEventArgs(PWObject a_objSite, List<Gaps> a_objGapList)
		{
			sitePWObject = a_objSite;
			gapList = a_objGapList;
		}
	}

	public delegate void GapsEventHandler(object sender, GapsEventArgs e);
}
