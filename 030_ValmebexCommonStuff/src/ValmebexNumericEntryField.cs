using System;
using System.Globalization;
using System.Windows.Forms;

namespace Valmebex.CommonStuff
{
	/// <summary>
	/// A text box for a number, which it gives as a double.
	/// </summary>
	public class ValmebexNumericEntryField : TextBox
	{
		//----------------------------------------------------------------
		/// <summary>The number in the text; 0 when the text is not a number.</summary>
		public double GetValue()
		{
			double dValue;
			return double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out dValue) ? dValue : 0.0;
		}
	}
}
