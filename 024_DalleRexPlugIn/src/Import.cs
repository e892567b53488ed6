using System;
using System.Windows.Forms;

namespace DalleRex.PlugIn
{
	/// <summary>
	/// One entry of the host's import dialog, answered by a plug-in to "getimportnativeinfo".
	/// </summary>
	public class FileSelectInfo
	{
		//----------------------------------------------------------------
		private string m_sTag;
		private string m_sDescription;
		private string m_sFilter;

		//----------------------------------------------------------------
		public FileSelectInfo(string a_sTag, string a_sDescription, string a_sFilter)
		{
			m_sTag = a_sTag;
			m_sDescription = a_sDescription;
			m_sFilter = a_sFilter;
		}

		//----------------------------------------------------------------
		public string Tag { get { return m_sTag; } }
		public string Description { get { return m_sDescription; } }
		public string Filter { get { return m_sFilter; } }

		//----------------------------------------------------------------
		public override string ToString()
		{
			return m_sDescription;
		}
	}

	/// <summary>
	/// The argument of "importfile": the files the user picked, the entry they were picked for, and the progress bar.
	/// </summary>
	public class ImportNativeArg
	{
		public PWProgressBar UI;
		public string FileSelectInfoTag;
		public string[] Files;
	}

	/// <summary>
	/// The host's progress bar, handed to a plug-in's long work.
	/// </summary>
	public class PWProgressBar
	{
		//----------------------------------------------------------------
		private ProgressBar m_objBar;
		private bool m_bAborted;

		//----------------------------------------------------------------
		public PWProgressBar(ProgressBar a_objBar)
		{
			m_objBar = a_objBar;
		}

		//----------------------------------------------------------------
		public bool CursorBusy
		{
			set { Cursor.Current = value ? Cursors.WaitCursor : Cursors.Default; }
		}

		//----------------------------------------------------------------
		public int Progress
		{
			set { m_objBar.Value = Math.Max(m_objBar.Minimum, Math.Min(m_objBar.Maximum, value)); }
		}

		//----------------------------------------------------------------
		public bool HasAborted
		{
			get { return m_bAborted; }
		}

		//----------------------------------------------------------------
		/// <summary>Stops the work at the next Service.</summary>
		public void Abort()
		{
			m_bAborted = true;
		}

		//----------------------------------------------------------------
		/// <summary>Lets the window repaint and take the user's input during the work.</summary>
		public void Service()
		{
			Application.DoEvents();
		}
	}
}
