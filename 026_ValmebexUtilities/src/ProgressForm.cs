using System;
using System.Drawing;
using System.Windows.Forms;

namespace Valmebex.Utilities
{
	/// <summary>
	/// The progress of a long job run by another thread: a title, the step in hand and a bar of MaxItems steps.
	/// Increment and CloseEx may be called from any thread, also before the form is shown (it then closes as soon as
	/// it opens). Cancel (offered once AllowCancel is set) raises evtCancel.
	/// </summary>
	public class ProgressForm : Form
	{
		//----------------------------------------------------------------
		public delegate void Cancel();

		/// <summary>Raised when the user presses Cancel.</summary>
		public event Cancel evtCancel;

		//----------------------------------------------------------------
		private Label m_lblTitle = new Label();
		private Label m_lblSubTitle = new Label();
		private Label m_lblMessage = new Label();
		private ProgressBar m_objBar = new ProgressBar();
		private Button m_btnCancel = new Button();
		private readonly object m_objLock = new object();
		private int m_nDone;
		private int m_nMaxItems = 1;
		private string m_sMessage = "";
		private bool m_bCloseRequested;

		//----------------------------------------------------------------
		public ProgressForm()
		{
			Text = Application.ProductName;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			ControlBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(400, 150);
			m_lblTitle.SetBounds(12, 10, 376, 20);
			m_lblTitle.Font = new Font(Font, FontStyle.Bold);
			m_lblSubTitle.SetBounds(12, 32, 376, 18);
			m_lblMessage.SetBounds(12, 52, 376, 18);
			m_objBar.SetBounds(12, 76, 376, 22);
			m_btnCancel.SetBounds(313, 112, 75, 26);
			m_btnCancel.Text = "Cancel";
			m_btnCancel.Enabled = false;
			m_btnCancel.Click += delegate
			{
				if (evtCancel != null)
				{
					evtCancel();
				}
			};
			Controls.AddRange(new Control[] { m_lblTitle, m_lblSubTitle, m_lblMessage, m_objBar, m_btnCancel });
		}

		//----------------------------------------------------------------
		public string Title
		{
			get { return m_lblTitle.Text; }
			set { m_lblTitle.Text = value; Text = value; }
		}

		//----------------------------------------------------------------
		/// <summary>Whether the line with the step count ("3 / 12") is shown.</summary>
		public bool SubTitleOnOff
		{
			get { return m_lblSubTitle.Visible; }
			set { m_lblSubTitle.Visible = value; }
		}

		//----------------------------------------------------------------
		public int MaxItems
		{
			get { return m_nMaxItems; }
			set
			{
				lock (m_objLock)
				{
					m_nMaxItems = Math.Max(value, 1);
				}
				UpdateDisplay();
			}
		}

		//----------------------------------------------------------------
		public bool AllowCancel
		{
			get { return m_btnCancel.Enabled; }
			set { m_btnCancel.Enabled = value; }
		}

		//----------------------------------------------------------------
		/// <summary>One more step done; the message says what is being done.</summary>
		public void Increment(string a_sMessage)
		{
			lock (m_objLock)
			{
				m_nDone++;
				m_sMessage = a_sMessage ?? "";
			}
			UpdateDisplay();
		}

		//----------------------------------------------------------------
		/// <summary>Closes the form, from any thread; a form not yet shown closes as it opens.</summary>
		public void CloseEx()
		{
			lock (m_objLock)
			{
				m_bCloseRequested = true;
			}
			if (IsHandleCreated)
			{
				BeginInvoke(new MethodInvoker(CloseIfRequested));
			}
		}

		//----------------------------------------------------------------
		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			UpdateDisplay();
			CloseIfRequested();
		}

		//----------------------------------------------------------------
		private void CloseIfRequested()
		{
			if (m_bCloseRequested && Visible)
			{
				Close();
			}
		}

		//----------------------------------------------------------------
		private void UpdateDisplay()
		{
			if (!IsHandleCreated)
			{
				return;
			}
			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(UpdateDisplay));
				return;
			}
			lock (m_objLock)
			{
				m_objBar.Maximum = m_nMaxItems;
				m_objBar.Value = Math.Min(m_nDone, m_nMaxItems);
				m_lblSubTitle.Text = string.Format("{0} / {1}", Math.Min(m_nDone, m_nMaxItems), m_nMaxItems);
				m_lblMessage.Text = m_sMessage;
			}
		}
	}
}
