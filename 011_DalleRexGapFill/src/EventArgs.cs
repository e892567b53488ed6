/*
 * Event argument classes carrying a boolean flag, one AutoGapSettings item, or a list of them;
 * each constructor stores its argument unchanged in a public field.
 */
using System;
using System.Collections.Generic;
using DalleRex.CommonData;

namespace DalleRex.GapFill
{
	public class BooleanEventArgs : EventArgs
	{
		public bool Set;

		public BooleanEventArgs(bool a_Boolean)
		{
			Set = a_Boolean;
		}
	}

	public class AutoGapSettingsEventArgs : EventArgs
	{
		public AutoGapSettings Settings;

		public AutoGapSettingsEventArgs(AutoGapSettings a_Settings)
		{
			Settings = a_Settings;
		}
	}

	public class AutoGapSettingsListEventArgs : EventArgs
	{
		public List<AutoGapSettings> Settings;

		public AutoGapSettingsListEventArgs(List<AutoGapSettings> a_Settings)
		{
			Settings = a_Settings;
		}
	}
}
