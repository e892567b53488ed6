using System;
using System.Collections.Generic;

namespace DalleRex.CommonData
{
	/// <summary>
	/// A request to fill the gaps of a site: the gaps of its logging functions; the plug-in of the site's logger family
	/// sends the requests and says how many it sent.
	/// </summary>
	public class GapsEventArgs : EventArgs
	{
		//----------------------------------------------------------------
		public PWObject sitePWObject;
		public List<Gaps> gapList;
		public int messagesSent;
		public bool allMessagesSent;

		//----------------------------------------------------------------
		public GapsEventArgs(PWObject a_objSite, List<Gaps> a_objGaps)
		{
			sitePWObject = a_objSite;
			gapList = a_objGaps;
		}
	}
}
