using System;
using System.Windows.Forms;

namespace Valmebex.CommonStuff
{
	/// <summary>
	/// A list view that raises Selected when a row becomes selected, and when the list is entered with a row
	/// selected (so that the row counts as chosen again when the user comes back to the list).
	/// </summary>
	public class ValmebexListView : ListView
	{
		//----------------------------------------------------------------
		public delegate void SelectedDelegate(object sender, EventArgs e);

		/// <summary>Raised when a row becomes selected, or the list is entered with a row selected.</summary>
		public event SelectedDelegate Selected;

		//----------------------------------------------------------------
		protected override void OnItemSelectionChanged(ListViewItemSelectionChangedEventArgs e)
		{
			base.OnItemSelectionChanged(e);
			if (e.IsSelected)
			{
				OnSelected();
			}
		}

		//----------------------------------------------------------------
		protected override void OnEnter(EventArgs e)
		{
			base.OnEnter(e);
			if (SelectedItems.Count > 0)
			{
				OnSelected();
			}
		}

		//----------------------------------------------------------------
		protected virtual void OnSelected()
		{
			if (Selected != null)
			{
				Selected(this, EventArgs.Empty);
			}
		}
	}
}
