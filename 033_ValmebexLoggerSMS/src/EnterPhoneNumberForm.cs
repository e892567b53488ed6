using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using DalleRex.CommonData;

namespace Valmebex.Logger.SMS
{
	/// <summary>
	/// Asks which SMS logger to work with: a new one, by the phone number of its modem, or one of the existing sites
	/// of its family.
	/// </summary>
	public class EnterPhoneNumberForm : Form
	{
		//----------------------------------------------------------------
		/// <summary>An existing site as the list shows it.</summary>
		public class SiteItem
		{
			//------------------------------------------------------------
			private PWObject m_objPWObject;

			//------------------------------------------------------------
			public SiteItem(PWObject a_objPWObject)
			{
				m_objPWObject = a_objPWObject;
			}

			//------------------------------------------------------------
			/// <summary>The site; null when none was chosen.</summary>
			public PWObject PWobject
			{
				get { return m_objPWObject; }
			}

			//------------------------------------------------------------
			public override string ToString()
			{
				return m_objPWObject == null ? "" : string.Format("{0} ({1})", m_objPWObject.Name, m_objPWObject.PhoneNumber);
			}
		}

		//----------------------------------------------------------------
		private RadioButton m_rbNew = new RadioButton();
		private RadioButton m_rbExisting = new RadioButton();
		private TextBox m_tbPhoneNumber = new TextBox();
		private ListBox m_lstSites = new ListBox();

		//----------------------------------------------------------------
		/// <param name="a_objOwner">the plug-in asking</param>
		/// <param name="a_objSites">the family's sites (PWObject)</param>
		/// <param name="a_iSelectedSite">the site selected at first, by its place in the list</param>
		public EnterPhoneNumberForm(object a_objOwner, ArrayList a_objSites, int a_iSelectedSite)
		{
			Text = "Logger";
			ClientSize = new Size(360, 320);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;

			m_rbNew.Text = "New logger, phone number:";
			m_rbNew.SetBounds(12, 12, 336, 20);
			m_rbNew.Checked = true;
			m_tbPhoneNumber.SetBounds(30, 36, 318, 20);
			m_rbExisting.Text = "Existing logger:";
			m_rbExisting.SetBounds(12, 66, 336, 20);
			m_lstSites.SetBounds(30, 90, 318, 180);
			m_lstSites.IntegralHeight = false;
			foreach (PWObject objSite in a_objSites)
			{
				m_lstSites.Items.Add(new SiteItem(objSite));
			}
			if (a_iSelectedSite >= 0 && a_iSelectedSite < m_lstSites.Items.Count)
			{
				m_lstSites.SelectedIndex = a_iSelectedSite;
			}
			m_rbExisting.Enabled = m_lstSites.Items.Count > 0;
			m_lstSites.SelectedIndexChanged += delegate { m_rbExisting.Checked = true; };
			m_tbPhoneNumber.TextChanged += delegate { m_rbNew.Checked = true; };

			Button btnOK = new Button();
			btnOK.Text = "OK";
			btnOK.SetBounds(192, 282, 75, 26);
			btnOK.Click += new EventHandler(OK_Click);
			Button btnCancel = new Button();
			btnCancel.Text = "Cancel";
			btnCancel.SetBounds(273, 282, 75, 26);
			btnCancel.DialogResult = DialogResult.Cancel;
			Controls.AddRange(new Control[] { m_rbNew, m_tbPhoneNumber, m_rbExisting, m_lstSites, btnOK, btnCancel });
			AcceptButton = btnOK;
			CancelButton = btnCancel;
		}

		//----------------------------------------------------------------
		/// <summary>Whether an existing site was chosen (Selected) rather than a new logger.</summary>
		public bool ExistingLogger
		{
			get { return m_rbExisting.Checked; }
		}

		//----------------------------------------------------------------
		/// <summary>The phone number of the new logger, or of the chosen site.</summary>
		public string PhoneNumber
		{
			get { return ExistingLogger ? (Selected.PWobject == null ? "" : Selected.PWobject.PhoneNumber) : m_tbPhoneNumber.Text.Trim(); }
		}

		//----------------------------------------------------------------
		/// <summary>The site chosen in the list (its PWobject is null when none is).</summary>
		public SiteItem Selected
		{
			get { return (m_lstSites.SelectedItem as SiteItem) ?? new SiteItem(null); }
		}

		//----------------------------------------------------------------
		private void OK_Click(object sender, EventArgs e)
		{
			// a new logger needs the number its commands are sent to
			if (!ExistingLogger && m_tbPhoneNumber.Text.Trim().Length == 0)
			{
				m_tbPhoneNumber.Focus();
				return;
			}
			DialogResult = DialogResult.OK;
		}
	}
}
