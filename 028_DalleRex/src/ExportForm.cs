/*
 * Builds a modal export dialog that lists only the plug-in file formats that support export, takes
 * an output folder and opens the chosen format's advanced options through the main form. After the
 * dialog returns OK, the caller reads FileFormat and OutputPath. An OK close is refused while no
 * format is selected or the folder does not exist.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.PlugIn;

namespace DalleRex
{
	/// <summary>
	/// The export dialog: the formats that export, the advanced options of the chosen one, and the output folder.
	/// </summary>
	public class ExportForm : Form
	{
		//----------------------------------------------------------------
		private AppMainForm m_objMainForm;
		private ListBox m_objFormats = new ListBox();
		private TextBox m_objFolder = new TextBox();
		private Button m_objAdvanced = new Button();

		//----------------------------------------------------------------
		public ExportForm(AppMainForm a_objMainForm, PWObject a_objObject)
		{
			m_objMainForm = a_objMainForm;
			Text = "Export " + a_objObject.Name;
			Size = new Size(480, 360);
			FormBorderStyle = FormBorderStyle.FixedDialog;

			m_objFormats.Dock = DockStyle.Fill;
			m_objFormats.FormattingEnabled = true;
			// Shows each format by its DisplayName rather than by ToString; the Format event is
			// raised only because FormattingEnabled is set.
			m_objFormats.Format += delegate(object sender, ListControlConvertEventArgs e) { e.Value = ((IPlugInFileFormat)e.ListItem).DisplayName; };
			foreach (IPlugInFileFormat objFormat in a_objMainForm.FileFormats)
			{
				if (objFormat.ExportSupport)
				{
					m_objFormats.Items.Add(objFormat);
				}
			}
			// The Advanced button follows the selection and stays disabled when nothing is
			// selected or the format has no advanced options.
			m_objFormats.SelectedIndexChanged += delegate { m_objAdvanced.Enabled = FileFormat != null && FileFormat.EnableAdvancedExportOptions; };

			Panel objBottom = new Panel();
			objBottom.Dock = DockStyle.Bottom;
			objBottom.Height = 70;
			Label objFolderLabel = new Label();
			objFolderLabel.Text = "Folder:";
			objFolderLabel.SetBounds(8, 10, 50, 20);
			m_objFolder.SetBounds(60, 8, 300, 20);
			// Starts at the user's documents folder.
			m_objFolder.Text = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			Button objBrowse = new Button();
			objBrowse.Text = "Browse...";
			objBrowse.SetBounds(370, 6, 90, 24);
			objBrowse.Click += delegate
			{
				using (FolderBrowserDialog objDialog = new FolderBrowserDialog())
				{
					objDialog.SelectedPath = m_objFolder.Text;
					if (objDialog.ShowDialog(this) == DialogResult.OK)
					{
						m_objFolder.Text = objDialog.SelectedPath;
					}
				}
			};
			m_objAdvanced.Text = "Advanced...";
			m_objAdvanced.Enabled = false;
			m_objAdvanced.SetBounds(8, 38, 100, 24);
			// FileFormat is not null here, because the button is enabled only while a format is
			// selected.
			m_objAdvanced.Click += delegate { m_objMainForm.ShowAdvancedExportOptions(this, FileFormat); };
			Button objOK = new Button();
			objOK.Text = "Export";
			// The button closes the dialog with OK, and OnFormClosing then checks the input.
			objOK.DialogResult = DialogResult.OK;
			objOK.SetBounds(280, 38, 85, 24);
			Button objCancel = new Button();
			objCancel.Text = "Cancel";
			objCancel.DialogResult = DialogResult.Cancel;
			objCancel.SetBounds(375, 38, 85, 24);
			objBottom.Controls.AddRange(new Control[] { objFolderLabel, m_objFolder, objBrowse, m_objAdvanced, objOK, objCancel });
			// The list is added before the bottom panel, so the panel keeps its 70 pixels and the
			// list fills the rest.
			Controls.Add(m_objFormats);
			Controls.Add(objBottom);
			AcceptButton = objOK;
			CancelButton = objCancel;
			// Selecting the first format fires SelectedIndexChanged, which sets Advanced's state;
			// with no export formats the list stays empty.
			if (m_objFormats.Items.Count > 0)
			{
				m_objFormats.SelectedIndex = 0;
			}
		}

		//----------------------------------------------------------------
		public IPlugInFileFormat FileFormat
		{
			get { return m_objFormats.SelectedItem as IPlugInFileFormat; }
		}

		//----------------------------------------------------------------
		public string OutputPath
		{
			get { return m_objFolder.Text; }
		}

		//----------------------------------------------------------------
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Only an OK close is checked; setting Cancel keeps the dialog open so the user can
			// correct the choice.
			if (DialogResult == DialogResult.OK && (FileFormat == null || !System.IO.Directory.Exists(OutputPath)))
			{
				MessageBox.Show(this, "Choose a format and an existing folder.", Text);
				e.Cancel = true;
			}
			base.OnFormClosing(e);
		}
	}
}
