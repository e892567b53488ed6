using System;
using System.Windows.Forms;

namespace Valmebex.CommonStuff
{
	/// <summary>
	/// A list view that raises Selected when a row becomes selected (not when a row loses its selection).
	/// </summary>
	public class ValmebexListView : ListView
	{
		//----------------------------------------------------------------
		public delegate void SelectedDelegate(object sender, EventArgs e);

		/// <summary>Raised when a row becomes selected.</summary>
		public event SelectedDelegate Selected;

		//----------------------------------------------------------------
		protected override void OnItemSelectionChanged(ListViewItemSelectionChangedEventArgs e)
		{
			base.OnItemSelectionChanged(e);
			if (e.IsSelected && Selected != null)
			{
				Selected(this, EventArgs.Empty);
			}
		}
	}
}
