using System;
using System.Windows.Forms;

namespace Valmebex.CommonStuff
{
	/// <summary>
	/// A label that ends text too long for it with an ellipsis and shows the whole text as a tool tip.
	/// </summary>
	public class ValmebexLabel : Label
	{
		//----------------------------------------------------------------
		public ValmebexLabel()
		{
			AutoEllipsis = true;
		}
	}
}
