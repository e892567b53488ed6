using System;

namespace DalleRex.CommonData
{
	/// <summary>
	/// Numbers the program uses in more than one place.
	/// </summary>
	public static class Constants
	{
		//----------------------------------------------------------------
		public const int seconds_in_day = 24 * 60 * 60;
	}
}
