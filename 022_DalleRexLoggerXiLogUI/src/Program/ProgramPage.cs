using System;
using System.Drawing;
using System.Windows.Forms;

using Valmebex.Logger.XiLog.HW;
using Valmebex.Logger.XiLog.HW.Properties;

namespace DalleRex.Logger.XiLog.UI.Program
{
    /// <summary>
    /// Common part of the program pages: each page shows the values of the shared properties whenever it is shown
    /// (the program form hides and shows a page to have it read them again), and writes each edit straight back
    /// to them, where it counts as a change to download.
    /// </summary>
    public abstract class ProgramPage : UserControl, IProgram
    {
        protected const int ROW_HEIGHT = 26;
        protected const int LABEL_WIDTH = 150;

        private XiLogLoggerPlugIn.ConnectionMode m_enConnectionMode;
        private object m_objParentObject;
        private XiLogProperties m_objProperties;
        private XiLogLogger m_objLogger;
        private bool m_blnShowingValues;
        private int m_intNextRow = 8;

        protected ProgramPage(string a_strTextID)
        {
            Text = XiLogRes.GetResourceString(a_strTextID);
            Size = new Size(460, 420);
            AutoScroll = true;
            VisibleChanged += new EventHandler(ProgramPage_VisibleChanged);
        }

        #region IProgram Members

        public XiLogLoggerPlugIn.ConnectionMode ConnectionMode
        {
            get { return m_enConnectionMode; }
            set { m_enConnectionMode = value; }
        }

        public object ParentObject
        {
            get { return m_objParentObject; }
            set { m_objParentObject = value; }
        }

        public XiLogProperties Properties
        {
            get { return m_objProperties; }
            set { m_objProperties = value; }
        }

        public XiLogLogger Logger
        {
            get { return m_objLogger; }
            set { m_objLogger = value; }
        }

        #endregion IProgram Members

        /// <summary>
        /// Puts the page's values into its controls. Edits made while this runs are not written back.
        /// </summary>
        protected abstract void ShowValues();

        /// <summary>
        /// Writes an edit back, unless the page is only showing the values.
        /// </summary>
        protected void Edited(MethodInvoker a_objWrite)
        {
            if (m_blnShowingValues || m_objProperties == null)
            {
                return;
            }
            try
            {
                a_objWrite();
            }
            catch (Exception ex)
            {
                XiLogLoggerPlugIn.LogError(this, ex);
            }
        }

        private void ProgramPage_VisibleChanged(object sender, EventArgs e)
        {
            if (!Visible || m_objProperties == null)
            {
                return;
            }
            m_blnShowingValues = true;
            try
            {
                ShowValues();
            }
            catch (Exception ex)
            {
                XiLogLoggerPlugIn.LogError(this, ex);
            }
            finally
            {
                m_blnShowingValues = false;
            }
        }

        #region Layout

        /// <summary>
        /// Adds a labelled control on the next row of the page.
        /// </summary>
        protected T AddRow<T>(string a_strLabelID, T a_objControl) where T : Control
        {
            Label lbl = new Label();
            lbl.Text = XiLogRes.GetResourceString(a_strLabelID);
            lbl.SetBounds(8, m_intNextRow + 3, LABEL_WIDTH - 8, 18);
            a_objControl.Name = a_strLabelID;
            a_objControl.Location = new Point(LABEL_WIDTH, m_intNextRow);
            if (a_objControl is TextBox)
            {
                a_objControl.Width = 240;
            }
            if (a_objControl.Width > Width - LABEL_WIDTH - 16)
            {
                a_objControl.Width = Width - LABEL_WIDTH - 16;
            }
            Controls.Add(lbl);
            Controls.Add(a_objControl);
            m_intNextRow += Math.Max(ROW_HEIGHT, a_objControl.Height + 6);
            return a_objControl;
        }

        /// <summary>
        /// Adds a control across the page on the next row.
        /// </summary>
        protected T AddWide<T>(T a_objControl) where T : Control
        {
            a_objControl.Location = new Point(8, m_intNextRow);
            Controls.Add(a_objControl);
            m_intNextRow += Math.Max(ROW_HEIGHT, a_objControl.Height + 6);
            return a_objControl;
        }

        protected static TextBox NewTextBox(bool a_blnReadOnly)
        {
            TextBox tb = new TextBox();
            tb.ReadOnly = a_blnReadOnly;
            return tb;
        }

        protected static CheckBox NewCheckBox(string a_strTextID)
        {
            CheckBox cb = new CheckBox();
            cb.Text = XiLogRes.GetResourceString(a_strTextID);
            cb.Width = 260;
            return cb;
        }

        /// <summary>
        /// A picker of a time of day (hours and minutes).
        /// </summary>
        protected static DateTimePicker NewTimePicker()
        {
            DateTimePicker dtp = new DateTimePicker();
            dtp.Format = DateTimePickerFormat.Custom;
            dtp.CustomFormat = "HH:mm";
            dtp.ShowUpDown = true;
            dtp.Width = 80;
            return dtp;
        }

        protected static NumericUpDown NewNumber(decimal a_decMin, decimal a_decMax, int a_intDecimals)
        {
            NumericUpDown nud = new NumericUpDown();
            nud.Minimum = a_decMin;
            nud.Maximum = a_decMax;
            nud.DecimalPlaces = a_intDecimals;
            nud.Width = 100;
            return nud;
        }

        /// <summary>
        /// A value for a number box, kept inside its range.
        /// </summary>
        protected static decimal InRange(NumericUpDown a_nud, double a_dblValue)
        {
            decimal decValue = (decimal)a_dblValue;
            return Math.Min(a_nud.Maximum, Math.Max(a_nud.Minimum, decValue));
        }

        /// <summary>
        /// The time of day of a picker on the date of a time it replaces.
        /// </summary>
        protected static DateTime TimeOn(DateTime a_dtDate, DateTimePicker a_dtp)
        {
            return a_dtDate.Date + new TimeSpan(a_dtp.Value.Hour, a_dtp.Value.Minute, 0);
        }

        /// <summary>
        /// Sets a picker to the time of day of a time (pickers take only dates in their range).
        /// </summary>
        protected static void ShowTime(DateTimePicker a_dtp, DateTime a_dtTime)
        {
            a_dtp.Value = DateTime.Today + a_dtTime.TimeOfDay;
        }

        #endregion Layout
    }
}
