using System;
using System.Drawing;
using System.Windows.Forms;
using DalleRex.CommonData;

namespace DalleRex.DataBaseLibrary
{
	/// <summary>
	/// Lets the user pick one of the sites of a logger family in a database.
	/// </summary>
	public class LoadSiteFrm : Form
	{
		//----------------------------------------------------------------
		private string m_sLoggerFamily;
		private ListBox m_lstSites = new ListBox();

		//----------------------------------------------------------------
		public LoadSiteFrm(string a_sLoggerFamily)
		{
			m_sLoggerFamily = a_sLoggerFamily;
			Text = a_sLoggerFamily;
			ClientSize = new Size(320, 360);
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			FlowLayoutPanel pnlButtons = new FlowLayoutPanel();
			pnlButtons.Dock = DockStyle.Bottom;
			pnlButtons.FlowDirection = FlowDirection.RightToLeft;
			pnlButtons.Height = 36;
			Button btnCancel = new Button();
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			Button btnOK = new Button();
			btnOK.Text = "OK";
			btnOK.DialogResult = DialogResult.OK;
			pnlButtons.Controls.Add(btnCancel);
			pnlButtons.Controls.Add(btnOK);
			m_lstSites.Dock = DockStyle.Fill;
			m_lstSites.IntegralHeight = false;
			m_lstSites.DoubleClick += delegate
			{
				if (m_lstSites.SelectedItem != null)
				{
					DialogResult = DialogResult.OK;
				}
			};
			Controls.Add(m_lstSites);
			Controls.Add(pnlButtons);
			AcceptButton = btnOK;
			CancelButton = btnCancel;
		}

		//----------------------------------------------------------------
		/// <summary>
		/// Shows the family's sites of the database in the folder, the named site selected; true when the user picked
		/// one, whose name is then put in the name.
		/// </summary>
		public bool GetSite(ref string a_sSiteName, string a_sDataBaseLocation)
		{
			m_lstSites.Items.Clear();
			foreach (PWObject objSite in new DataBase(a_sDataBaseLocation).Manager.LookUpFamilySites(m_sLoggerFamily))
			{
				m_lstSites.Items.Add(objSite.Name);
			}
			m_lstSites.SelectedItem = a_sSiteName;
			if (ShowDialog() != DialogResult.OK || m_lstSites.SelectedItem == null)
			{
				return false;
			}
			a_sSiteName = (string)m_lstSites.SelectedItem;
			return true;
		}
	}
}
