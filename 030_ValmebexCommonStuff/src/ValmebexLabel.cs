using System;
using System.Windows.Forms;

namespace Valmebex.CommonStuff
{
	/// <summary>
	/// A one-line label of fixed width: it is always tall enough for a line of its font, ends text too long for it
	/// with an ellipsis and shows the whole text as a tool tip.
	/// </summary>
	public class ValmebexLabel : Label
	{
		//----------------------------------------------------------------
		public ValmebexLabel()
		{
			AutoEllipsis = true;
		}

		//----------------------------------------------------------------
		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
		{
			base.SetBoundsCore(x, y, width, Math.Max(height, PreferredHeight), specified);
		}
	}
}
