/*
 * Runs auto calibration of pressure transducers for the shared properties' analogue channels and
 * lists one line per calibrated channel. Run connects, then handles each channel whose sensor type
 * is an analogue transducer. For each one it reads the board's value, sends the auto calibration,
 * reads the value again and uploads the channel to refresh its zero offset. Disconnect runs in a
 * finally block, even when Connect fails or a call throws. ShowResult then fills the list with a
 * single message when Run listed nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Valmebex.Logger.XiLog.HW;
using Valmebex.Logger.XiLog.HW.Properties;
using Valmebex.Logger.XiLog.HW.Sensors;

using DalleRex.Logger.XiLog.UI.Interfaces;

namespace DalleRex.Logger.XiLog.UI.Status
{
    /// <summary>
    /// Zeroes the pressure transducers of the logger at the pressure they read now (auto calibration), over the
    /// cable only: for each analogue channel with a transducer the logger's reading is taken before and after, and
    /// the channel's new zero offset is read back.
    /// </summary>
    public class PressureAutoCal : UserControl, IStatus, IManageDevice
    {
        private XiLogLogger m_Logger;
        private XiLogProperties m_Properties;
        private object m_parentObject = null;
        private XiLogLoggerPlugIn.ConnectionMode m_ConnectionMode = XiLogLoggerPlugIn.ConnectionMode.Local;
        private bool m_SaveRemote = false;
        private Label m_lblInfo = new Label();
        private ListBox m_lstResults = new ListBox();

        public PressureAutoCal()
        {
            Text = XiLogRes.GetResourceString("srPressureAutoCal");
            Size = new Size(420, 300);
            m_lblInfo.Text = XiLogRes.GetResourceString("srPressureAutoCalInfo");
            m_lblInfo.Dock = DockStyle.Top;
            m_lblInfo.Height = 48;
            m_lstResults.Dock = DockStyle.Fill;
            m_lstResults.IntegralHeight = false;
            Controls.Add(m_lstResults);
            Controls.Add(m_lblInfo);
        }

        public XiLogLogger Logger { get { return m_Logger; } set { m_Logger = value; } }
        public XiLogProperties Properties { get { return m_Properties; } set { m_Properties = value; } }
        /// <summary>
        /// Always true, whatever the connection mode.
        /// </summary>
        public bool IsSerialOnly { get { return true; } }
        public object ParentObject { get { return m_parentObject; } set { m_parentObject = value; } }
        public XiLogLoggerPlugIn.ConnectionMode ConnectionMode { get { return m_ConnectionMode; } set { m_ConnectionMode = value; } }
        public bool SaveRemote { get { return m_SaveRemote; } set { m_SaveRemote = value; } }

        public void Upload()
        {
        }

        public void PostInit()
        {
        }

        public void Run()
        {
            // Cleared first so the list holds only this run's lines, which ShowResult tests for
            // emptiness.
            m_lstResults.Items.Clear();
            try
            {
                // Returning here still runs the finally block, so Disconnect is called after a
                // failed Connect too.
                if (!XiLogLoggerPlugIn.Connect(Logger, this))
                {
                    return;
                }
                foreach (AnalogueChannelProperties channel in Properties.AnalogueChannels)
                {
                    AnalogueSensorType type = channel.Sensor.SensorType as AnalogueSensorType;
                    // The as cast gives null for a sensor type that is not analogue; those
                    // channels, and analogue sensors of other kinds, are skipped without a line.
                    if (type == null || type.SensorType != AnalogueSensorType.AnalogueType.TRANSDUCER)
                    {
                        continue;
                    }
                    int intBefore = Logger.GetAnalogueValue(channel.Board);
                    Logger.SendAutoCalibration(channel.Board);
                    // Both readings come from the channel's board, before and after the
                    // calibration command, and are listed as counts.
                    int intAfter = Logger.GetAnalogueValue(channel.Board);
                    // the logger keeps the new zero in the channel's configuration
                    channel.Upload(Logger);
                    m_lstResults.Items.Add(string.Format("{0}: {1} {2} -> {3}, {4} {5}", channel.Text,
                        XiLogRes.GetResourceString("srCounts"), intBefore, intAfter,
                        XiLogRes.GetResourceString("srACAL"), channel.ZeroOffset));
                }
            }
            finally
            {
                XiLogLoggerPlugIn.Disconnect(Logger);
            }
        }

        public void ShowResult()
        {
            // The list is also empty when Connect failed, so the same message shows then too.
            if (m_lstResults.Items.Count == 0)
            {
                m_lstResults.Items.Add(XiLogRes.GetResourceString("srNoTransducer"));
            }
        }
    }
}
