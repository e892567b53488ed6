using System;

namespace Valmebex.UILibrary
{
	/// <summary>
	/// An enum value as an item of a list or combo box (created in XAML with Value="{x:Static ...}"); it shows the
	/// value's name.
	/// </summary>
	public class EnumUIObject
	{
		//----------------------------------------------------------------
		/// <summary>The enum value.</summary>
		public object Value { get; set; }

		//----------------------------------------------------------------
		public override string ToString()
		{
			return Value == null ? "" : Value.ToString();
		}
	}
}
