/*
 * Polls a probe for its volume totalisers and alarm status and shows them in a plug-in window. Run
 * connects over USB when IsPrimeProbe3 is set and over the configured serial port otherwise, turns
 * energy saving off if it was on, and starts a one-shot System.Threading.Timer. The timer callback
 * GetCurrentTotals reads the probe under a lock on m_Probe, posts the values to the UI thread
 * through BeginInvoke, and re-arms itself. Stop and read failures only set a flag; the
 * CurrentTotalsFinished handler, raised at the end of every tick, does the teardown. A second
 * class gives typed access to localised resource strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Globalization;
using System.Threading;

using Valmebex.Logger.PrimeProbe2.UI;
using DalleRex.CommonData;
using DalleRex.CommonLib;
using DalleRex.PlugIn;

namespace Valmebex.Logger.PrimeProbe2.UI
{
    /// <summary>
    /// Form hosted through IPlugInForm; one instance drives one polling session at a time on the
    /// probe passed to its constructor.
    /// </summary>
    public class CurrentTotals : Form, IPlugInForm
    {
        IPlugBI m_SourcePlugIn;
        /// <summary>
        /// Shared by the UI thread and the timer thread, and also used as the lock object that
        /// keeps probe calls from the two threads from interleaving.
        /// </summary>
        PrimeProbe2Logger m_Probe;
        /// <summary>
        /// Set only when energy saving was on at Run, so teardown turns it back on only in that
        /// case and only once.
        /// </summary>
        bool blnReEnableEnergySaving = false;
        /// <summary>
        /// While true, a timer callback returns without reading or re-arming; FormClosing also
        /// skips its teardown when it is already true.
        /// </summary>
        bool blnStopping = false;
        /// <summary>
        /// Stop request, set by the Stop button or by a failed read and consumed by the finished
        /// handler.
        /// </summary>
        bool blnStop = false;
        /// <summary>
        /// Delay in milliseconds before the next read, counted from the end of the previous one; 10
        /// schedules the next tick 10 ms after the UI updates are queued.
        /// </summary>
        int intSampleRate = 10;
        /// <summary>
        /// Null whenever no session is running; it is cleared when the timer is stopped.
        /// </summary>
        System.Threading.Timer timerProfile;
        bool m_ISPP3 = false;
        /// <summary>
        /// Besides resizing the form (270 high without label4 and pictureBox1, 398 with them), this
        /// flag selects the USB connection and keeps the probe connected on teardown.
        /// </summary>
        public bool IsPrimeProbe3 { get { return m_ISPP3; } set { m_ISPP3 = value; if (value) { label4.Hide(); pictureBox1.Hide(); this.Height = 270; } else { label4.Show(); pictureBox1.Show(); this.Height = 398; } } }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblPartialNegValue;
        private System.Windows.Forms.Label lblPartialPosValue;
        private System.Windows.Forms.Label lblTotalPosValue;
        private System.Windows.Forms.Label lblTotalNegValue;
        private System.Windows.Forms.Label lblTotaliserTitle;
        private System.Windows.Forms.Label lblNegTotaliserTitle;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox gbAlarms;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Button btnRun;
        private System.Windows.Forms.ListBox lbAlarms;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label4;

        /// <summary>
        /// Raised from the finally block of every timer tick, so its handler runs on the timer
        /// thread and not on the UI thread.
        /// </summary>
        delegate void FinishedEvent(object sender, EventArgs args);
        event FinishedEvent CurrentTotalsFinished;

        public CurrentTotals(PrimeProbe2Logger a_Probe, IPlugBI a_Source)
        {
            m_Probe = a_Probe;
            m_SourcePlugIn = a_Source;
            InitializeComponent();
            // The event is invoked without a null check, so this subscription must exist before
            // any tick runs.
            this.CurrentTotalsFinished += new FinishedEvent(CurrentTotals_CurrentTotalsFinished);

        }

        /// <summary>
        /// Does the teardown only when a stop was requested; on a normal tick blnStop is false and
        /// nothing happens. Example: Stop is clicked mid-read, the tick finishes and re-arms, then
        /// this handler sees blnStop and stops the timer in the same call.
        /// </summary>
        private void CurrentTotals_CurrentTotalsFinished(object sender, EventArgs args)
        {
            // Holding the probe lock keeps this teardown from overlapping a read or the
            // FormClosing teardown.
            lock (m_Probe)
            {
                if (blnStop)
                {
                    // The field is read once into a local because GetCurrentTotals may already
                    // have stopped the timer and set it to null.
                    System.Threading.Timer t = timerProfile;
                    if (t != null)
                    {
                        // -1 for both due time and period disables the timer.
                        t.Change(-1, -1);
                        timerProfile = null;
                    }
                    blnStop = false;
                    // Marks teardown in progress so any callback that is already queued returns
                    // early; it is reset once the probe is released.
                    blnStopping = true;
                    if (blnReEnableEnergySaving)
                    {
                        blnReEnableEnergySaving = false;
                        m_Probe.SetEnergySaving(true);
                    }
                    // A USB-connected probe is left connected; only the serial connection is
                    // closed.
                    if (!IsPrimeProbe3)
                    {
                        m_Probe.Disconnect();
                    }
                    blnStopping = false;
                    SetRunButton(true);
                    SetStopButton(false);
                }
            }
        }

        #region IPlugInForm Members

        public IPlugBI SourcePlugIn
        {
            get { return m_SourcePlugIn; }
        }

        /// <summary>
        /// False keeps the window open after the host creates it.
        /// </summary>
        public bool CloseAfterCreate
        {
            get { return false; }
        }

        /// <summary>
        /// Null is returned here and for the toolbars and property pages below.
        /// </summary>
        public PWStatusBarPanel[] StatusBarPanels
        {
            get
            {
                return null;
            }
        }

        public PWToolBar[] ToolBars
        {
            get
            {
                return null; ;
            }
        }

        public PWTabPage[] PropertyPages
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// No properties are applied; the body is empty.
        /// </summary>
        public void ApplyProperties(object sender, PlugInPropertiesEventArgs e) { }

        #endregion

        /// <summary>
        /// Runs on the UI thread and connects synchronously; only the polling runs on the timer
        /// thread. The buttons are swapped first so a second Run cannot start while connecting. If
        /// an exception is thrown, they are swapped back.
        /// </summary>
        private void btnRun_Click(object sender, EventArgs e)
        {
            try
            {
                SetStopButton(true);
                SetRunButton(false);
                CurrentTotalsThread();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
                SetRunButton(true);
                SetStopButton(false);
            }
        }

        /// <summary>
        /// Does not stop the timer directly; the next tick sees the flag, and the finished handler
        /// re-enables Run.
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            SetStopButton(false);
            blnStop = true;
        }

        /// <summary>
        /// Signature used to re-post the button setters onto the UI thread.
        /// </summary>
        private delegate void SetEnabled(bool blnEnabled);

        /// <summary>
        /// When called from the timer thread, InvokeRequired is true, so the call is queued on the
        /// UI thread without waiting. The queued call then takes the direct branch and sets
        /// Enabled.
        /// </summary>
        private void SetRunButton(bool blnEnabled)
        {
            if (btnRun.InvokeRequired)
            {
                SetEnabled s = new SetEnabled(SetRunButton);
                this.BeginInvoke(s, new object[] { blnEnabled });
                return;
            }
            btnRun.Enabled = blnEnabled;
        }

        private void SetStopButton(bool blnEnabled)
        {
            if (btnStop.InvokeRequired)
            {
                SetEnabled s = new SetEnabled(SetStopButton);
                this.BeginInvoke(s, new object[] { blnEnabled });
                return;
            }
            btnStop.Enabled = blnEnabled;
        }

        private delegate void SetList(List<string> list);

        /// <summary>
        /// Replaces the whole list on every tick. The list must not be null because ToArray is
        /// called on it.
        /// </summary>
        private void SetAlarms(List<string> list)
        {
            if (lbAlarms.InvokeRequired)
            {
                SetList s = new SetList(SetAlarms);
                this.BeginInvoke(s, new object[] { list });
                return;
            }
            lbAlarms.Items.Clear();
            lbAlarms.Items.AddRange(list.ToArray());
        }

        private delegate void SetString(string strValue);

        /// <summary>
        /// Same marshalling pattern as the button setters; this one shows the forward total from
        /// GetVolumeTotaliser.
        /// </summary>
        private void SetTotaliserValue(string strValue)
        {
            if (lblTotalPosValue.InvokeRequired)
            {
                SetString s = new SetString(SetTotaliserValue);
                this.BeginInvoke(s, new object[] { strValue });
                return;
            }
            lblTotalPosValue.Text = strValue;
        }

        /// <summary>
        /// Shows the reverse total from GetVolumeNegativeTotaliser.
        /// </summary>
        private void SetTotaliserNegValue(string strValue)
        {
            if (lblTotalNegValue.InvokeRequired)
            {
                SetString s = new SetString(SetTotaliserNegValue);
                this.BeginInvoke(s, new object[] { strValue });
                return;
            }
            lblTotalNegValue.Text = strValue;
        }

        /// <summary>
        /// Shows the reverse partial total from GetVolumePartialNegativeTotaliser.
        /// </summary>
        private void SetPartTotaliserNegValue(string strValue)
        {
            if (lblPartialNegValue.InvokeRequired)
            {
                SetString s = new SetString(SetPartTotaliserNegValue);
                this.BeginInvoke(s, new object[] { strValue });
                return;
            }
            lblPartialNegValue.Text = strValue;
        }

        /// <summary>
        /// Shows the forward partial total from GetVolumePartialTotaliser.
        /// </summary>
        private void SetPartTotaliserValue(string strValue)
        {
            if (lblPartialPosValue.InvokeRequired)
            {
                SetString s = new SetString(SetPartTotaliserValue);
                this.BeginInvoke(s, new object[] { strValue });
                return;
            }
            lblPartialPosValue.Text = strValue;
        }

        /// <summary>
        /// Opens the connection and starts polling. On failure it restores the buttons and reports
        /// the failure instead of starting the timer.
        /// </summary>
        private void CurrentTotalsThread()
        {
            bool blnConnected = false;
            if (IsPrimeProbe3)
            {
                blnConnected = m_Probe.ConnectToUSBPort();
                // Set after the connect attempt whether or not it succeeded.
                m_Probe.isUsingUSBPort = true;
            }  
            else
            {
                blnConnected = m_Probe.Connect(this, (int)m_Probe.SerialPort.Settings.Port);
            }

            if (blnConnected)
            {
                blnStopping = false;
                // Energy saving is switched off only if it is currently on, and that is remembered
                // so teardown can restore it.
                if (m_Probe.GetEnergySaving())
                {
                    blnReEnableEnergySaving = true;
                    blnStopping = false;
                    m_Probe.SetEnergySaving(false);
                }
                TimerCallback callback = new TimerCallback(GetCurrentTotals);
                // Due time 0 fires the first read at once on a thread-pool thread; period -1 makes
                // it one-shot, so each tick re-arms the next and reads never overlap.
                timerProfile = new System.Threading.Timer(callback, null, 0, -1);
            }
            else
            {
                // On the failure path, Disconnect is called for both connection types.
                SetStopButton(false);
                SetRunButton(true);
                m_Probe.Disconnect();
                MessageBox.Show("Failed to connect to probe");
            }
        }  

        /// <summary>
        /// Timer callback. It reads all values under the lock, then updates the UI outside it, then
        /// schedules the next tick.
        /// </summary>
        private void GetCurrentTotals(Object obj)
        {
            try
            {
                // A pending stop stops the timer before any read; the finally block still raises
                // CurrentTotalsFinished to do the teardown.
                if (blnStop)
                {
                    timerProfile.Change(-1, -1);
                    timerProfile = null;
                    return;
                }
                // Returns without re-arming, so this one-shot timer does not fire again.
                if (blnStopping)
                {
                    //Window is closing so just return
                    return;
                }
                FlowRateEventArgs vT = null;
                FlowRateEventArgs vPM = null;
                FlowRateEventArgs vPMN = null;
                FlowRateEventArgs vTN = null;
                AlarmEventArgs alarms = null;
                // All five reads happen under one lock so a teardown cannot disconnect the probe
                // partway through the sequence.
                lock (m_Probe)
                {
                        vT = m_Probe.GetVolumeTotaliser();
                        vPM = m_Probe.GetVolumePartialTotaliser();
                        vPMN = m_Probe.GetVolumePartialNegativeTotaliser();
                        vTN = m_Probe.GetVolumeNegativeTotaliser();
                        alarms = m_Probe.GetAlarmStatus();
                }
                // The label text is whatever ToString of the returned object produces.
                SetTotaliserValue(vT.ToString());
                SetPartTotaliserValue(vPM.ToString());
                SetPartTotaliserNegValue(vPMN.ToString());
                SetTotaliserNegValue(vTN.ToString());
                SetAlarms(alarms.Alarms);
                // Re-arms only if no teardown has cleared the field in the meantime.
                if (timerProfile != null)
                {
                    timerProfile.Change(intSampleRate, -1);
                }
            }
            catch
            {
                if (timerProfile != null)
                {
                    timerProfile.Change(-1, -1);
                }
                blnStop = true;
                SetRunButton(true);
                SetStopButton(false);
            }
            finally
            {
                // Raised on every tick; the handler acts only when blnStop is set.
                CurrentTotalsFinished(this, new EventArgs());

            }
        }

        /// <summary>
        /// Runs on the UI thread. Clearing blnStop keeps the finished handler from repeating this
        /// teardown. Setting blnStopping makes the next tick return without reading or re-arming,
        /// so polling ends.
        /// </summary>
        private void CurrentTotals_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!blnStopping)
            {
                blnStop = false;
                blnStopping = true;
                if (blnReEnableEnergySaving)
                {
                    // Energy saving is restored under the probe lock so it cannot interleave with
                    // a read in progress.
                    lock (m_Probe)
                    {
                        blnReEnableEnergySaving = false;
                        m_Probe.SetEnergySaving(true);
                    }

                }
                lock (m_Probe)
                {
                    // As in the finished handler, only the serial connection is closed.
                    if (!IsPrimeProbe3)
                    {
                        m_Probe.Disconnect();
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the designer container, then the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer layout. Text, positions and images come from the form's resources via
        /// ApplyResources, keyed by each control's name. The method also wires the Run and Stop
        /// clicks and FormClosing.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CurrentTotals));
            this.lblPartialNegValue = new System.Windows.Forms.Label();
            this.lblPartialPosValue = new System.Windows.Forms.Label();
            this.lblTotalPosValue = new System.Windows.Forms.Label();
            this.lblTotalNegValue = new System.Windows.Forms.Label();
            this.lblTotaliserTitle = new System.Windows.Forms.Label();
            this.lblNegTotaliserTitle = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.gbAlarms = new System.Windows.Forms.GroupBox();
            this.lbAlarms = new System.Windows.Forms.ListBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label4 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.btnStop = new System.Windows.Forms.Button();
            this.btnRun = new System.Windows.Forms.Button();
            this.gbAlarms.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // lblPartialNegValue
            // 
            this.lblPartialNegValue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.lblPartialNegValue, "lblPartialNegValue");
            this.lblPartialNegValue.Name = "lblPartialNegValue";
            // 
            // lblPartialPosValue
            // 
            this.lblPartialPosValue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.lblPartialPosValue, "lblPartialPosValue");
            this.lblPartialPosValue.Name = "lblPartialPosValue";
            // 
            // lblTotalPosValue
            // 
            this.lblTotalPosValue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.lblTotalPosValue, "lblTotalPosValue");
            this.lblTotalPosValue.Name = "lblTotalPosValue";
            // 
            // lblTotalNegValue
            // 
            this.lblTotalNegValue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.lblTotalNegValue, "lblTotalNegValue");
            this.lblTotalNegValue.Name = "lblTotalNegValue";
            // 
            // lblTotaliserTitle
            // 
            resources.ApplyResources(this.lblTotaliserTitle, "lblTotaliserTitle");
            this.lblTotaliserTitle.Name = "lblTotaliserTitle";
            // 
            // lblNegTotaliserTitle
            // 
            resources.ApplyResources(this.lblNegTotaliserTitle, "lblNegTotaliserTitle");
            this.lblNegTotaliserTitle.Name = "lblNegTotaliserTitle";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // gbAlarms
            // 
            this.gbAlarms.Controls.Add(this.lbAlarms);
            resources.ApplyResources(this.gbAlarms, "gbAlarms");
            this.gbAlarms.Name = "gbAlarms";
            this.gbAlarms.TabStop = false;
            // 
            // lbAlarms
            // 
            this.lbAlarms.FormattingEnabled = true;
            this.lbAlarms.Items.AddRange(new object[] {
            resources.GetString("lbAlarms.Items")});
            resources.ApplyResources(this.lbAlarms, "lbAlarms");
            this.lbAlarms.Name = "lbAlarms";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(0, 102, 153);
            this.panel1.Controls.Add(this.btnStop);
            this.panel1.Controls.Add(this.btnRun);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.ForeColor = System.Drawing.SystemColors.Control;
            this.panel1.Name = "panel1";
            // 
            // label4
            // 
            this.label4.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.label4, "label4");
            this.label4.ForeColor = System.Drawing.SystemColors.InfoText;
            this.label4.Name = "label4";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // btnStop
            // 
            resources.ApplyResources(this.btnStop, "btnStop");
            this.btnStop.Name = "btnStop";
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // btnRun
            // 
            resources.ApplyResources(this.btnRun, "btnRun");
            this.btnRun.Name = "btnRun";
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // CurrentTotals
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.lblPartialNegValue);
            this.Controls.Add(this.lblPartialPosValue);
            this.Controls.Add(this.lblTotalNegValue);
            this.Controls.Add(this.lblTotalPosValue);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.gbAlarms);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblNegTotaliserTitle);
            this.Controls.Add(this.lblTotaliserTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "CurrentTotals";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CurrentTotals_FormClosing);
            this.gbAlarms.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}

namespace Valmebex.Logger.PrimeProbe2.UI
{
    /// <summary>
    /// Typed wrapper over the embedded Language resources; each property returns the string stored
    /// under its own name.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Language
    {

        /// <summary>
        /// Created on first access to ResourceManager and reused after that.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// While null, GetString looks strings up for the current UI culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Language()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            // Builds the manager lazily with no locking; the base name must match the embedded
            // resource's name for lookups to find anything.
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Valmebex.Logger.PrimeProbe2.UI.Language", typeof(Language).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Setting this changes the lookup culture for every string property in the class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// ResourceManager.GetString returns null when the key is missing from every culture it
        /// searches.
        /// </summary>
        internal static string srAdvanced {
            get {
                return ResourceManager.GetString("srAdvanced", resourceCulture);
            }
        }

        internal static string srAdvOptions {
            get {
                return ResourceManager.GetString("srAdvOptions", resourceCulture);
            }
        }

        internal static string srBasic {
            get {
                return ResourceManager.GetString("srBasic", resourceCulture);
            }
        }

        internal static string srConnect {
            get {
                return ResourceManager.GetString("srConnect", resourceCulture);
            }
        }

        internal static string srConnecting {
            get {
                return ResourceManager.GetString("srConnecting", resourceCulture);
            }
        }

        internal static string srCurrentFlow {
            get {
                return ResourceManager.GetString("srCurrentFlow", resourceCulture);
            }
        }

        internal static string srCurrentTotals {
            get {
                return ResourceManager.GetString("srCurrentTotals", resourceCulture);
            }
        }

        internal static string srCurrentValues {
            get {
                return ResourceManager.GetString("srCurrentValues", resourceCulture);
            }
        }

        internal static string srDifferentSerialNumber {
            get {
                return ResourceManager.GetString("srDifferentSerialNumber", resourceCulture);
            }
        }

        internal static string srDisplay {
            get {
                return ResourceManager.GetString("srDisplay", resourceCulture);
            }
        }

        internal static string srErrorOnPages {
            get {
                return ResourceManager.GetString("srErrorOnPages", resourceCulture);
            }
        }

        /// <summary>
        /// Same pattern as every property here: the key passed to GetString is the property's own
        /// name.
        /// </summary>
        internal static string srFailedToConnect {
            get {
                return ResourceManager.GetString("srFailedToConnect", resourceCulture);
            }
        }

        internal static string srFcal {
            get {
                return ResourceManager.GetString("srFcal", resourceCulture);
            }
        }

        internal static string srLitresPulses {
            get {
                return ResourceManager.GetString("srLitresPulses", resourceCulture);
            }
        }

        internal static string srMeasure {
            get {
                return ResourceManager.GetString("srMeasure", resourceCulture);
            }
        }

        internal static string srmetrespersecond {
            get {
                return ResourceManager.GetString("srmetrespersecond", resourceCulture);
            }
        }

        internal static string srNotSupportedonthisProbe {
            get {
                return ResourceManager.GetString("srNotSupportedonthisProbe", resourceCulture);
            }
        }

        internal static string srNoValue {
            get {
                return ResourceManager.GetString("srNoValue", resourceCulture);
            }
        }

        internal static string srOperationCancelled {
            get {
                return ResourceManager.GetString("srOperationCancelled", resourceCulture);
            }
        }

        internal static string srOutOfRange {
            get {
                return ResourceManager.GetString("srOutOfRange", resourceCulture);
            }
        }

        internal static string srOutOfRangeMax {
            get {
                return ResourceManager.GetString("srOutOfRangeMax", resourceCulture);
            }
        }

        internal static string srOutput1IsNotSet {
            get {
                return ResourceManager.GetString("srOutput1IsNotSet", resourceCulture);
            }
        }

        internal static string srOutput2IsNotSet {
            get {
                return ResourceManager.GetString("srOutput2IsNotSet", resourceCulture);
            }
        }

        internal static string srOutputs {
            get {
                return ResourceManager.GetString("srOutputs", resourceCulture);
            }
        }

        internal static string srPrimeProbe2 {
            get {
                return ResourceManager.GetString("srPrimeProbe2", resourceCulture);
            }
        }

        /// <summary>
        /// Looked up under the property's own name, like srPrimeProbe2 above.
        /// </summary>
        internal static string srPrimeProbe3Plus {
            get {
                return ResourceManager.GetString("srPrimeProbe3Plus", resourceCulture);
            }
        }

        internal static string srProfile {
            get {
                return ResourceManager.GetString("srProfile", resourceCulture);
            }
        }

        internal static string srProfileFactors {
            get {
                return ResourceManager.GetString("srProfileFactors", resourceCulture);
            }
        }

        internal static string srProgram {
            get {
                return ResourceManager.GetString("srProgram", resourceCulture);
            }
        }

        internal static string srProgramming {
            get {
                return ResourceManager.GetString("srProgramming", resourceCulture);
            }
        }

        internal static string srProgramSuccess {
            get {
                return ResourceManager.GetString("srProgramSuccess", resourceCulture);
            }
        }

        internal static string srReadback {
            get {
                return ResourceManager.GetString("srReadback", resourceCulture);
            }
        }

        internal static string srReading {
            get {
                return ResourceManager.GetString("srReading", resourceCulture);
            }
        }

        internal static string srScales {
            get {
                return ResourceManager.GetString("srScales", resourceCulture);
            }
        }

        internal static string srSensor {
            get {
                return ResourceManager.GetString("srSensor", resourceCulture);
            }
        }

        internal static string srSettingCh1PV {
            get {
                return ResourceManager.GetString("srSettingCh1PV", resourceCulture);
            }
        }

        internal static string srSettingCh2PV {
            get {
                return ResourceManager.GetString("srSettingCh2PV", resourceCulture);
            }
        }

        internal static string srSettingFlowUnits {
            get {
                return ResourceManager.GetString("srSettingFlowUnits", resourceCulture);
            }
        }

        internal static string srSettingFullScale {
            get {
                return ResourceManager.GetString("srSettingFullScale", resourceCulture);
            }
        }

        internal static string srSettingPipeDiameter {
            get {
                return ResourceManager.GetString("srSettingPipeDiameter", resourceCulture);
            }
        }

        internal static string srSettingSensorInsertion {
            get {
                return ResourceManager.GetString("srSettingSensorInsertion", resourceCulture);
            }
        }

        internal static string srShipping {
            get {
                return ResourceManager.GetString("srShipping", resourceCulture);
            }
        }

        internal static string srSleep {
            get {
                return ResourceManager.GetString("srSleep", resourceCulture);
            }
        }

        internal static string srSleepSuccess {
            get {
                return ResourceManager.GetString("srSleepSuccess", resourceCulture);
            }
        }

        internal static string srUnableToConvert {
            get {
                return ResourceManager.GetString("srUnableToConvert", resourceCulture);
            }
        }

        internal static string srWakeUp {
            get {
                return ResourceManager.GetString("srWakeUp", resourceCulture);
            }
        }

        internal static string srWakeUpSuccess {
            get {
                return ResourceManager.GetString("srWakeUpSuccess", resourceCulture);
            }
        }

        internal static string srWrongSensor {
            get {
                return ResourceManager.GetString("srWrongSensor", resourceCulture);
            }
        }

        internal static string srZeroEmptyPipeCal {
            get {
                return ResourceManager.GetString("srZeroEmptyPipeCal", resourceCulture);
            }
        }

        /// <summary>
        /// Unlike the others, the key begins with str; it still matches the property name.
        /// </summary>
        internal static string strFCALisSetTo {
            get {
                return ResourceManager.GetString("strFCALisSetTo", resourceCulture);
            }
        }
    }
}
