/*
 * A plug-in window with two actions. Each action connects to the logger for one call and
 * disconnects in finally, whether the call succeeds, fails or throws. Power On sends the signal
 * test with the delay, interval and count from the spin boxes, then shows when the modem comes on
 * and when the test ends. Result asks the logger for the signal test result and shows it in per
 * cent. Errors go to the status label and the plug-in's error log.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Valmebex.Logger.XiLog.HW;
using DalleRex.PlugIn;

namespace DalleRex.Logger.XiLog.UI
{
    /// <summary>
    /// Powers the modem of a logger on the cable for a while: the logger starts a signal test, which switches the
    /// modem on after the initial delay and keeps it on while it takes its samples. The result (the average strength
    /// of the signal the modem registered, in per cent) is read back afterwards.
    /// </summary>
    public class ModemPower : Form, IPlugInForm
    {
        private XiLogLoggerPlugIn m_objSourcePlugIn;
        private XiLogLogger m_objLogger;
        private NumericUpDown m_nudInitialDelay = new NumericUpDown();
        private NumericUpDown m_nudSampleInterval = new NumericUpDown();
        private NumericUpDown m_nudSamples = new NumericUpDown();
        private Button m_btnPowerOn = new Button();
        private Button m_btnResult = new Button();
        private Label m_lblStatus = new Label();

        public ModemPower(XiLogLoggerPlugIn a_objSrcPI, XiLogLogger a_objLogger)
        {
            m_objSourcePlugIn = a_objSrcPI;
            m_objLogger = a_objLogger;
            Text = XiLogRes.GetResourceString("srXiLogLogger") + " - " + XiLogRes.GetResourceString("srModemPower");
            ClientSize = new Size(380, 210);

            // the logger takes no initial delay below 30 seconds
            AddRow(0, "srInitialDelaySeconds", m_nudInitialDelay, 30, 3600, 60);
            AddRow(1, "srSampleIntervalSeconds", m_nudSampleInterval, 1, 3600, 10);
            AddRow(2, "srSamples", m_nudSamples, 1, 100, 6);
            m_btnPowerOn.Text = XiLogRes.GetResourceString("srPowerOn");
            m_btnPowerOn.SetBounds(12, 96, 170, 26);
            m_btnPowerOn.Click += new EventHandler(m_btnPowerOn_Click);
            m_btnResult.Text = XiLogRes.GetResourceString("srSigTestResult");
            m_btnResult.SetBounds(198, 96, 170, 26);
            m_btnResult.Click += new EventHandler(m_btnResult_Click);
            m_lblStatus.SetBounds(12, 132, 356, 66);
            Controls.AddRange(new Control[] { m_btnPowerOn, m_btnResult, m_lblStatus });
        }

        private void AddRow(int a_intRow, string a_strLabelID, NumericUpDown a_nud, int a_intMin, int a_intMax, int a_intValue)
        {
            Label lbl = new Label();
            lbl.Text = XiLogRes.GetResourceString(a_strLabelID);
            // Rows are 26 pixels apart, and each label sits 3 pixels below its box's top: row 2
            // puts the label at 15 + 52 = 67 and the box at 64.
            lbl.SetBounds(12, 15 + a_intRow * 26, 220, 18);
            a_nud.Minimum = a_intMin;
            a_nud.Maximum = a_intMax;
            // Range first, because NumericUpDown rejects a Value outside Minimum and Maximum.
            a_nud.Value = a_intValue;
            a_nud.SetBounds(240, 12 + a_intRow * 26, 80, 20);
            Controls.Add(lbl);
            Controls.Add(a_nud);
        }

        private void m_btnPowerOn_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // A failed connect returns here, but the finally block still calls Disconnect.
                if (!XiLogLoggerPlugIn.Connect(m_objLogger, this))
                {
                    return;
                }
                // Spin box values are decimals; with the defaults this asks for a 60 s delay and 6
                // samples 10 s apart.
                TimeSpan tsInitialDelay = TimeSpan.FromSeconds((double)m_nudInitialDelay.Value);
                TimeSpan tsSampleInterval = TimeSpan.FromSeconds((double)m_nudSampleInterval.Value);
                int intSamples = (int)m_nudSamples.Value;
                TimeSpan tsTotal = TimeSpan.Zero;
                // tsTotal starts at zero and is read only after the call, as the time from now to
                // the end of the test.
                if (m_objLogger.SignalTest(ref tsInitialDelay, ref tsSampleInterval, ref intSamples, ref tsTotal))
                {
                    // the logger may have changed the test to what it can do
                    DateTime dtNow = DateTime.Now;
                    // Shows clock times from now: with a 60 s delay at 10:00:00 the modem comes on
                    // at 10:01:00, and the end is now plus tsTotal; the count shown is the value
                    // after the call.
                    m_lblStatus.Text = string.Format(XiLogRes.GetResourceString("srModemPowerOn"),
                        (dtNow + tsInitialDelay).ToString("HH:mm:ss"), (dtNow + tsTotal).ToString("HH:mm:ss"), intSamples);
                }
                else
                {
                    m_lblStatus.Text = XiLogRes.GetResourceString("srFailedToSend");
                }
            }
            catch (Exception ex)
            {
                m_lblStatus.Text = ex.Message;
                XiLogLoggerPlugIn.LogError(this, ex);
            }
            finally
            {
                XiLogLoggerPlugIn.Disconnect(m_objLogger);
                Cursor.Current = Cursors.Default;
            }
        }

        private void m_btnResult_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // Unlike Power On, a failed connect just leaves the status label unchanged.
                if (XiLogLoggerPlugIn.Connect(m_objLogger, this))
                {
                    // The result is shown as returned, followed by a percent sign, so 72 ends the
                    // text with "72%".
                    m_lblStatus.Text = string.Format("{0}: {1}%", XiLogRes.GetResourceString("srSigTestResult"), m_objLogger.RequestSignalTestResults());
                }
            }
            catch (Exception ex)
            {
                m_lblStatus.Text = ex.Message;
                XiLogLoggerPlugIn.LogError(this, ex);
            }
            finally
            {
                XiLogLoggerPlugIn.Disconnect(m_objLogger);
                Cursor.Current = Cursors.Default;
            }
        }

        #region IPlugInForm Members

        /// <summary>
        /// Nothing to apply: the form has no plug-in properties.
        /// </summary>
        void IPlugInForm.ApplyProperties(object sender, PlugInPropertiesEventArgs e)
        {
        }

        IPlugBI IPlugInForm.SourcePlugIn
        {
            get { return m_objSourcePlugIn; }
        }

        bool IPlugInForm.CloseAfterCreate
        {
            get { return false; }
        }

        /// <summary>
        /// Null for the status bar panels, toolbars and property pages, because the form adds none
        /// of them.
        /// </summary>
        PWStatusBarPanel[] IPlugInForm.StatusBarPanels
        {
            get { return null; }
        }

        PWToolBar[] IPlugInForm.ToolBars
        {
            get { return null; }
        }

        PWTabPage[] IPlugInForm.PropertyPages
        {
            get { return null; }
        }

        #endregion
    }
}
