/*
 * Runs a live flow readout against a connected probe and graphs each reading alongside a rolling
 * average. Run or Velocity connects and checks the probe, scales both graphs to its full scale,
 * and starts a one-shot timer; ProfileNow then takes one reading per tick and re-arms the timer
 * itself. Readings reach the labels and graphs through the UpdateProgress event, whose handler
 * posts them to the UI thread with BeginInvoke. Stopping is a flag: the next tick sees it, and the
 * ProfileFinished handler restores the probe's energy saving and pipe diameter, then disconnects.
 * The probe object is also the lock that keeps readings and teardown commands apart.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Valmebex.Logger.PrimeProbe2;
using DalleRex.PlugIn;

namespace Valmebex.Logger.PrimeMag.UI
{
    /// <summary>
    /// Profile form for flow animation.
    /// </summary>
    public class CurrentFlow : Form, IPlugInForm
    {
        #region Private Class Members

        private Button btnStop;
        private Container components;
        /// <summary>
        /// Delay in milliseconds between one reading finishing and the next starting, mirrored from
        /// numSampleRate.
        /// </summary>
        private int intSampleRate = 100;
        /// <summary>
        /// Readings per average, mirrored from numSamples; also divides the flow graph's slot count
        /// to size the average graph.
        /// </summary>
        private int intUpdateSamples = 10;
        /// <summary>
        /// Also used as the lock object, so the timer thread and the UI thread never send probe
        /// commands at once.
        /// </summary>
        private PrimeProbe2Logger m_Probe;
        /// <summary>
        /// One-shot timer re-armed after each reading; set to null once a stop has been handled.
        /// </summary>
        private System.Threading.Timer timerProfile;
        private IPlugBI m_SourcePlugIn;
        private Label lblFlow;
        private Label lblAverageFlow;
        /// <summary>
        /// Set only when a run turned the probe's energy saving off, so only that run turns it back
        /// on.
        /// </summary>
        private bool blnReEnableEnergySaving;
        /// <summary>
        /// While true, ProfileNow skips reading and re-arming, and Profile_UpdateProgress drops
        /// updates.
        /// </summary>
        private bool blnStopping;
        /// <summary>
        /// Raw readings in the probe's units since the last average was shown.
        /// </summary>
        private List<double> AverageList = new List<double>();
        private ProfileGraph graphFlow;
        private ProfileGraph graphAverageFlow;
        private Label txtAverageFlow;
        private Label txtFlow;
        private Label lblFlowTitle;
        private Label lblTitleVelocity;
        private Panel panel1;
        /// <summary>
        /// Stop request from the Stop button or a failed reading; ProfileNow and
        /// Profile_ProfileFinished act on it and clear it.
        /// </summary>
        private bool blnStop;
        /// <summary>
        /// Position within the current averaging window, 0 to intUpdateSamples - 1.
        /// </summary>
        private int intCurrentSample;
        private NumericUpDown numSampleRate;
        private Button btnRun;
        /// <summary>
        /// Raised after every tick, not only at the end of a run.
        /// </summary>
        private event ProfileFinishedEvent ProfileFinished;
        private NumericUpDown numSamples;
        private Label label2;
        private Label label1;
        private Label label3;
        private Panel panel2;
        private Label label4;
        private PictureBox pictureBox1;
        private Button btnVelocity;
        private event ProgressUpdateEvent UpdateProgress;
        /// <summary>
        /// True when the run was started by the Velocity button, which zeroes the pipe diameter for
        /// its duration.
        /// </summary>
        private bool blnVelocity;
        /// <summary>
        /// Units the probe reports readings in; replaced at the start of each run.
        /// </summary>
        private Valmebex.Measure.FlowUnit m_ProbeFlow = new Valmebex.Measure.FlowUnit(Valmebex.Measure.FlowUnit.Units.MetresPerSecond);
        /// <summary>
        /// Units chosen in cmbFlowUnits that readings, averages and graph limits are shown in.
        /// </summary>
        private Valmebex.Measure.FlowUnit m_UserFlow = new Valmebex.Measure.FlowUnit(Valmebex.Measure.FlowUnit.Units.MetresPerSecond);
        private ComboBox cmbFlowUnits;
        /// <summary>
        /// Pipe diameter read before a velocity run, written back when it stops or the form closes.
        /// </summary>
        private int OriginalPipeDiameter;
        #endregion

        #region Constructor

        /// <summary>
        /// Create an instance.
        /// </summary>
        /// <param name="a_Probe">Logging instance.</param>
        public CurrentFlow(PrimeProbe2Logger a_Probe, IPlugBI a_Source)
        {
            // Both are kept for the form's life; SourcePlugIn hands back a_Source.
            this.m_Probe = a_Probe;
            this.m_SourcePlugIn = a_Source;

            this.InitializeComponent();

            // Replaces the designer's sample values with 60 empty slots; btnRun_Click later
            // resizes the average graph from this length.
            this.graphFlow.Values = new double[60];
            this.graphAverageFlow.Values = new double[60];
            this.graphFlow.ClearGraph();
            this.graphAverageFlow.ClearGraph();

            this.cmbFlowUnits.DataSource = Valmebex.Measure.FlowUnit.GetUnits();
            this.cmbFlowUnits.DisplayMember = "Abreviation";
            // Picks metres per second by using the enum value as a list position, so GetUnits must
            // list units in enum order.
            this.cmbFlowUnits.SelectedIndex = (int)Valmebex.Measure.FlowUnit.Units.MetresPerSecond;

            // The two private events are raised only from ProfileNow; this routes them to the
            // form's own handlers.
            this.UpdateProgress += this.Profile_UpdateProgress;
            this.ProfileFinished += this.Profile_ProfileFinished;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CurrentFlow));
            this.btnStop = new System.Windows.Forms.Button();
            this.lblFlow = new System.Windows.Forms.Label();
            this.lblAverageFlow = new System.Windows.Forms.Label();
            this.txtAverageFlow = new System.Windows.Forms.Label();
            this.txtFlow = new System.Windows.Forms.Label();
            this.lblFlowTitle = new System.Windows.Forms.Label();
            this.lblTitleVelocity = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnVelocity = new System.Windows.Forms.Button();
            this.numSamples = new System.Windows.Forms.NumericUpDown();
            this.numSampleRate = new System.Windows.Forms.NumericUpDown();
            this.panel2 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.btnRun = new System.Windows.Forms.Button();
            this.cmbFlowUnits = new System.Windows.Forms.ComboBox();
            this.graphAverageFlow = new Valmebex.Logger.PrimeMag.UI.ProfileGraph();
            this.graphFlow = new Valmebex.Logger.PrimeMag.UI.ProfileGraph();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numSamples)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSampleRate)).BeginInit();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // btnStop
            // 
            this.btnStop.AccessibleDescription = null;
            this.btnStop.AccessibleName = null;
            resources.ApplyResources(this.btnStop, "btnStop");
            this.btnStop.BackgroundImage = null;
            this.btnStop.Font = null;
            this.btnStop.Name = "btnStop";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // lblFlow
            // 
            this.lblFlow.AccessibleDescription = null;
            this.lblFlow.AccessibleName = null;
            resources.ApplyResources(this.lblFlow, "lblFlow");
            this.lblFlow.BackColor = System.Drawing.Color.Transparent;
            this.lblFlow.ForeColor = System.Drawing.Color.Black;
            this.lblFlow.Name = "lblFlow";
            // 
            // lblAverageFlow
            // 
            this.lblAverageFlow.AccessibleDescription = null;
            this.lblAverageFlow.AccessibleName = null;
            resources.ApplyResources(this.lblAverageFlow, "lblAverageFlow");
            this.lblAverageFlow.BackColor = System.Drawing.Color.Transparent;
            this.lblAverageFlow.ForeColor = System.Drawing.Color.Black;
            this.lblAverageFlow.Name = "lblAverageFlow";
            // 
            // txtAverageFlow
            // 
            this.txtAverageFlow.AccessibleDescription = null;
            this.txtAverageFlow.AccessibleName = null;
            resources.ApplyResources(this.txtAverageFlow, "txtAverageFlow");
            this.txtAverageFlow.BackColor = System.Drawing.Color.Transparent;
            this.txtAverageFlow.ForeColor = System.Drawing.Color.Black;
            this.txtAverageFlow.Name = "txtAverageFlow";
            // 
            // txtFlow
            // 
            this.txtFlow.AccessibleDescription = null;
            this.txtFlow.AccessibleName = null;
            resources.ApplyResources(this.txtFlow, "txtFlow");
            this.txtFlow.BackColor = System.Drawing.Color.Transparent;
            this.txtFlow.ForeColor = System.Drawing.Color.Black;
            this.txtFlow.Name = "txtFlow";
            // 
            // lblFlowTitle
            // 
            this.lblFlowTitle.AccessibleDescription = null;
            this.lblFlowTitle.AccessibleName = null;
            resources.ApplyResources(this.lblFlowTitle, "lblFlowTitle");
            this.lblFlowTitle.BackColor = System.Drawing.Color.Transparent;
            this.lblFlowTitle.ForeColor = System.Drawing.Color.Black;
            this.lblFlowTitle.Name = "lblFlowTitle";
            // 
            // lblTitleVelocity
            // 
            this.lblTitleVelocity.AccessibleDescription = null;
            this.lblTitleVelocity.AccessibleName = null;
            resources.ApplyResources(this.lblTitleVelocity, "lblTitleVelocity");
            this.lblTitleVelocity.BackColor = System.Drawing.Color.Transparent;
            this.lblTitleVelocity.ForeColor = System.Drawing.Color.Black;
            this.lblTitleVelocity.Name = "lblTitleVelocity";
            // 
            // panel1
            // 
            this.panel1.AccessibleDescription = null;
            this.panel1.AccessibleName = null;
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(102)))), ((int)(((byte)(153)))));
            this.panel1.BackgroundImage = null;
            this.panel1.Controls.Add(this.btnVelocity);
            this.panel1.Controls.Add(this.numSamples);
            this.panel1.Controls.Add(this.numSampleRate);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.btnStop);
            this.panel1.Controls.Add(this.btnRun);
            this.panel1.Font = null;
            this.panel1.ForeColor = System.Drawing.SystemColors.Control;
            this.panel1.Name = "panel1";
            // 
            // btnVelocity
            // 
            this.btnVelocity.AccessibleDescription = null;
            this.btnVelocity.AccessibleName = null;
            resources.ApplyResources(this.btnVelocity, "btnVelocity");
            this.btnVelocity.BackgroundImage = null;
            this.btnVelocity.Font = null;
            this.btnVelocity.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnVelocity.Name = "btnVelocity";
            this.btnVelocity.UseVisualStyleBackColor = true;
            this.btnVelocity.Click += new System.EventHandler(this.btnVelocity_Click);
            // 
            // numSamples
            // 
            this.numSamples.AccessibleDescription = null;
            this.numSamples.AccessibleName = null;
            resources.ApplyResources(this.numSamples, "numSamples");
            this.numSamples.Font = null;
            this.numSamples.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numSamples.Name = "numSamples";
            this.numSamples.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numSamples.ValueChanged += new System.EventHandler(this.numSamples_ValueChanged);
            // 
            // numSampleRate
            // 
            this.numSampleRate.AccessibleDescription = null;
            this.numSampleRate.AccessibleName = null;
            resources.ApplyResources(this.numSampleRate, "numSampleRate");
            this.numSampleRate.Font = null;
            this.numSampleRate.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numSampleRate.Maximum = new decimal(new int[] {
            5000,
            0,
            0,
            0});
            this.numSampleRate.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numSampleRate.Name = "numSampleRate";
            this.numSampleRate.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.numSampleRate.ValueChanged += new System.EventHandler(this.numSampleRate_ValueChanged);
            // 
            // panel2
            // 
            this.panel2.AccessibleDescription = null;
            this.panel2.AccessibleName = null;
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.BackColor = System.Drawing.SystemColors.Info;
            this.panel2.BackgroundImage = null;
            this.panel2.Controls.Add(this.pictureBox1);
            this.panel2.Controls.Add(this.label4);
            this.panel2.Font = null;
            this.panel2.Name = "panel2";
            // 
            // pictureBox1
            // 
            this.pictureBox1.AccessibleDescription = null;
            this.pictureBox1.AccessibleName = null;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.BackgroundImage = null;
            this.pictureBox1.Font = null;
            this.pictureBox1.ImageLocation = null;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // label4
            // 
            this.label4.AccessibleDescription = null;
            this.label4.AccessibleName = null;
            resources.ApplyResources(this.label4, "label4");
            this.label4.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label4.ForeColor = System.Drawing.SystemColors.InfoText;
            this.label4.Name = "label4";
            // 
            // label3
            // 
            this.label3.AccessibleDescription = null;
            this.label3.AccessibleName = null;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Font = null;
            this.label3.Name = "label3";
            // 
            // label2
            // 
            this.label2.AccessibleDescription = null;
            this.label2.AccessibleName = null;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Font = null;
            this.label2.Name = "label2";
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            // 
            // btnRun
            // 
            this.btnRun.AccessibleDescription = null;
            this.btnRun.AccessibleName = null;
            resources.ApplyResources(this.btnRun, "btnRun");
            this.btnRun.BackgroundImage = null;
            this.btnRun.Font = null;
            this.btnRun.Name = "btnRun";
            this.btnRun.UseVisualStyleBackColor = true;
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // cmbFlowUnits
            // 
            this.cmbFlowUnits.AccessibleDescription = null;
            this.cmbFlowUnits.AccessibleName = null;
            resources.ApplyResources(this.cmbFlowUnits, "cmbFlowUnits");
            this.cmbFlowUnits.BackgroundImage = null;
            this.cmbFlowUnits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbFlowUnits.Font = null;
            this.cmbFlowUnits.FormattingEnabled = true;
            this.cmbFlowUnits.Name = "cmbFlowUnits";
            this.cmbFlowUnits.SelectedIndexChanged += new System.EventHandler(this.cmbFlowUnits_SelectedIndexChanged);
            // 
            // graphAverageFlow
            // 
            this.graphAverageFlow.AccessibleDescription = null;
            this.graphAverageFlow.AccessibleName = null;
            resources.ApplyResources(this.graphAverageFlow, "graphAverageFlow");
            this.graphAverageFlow.BackColor = System.Drawing.Color.Black;
            this.graphAverageFlow.BackgroundImage = null;
            this.graphAverageFlow.ColorGrid = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this.graphAverageFlow.ColorTrace = System.Drawing.Color.Yellow;
            this.graphAverageFlow.ColourAxis = System.Drawing.Color.Yellow;
            this.graphAverageFlow.ForeColor = System.Drawing.Color.Yellow;
            this.graphAverageFlow.Max = 20D;
            this.graphAverageFlow.Min = -20D;
            this.graphAverageFlow.Name = "graphAverageFlow";
            this.graphAverageFlow.ShowAxis = true;
            this.graphAverageFlow.ShowAxisValues = true;
            this.graphAverageFlow.ShowGrid = true;
            this.graphAverageFlow.Values = new double[] {
        14D,
        17D,
        20D,
        15D,
        -10D};
            // 
            // graphFlow
            // 
            this.graphFlow.AccessibleDescription = null;
            this.graphFlow.AccessibleName = null;
            resources.ApplyResources(this.graphFlow, "graphFlow");
            this.graphFlow.BackColor = System.Drawing.Color.Black;
            this.graphFlow.BackgroundImage = null;
            this.graphFlow.ColorGrid = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this.graphFlow.ColorTrace = System.Drawing.Color.LimeGreen;
            this.graphFlow.ColourAxis = System.Drawing.Color.LimeGreen;
            this.graphFlow.ForeColor = System.Drawing.Color.LimeGreen;
            this.graphFlow.Max = 40D;
            this.graphFlow.Min = -40D;
            this.graphFlow.Name = "graphFlow";
            this.graphFlow.ShowAxis = true;
            this.graphFlow.ShowAxisValues = true;
            this.graphFlow.ShowGrid = true;
            this.graphFlow.TabStop = false;
            this.graphFlow.Values = new double[] {
        0D,
        0D,
        20D,
        -20D,
        100D,
        0D};
            // 
            // CurrentFlow
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImage = null;
            this.Controls.Add(this.cmbFlowUnits);
            this.Controls.Add(this.lblTitleVelocity);
            this.Controls.Add(this.lblFlowTitle);
            this.Controls.Add(this.txtAverageFlow);
            this.Controls.Add(this.graphAverageFlow);
            this.Controls.Add(this.lblAverageFlow);
            this.Controls.Add(this.graphFlow);
            this.Controls.Add(this.lblFlow);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.txtFlow);
            this.DoubleBuffered = true;
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "CurrentFlow";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CurrentFlow_FormClosing);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numSamples)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSampleRate)).EndInit();
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        #region IPlugInForm Members

        /// <summary>
        /// Gets the IPlugBI instance used to construct the form.
        /// </summary>
        public IPlugBI SourcePlugIn
        {
            // The plug-in passed to the constructor.
            get { return m_SourcePlugIn; }
        }

        /// <summary>
        /// Gets a value indicating whether the form should be closed after
        /// it is created.
        /// </summary>
        public bool CloseAfterCreate
        {
            // False keeps the form open once it is created.
            get { return false; }
        }

        /// <summary>
        /// Gets a list of StatusBarPanel objects for addition to the
        /// status bar.
        /// </summary>
        public PWStatusBarPanel[] StatusBarPanels
        {
            // The form adds no status bar panels, tool bars or property pages, so this and the
            // next two properties return null.
            get { return null; }
        }

        /// <summary>
        /// Gets a list of ToolBarButton objects for addition to the
        /// tool bar. 
        /// </summary>
        public PWToolBar[] ToolBars
        {
            get { return null; }
        }

        /// <summary>
        /// Gets a list of tab pages to be added to the PlugIn properties
        /// dialogue.
        /// </summary>
        public PWTabPage[] PropertyPages
        {
            get { return null; }
        }

        /// <summary>
        /// Handles the PlugIn properties dialogue OK event.
        /// </summary>
        /// <param name="sender">The instance that raised the event.</param>
        /// <param name="e">Event information.</param>
        public void ApplyProperties(object sender, PlugInPropertiesEventArgs e)
        {
        }
        #endregion

        #region Private Instance Methods

        /// <summary>
        /// Process run button click.
        /// </summary>
        /// <param name="sender">Sender instance.</param>
        /// <param name="e">Event parameters.</param>
        private void btnRun_Click(object sender, EventArgs e)
        {
            // Run measures flow with the probe's pipe diameter as set.
            try
            {
                this.blnVelocity = false;
                this.intCurrentSample = 0;
                // One average slot per window across the flow graph: 60 slots / 10 readings gives
                // 6.
                this.graphAverageFlow.Values = new double[this.graphFlow.Values.Length / this.intUpdateSamples];

                this.SetStopButton(true);
                this.SetRunButton(false);

                // Start Profile
                this.CurrentFlowThread(blnVelocity);
            }
            catch (Exception ex)
            {
                // An exception while starting ends here; Run is enabled again and Stop disabled.
                MessageBox.Show(ex.Message);

                this.SetRunButton(true);
                this.SetStopButton(false);
            }
        }

        /// <summary>
        /// Process velocity button click.
        /// </summary>
        /// <param name="sender">Sender instance.</param>
        /// <param name="e">Event parameters.</param>
        private void btnVelocity_Click(object sender, EventArgs e)
        {
            // Same start sequence as Run, but the flag makes CurrentFlowThread zero the pipe
            // diameter first.
            try
            {
                this.blnVelocity = true;
                this.intCurrentSample = 0;
                this.graphAverageFlow.Values = new double[this.graphFlow.Values.Length / this.intUpdateSamples];

                this.SetStopButton(true);
                this.SetRunButton(false);

                // Start Profile
                this.CurrentFlowThread(blnVelocity);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

                this.SetRunButton(true);
                this.SetStopButton(false);
            }
        }

        /// <summary>
        /// Runs on the calling UI thread and takes no readings itself; it prepares the probe and
        /// graphs, then hands the sampling to the timer.
        /// </summary>
        private void CurrentFlowThread(Boolean blnVelocity)
        {
            bool blnConnected = false;

            // Connects on the port held in the probe's serial settings.
            if (this.m_Probe.Connect(this, this.m_Probe.SerialPort.Settings.Port))
            {
                // Only a version of 4 continues; anything else leaves blnConnected false and the
                // block below disconnects.
                if (Convert.ToInt32(this.m_Probe.GetModelAndSoftwareVersion().Version) == 4)
                {
                    blnConnected = true;

                    if (blnVelocity)
                    {
                        // Velocity runs set the pipe diameter to 0. The original is saved
                        // first so the stop path can write it back. It is set before the
                        // units and full scale are read, as the probe then gives them for
                        // the velocity (m/s).
                        OriginalPipeDiameter = m_Probe.GetPipeDiameter();
                        this.m_Probe.SetPipeDiameter(0);
                    }

                    // Readings and full scale arrive in these units and are converted to
                    // m_UserFlow for display.
                    this.m_ProbeFlow = (Valmebex.Measure.FlowUnit)this.m_Probe.GetFlowUnits();

                    Double dblFlowFullScale = this.m_Probe.GetFlowRateFullScale1();
                    // For example, a full scale of 2 m/s shown in m/s scales both graphs from -2
                    // to 2.
                    dblFlowFullScale = this.m_ProbeFlow.ConvertTo(dblFlowFullScale, this.m_UserFlow);

                    // Cleared before the new limits so old points are not drawn against a
                    // different scale.
                    this.graphFlow.ClearGraph();
                    this.graphAverageFlow.ClearGraph();
                    this.graphAverageFlow.Max = dblFlowFullScale;
                    this.graphAverageFlow.Min = -dblFlowFullScale;
                    this.graphFlow.Max = dblFlowFullScale;
                    this.graphFlow.Min = -dblFlowFullScale;

                    // Energy saving is switched off for the run and the flag records that this run
                    // did it.
                    if (this.m_Probe.GetEnergySaving())
                    {
                        this.blnReEnableEnergySaving = true;
                        this.blnStopping = false;

                        this.m_Probe.SetEnergySaving(false);
                    }

                    TimerCallback callback = new TimerCallback(this.ProfileNow);
                    // A due time of 0 takes the first reading at once on a thread-pool thread;
                    // with no period, each tick re-arms in ProfileNow only after its reading is
                    // done, so ticks never overlap.
                    this.timerProfile = new System.Threading.Timer(callback, null, 0, Timeout.Infinite);
                }
            }

            // A failed connect or an unsupported version disconnects and restores the buttons.
            if (!blnConnected)
            {
                this.m_Probe.Disconnect();
                this.SetStopButton(false);
                this.SetRunButton(true);
            }
        }

        /// <summary>
        /// Process profile sample timer.
        /// </summary>
        /// <param name="obj">Object state.</param>
        private void ProfileNow(object obj)
        {
            // Any failure in a tick ends the run through the catch, and the finally always raises
            // ProfileFinished and advances the sample counter.
            try
            {
                // A stop request disarms and drops the timer; the ProfileFinished raised in the
                // finally then does the teardown.
                if (this.blnStop)
                {
                    this.timerProfile.Change(Timeout.Infinite, Timeout.Infinite);
                    this.timerProfile = null;
                }
                else if (!this.blnStopping)
                {
                    FlowRateEventArgs a_Flow = null;

                    // Shares the lock with Profile_ProfileFinished and CurrentFlow_FormClosing, so
                    // a reading never overlaps disconnecting.
                    lock (this.m_Probe)
                    {
                        a_Flow = this.m_Probe.GetFlowRateValueTechnicalUnits();
                    }

                    // The average is built from values in the probe's own units, as returned, and is
                    // converted to the user's units when shown.
                    AverageList.Add(a_Flow.CurrentValue);

                    // Update the average information
                    ProgressUpdate.SetValue(this.UpdateProgress, this, this.m_ProbeFlow.ConvertTo(a_Flow.CurrentValue, this.m_UserFlow));
                    ProgressUpdate.SetText(this.UpdateProgress, this, this.m_UserFlow.Abreviation);

                    // The counter runs 0 to intUpdateSamples - 1 and the reading is added before this
                    // test. With the default 10, each average covers 10 readings.
                    if (intCurrentSample == this.intUpdateSamples - 1)
                    {
                        // Plain mean: ten readings summing 12.5 give 1.25, then converted and
                        // formatted to two decimals.
                        double avgFlow = 0;

                        foreach (double db in AverageList)
                        {
                            avgFlow = avgFlow + db;
                        }
                        avgFlow = avgFlow / AverageList.Count;

                        ProgressUpdate.SetFooter(this.UpdateProgress, this, this.m_ProbeFlow.ConvertTo(avgFlow, this.m_UserFlow).ToString("F2"));
                        ProgressUpdate.SetTitle(this.UpdateProgress, this, this.m_UserFlow.Abreviation);

                        // Set to -1 because the finally increments it to 0 for the next window.
                        intCurrentSample = -1;
                        AverageList.Clear();
                    }

                    // The timer may already have been set to null by Profile_ProfileFinished.
                    if (this.timerProfile != null)
                    {
                        // Re-armed with the current intSampleRate, so a rate change applies from
                        // the next reading.
                        this.timerProfile.Change(this.intSampleRate, Timeout.Infinite);
                    }
                }
            }
            catch
            {
                // A failed reading disarms the timer and sets blnStop, so the ProfileFinished
                // raised in the finally tears the run down.
                if (this.timerProfile != null)
                {
                    this.timerProfile.Change(Timeout.Infinite, Timeout.Infinite);
                }

                this.blnStop = true;
                this.SetRunButton(true);
            }
            finally
            {
                // Raised synchronously on the timer thread every tick; the handler acts only when
                // blnStop is set.
                this.ProfileFinished(this, new EventArgs());
                // Runs on stop and error ticks too; numSamples_ValueChanged resets it.
                intCurrentSample++;
            }
        }

        /// <summary>
        /// Thread safe method to set information text.
        /// </summary>
        /// <param name="a_strMessage">Message text.</param>
        private void SetTextDelegate(string a_strMessage)
        {
            // Runs on the UI thread; receives the unit abbreviation from a SetText update.
            this.lblFlow.Text = a_strMessage;
        }

        /// <summary>
        /// Thread safe method to set velocity text.
        /// </summary>
        /// <param name="a_strMessage">Message text.</param>
        private void SetVelTextDelegate(string a_strMessage)
        {
            // Runs on the UI thread; receives the unit abbreviation for the average from a
            // SetTitle update.
            this.lblAverageFlow.Text = a_strMessage;
        }

        /// <summary>
        /// Thread safe method to set result item.
        /// </summary>
        /// <param name="dblValue">Result item.</param>
        private delegate void UpdateFlow(double dblValue);

        /// <summary>
        /// Thread safe method to set result item.
        /// </summary>
        /// <param name="dblValue">Result item.</param>
        private void SetValueDelegate(double dblValue)
        {
            // Shows two decimals while the graph gets the unconverted-precision value.
            this.txtFlow.Text = dblValue.ToString("F2");
            this.graphFlow.AddValue(dblValue);
        }

        /// <summary>
        /// Thread safe method to set result item.
        /// </summary>
        /// <param name="strValue">Result item.</param>
        private delegate void UpdateVelocity(string strValue);
        /// <summary>
        /// Thread safe method to set result item.
        /// </summary>
        /// <param name="strValue">Result item.</param>
        private void SetVelocityDelegate(string strValue)
        {
            this.txtAverageFlow.Text = strValue;
            // The average arrives as an F2 string and is parsed back, so graphed averages are
            // rounded to two decimals.
            this.graphAverageFlow.AddValue(Convert.ToDouble(strValue));
        }

        /// <summary>
        /// Process profile progress update event.
        /// </summary>
        /// <param name="sender">Instance of code that raised the event.</param>
        /// <param name="e">Event parameters.</param>
        private void Profile_UpdateProgress(object sender, ProgressUpdate e)
        {
            // Each update type maps to one display method and is posted with BeginInvoke, so the
            // timer thread never waits on the UI thread; updates during teardown are dropped.
            if (!this.blnStopping)
            {
                switch (e.Type)
                {
                    case ProgressUpdate.UpdateType.SetText:
                        Progress_SetText aText = new Progress_SetText(this.SetTextDelegate);
                        this.BeginInvoke(aText, new object[] { e.Value });
                        break;
                    case ProgressUpdate.UpdateType.SetValue:
                        UpdateFlow FlowValue = new UpdateFlow(this.SetValueDelegate);
                        this.BeginInvoke(FlowValue, new object[] { Convert.ToDouble(e.Value) });
                        break;
                    case ProgressUpdate.UpdateType.SetFooter:
                        UpdateVelocity Velocity = new UpdateVelocity(this.SetVelocityDelegate);
                        this.BeginInvoke(Velocity, new object[] { e.Value });
                        break;
                    case ProgressUpdate.UpdateType.SetTitle:
                        Progress_SetText aVelText = new Progress_SetText(this.SetVelTextDelegate);
                        this.BeginInvoke(aVelText, new object[] { e.Value });
                        break;
                }
            }
        }

        /// <summary>
        /// Process stop button click event.
        /// </summary>
        /// <param name="sender">Instance that initiated the event.</param>
        /// <param name="e">Event information.</param>
        private void btnStop_Click(object sender, EventArgs e)
        {
            // Only raises the flag; the teardown happens on the next tick, up to intSampleRate
            // milliseconds later, and Run stays disabled until then.
            this.SetStopButton(false);
            this.blnStop = true;
        }

        /// <summary>
        /// Thread safe delegate for set button enabled.
        /// </summary>
        private delegate void SetEnabled(bool blnEnabled);

        /// <summary>
        /// Process profile finished event.
        /// </summary>
        /// <param name="sender">Source instance.</param>
        /// <param name="args">Event arguments.</param>
        private void Profile_ProfileFinished(object sender, EventArgs args)
        {
            // Called from ProfileNow's finally on the timer thread; the lock keeps the teardown
            // commands apart from any reading.
            lock (this.m_Probe)
            {
                if (this.blnStop)
                {
                    if (this.timerProfile != null)
                    {
                        this.timerProfile.Change(Timeout.Infinite, Timeout.Infinite);
                        this.timerProfile = null;
                    }
                    // Cleared so later ticks do not repeat the teardown; blnStopping holds off
                    // display updates until the probe is disconnected.
                    this.blnStop = false;
                    this.blnStopping = true;

                    if (this.blnReEnableEnergySaving)
                    {
                        this.blnReEnableEnergySaving = false;
                        this.m_Probe.SetEnergySaving(true);
                    }

                    // Uses the field set by the button that started the run.
                    if (blnVelocity)
                    {
                        this.m_Probe.SetPipeDiameter(OriginalPipeDiameter);
                    }

                    this.m_Probe.Disconnect();
                    this.blnStopping = false;
                    this.SetRunButton(true);
                    this.SetStopButton(false);
                }
            }
        }

        /// <summary>
        /// Thread safe set of run button.
        /// </summary>
        /// <param name="blnEnabled">Button enabled state.</param>
        private void SetRunButton(bool blnEnabled)
        {
            // Called from both the UI thread and the timer thread; off the UI thread it re-posts
            // itself with BeginInvoke.
            if (this.btnRun.InvokeRequired)
            {
                SetEnabled method = new SetEnabled(this.SetRunButton);
                this.BeginInvoke(method, new object[] { blnEnabled });
            }
            else
            {
                // Run, Velocity and the unit list change together, so the units used to scale the
                // graphs at the start stay fixed for the run.
                this.btnRun.Enabled = blnEnabled;
                this.btnVelocity.Enabled = blnEnabled;
                this.cmbFlowUnits.Enabled = blnEnabled;
            }
        }

        /// <summary>
        /// Thread safe set of stop button.
        /// </summary>
        /// <param name="blnEnabled">Button enabled state.</param>
        private void SetStopButton(bool blnEnabled)
        {
            // Same marshalling as SetRunButton.
            if (this.btnStop.InvokeRequired)
            {
                SetEnabled method = new SetEnabled(this.SetStopButton);
                this.BeginInvoke(method, new object[] { blnEnabled });
            }
            else
            {
                this.btnStop.Enabled = blnEnabled;
            }
        }

        /// <summary>
        /// Update the sample rate.
        /// </summary>
        /// <param name="sender">Initiating instance.</param>
        /// <param name="e">Event arguments.</param>
        private void numSampleRate_ValueChanged(object sender, EventArgs e)
        {
            // The control limits this to 10 to 5000 in steps of 10, so readings are at least 10 ms
            // apart.
            this.intSampleRate = (int)this.numSampleRate.Value;
        }

        /// <summary>
        /// Update the number of samples averaged.
        /// </summary>
        /// <param name="sender">Initiating instance.</param>
        /// <param name="e">Event arguments.</param>
        private void numSamples_ValueChanged(object sender, EventArgs e)
        {
            // Restarts the window count; the average graph is resized only at the next Run or
            // Velocity.
            this.intUpdateSamples = (int)this.numSamples.Value;
            this.intCurrentSample = 0;
        }

        /// <summary>
        /// Process the closing event.
        /// </summary>
        /// <param name="sender">Sending instance.</param>
        /// <param name="e">Event arguments.</param>
        private void CurrentFlow_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Skipped if a teardown is already under way.
            if (!this.blnStopping)
            {
                // blnStopping makes any later tick skip its reading and not re-arm, which ends the
                // timer loop; clearing blnStop keeps Profile_ProfileFinished from tearing down a
                // second time.
                this.blnStop = false;
                this.blnStopping = true;

                // Energy saving is turned back on only if a run turned it off.
                if (this.blnReEnableEnergySaving)
                {
                    lock (this.m_Probe)
                    {
                        this.blnReEnableEnergySaving = false;
                        this.m_Probe.SetEnergySaving(true);
                    }
                }

                // A velocity run still going gets its pipe diameter back, as the stop path does.
                if (this.blnVelocity && this.timerProfile != null)
                {
                    lock (this.m_Probe)
                    {
                        this.m_Probe.SetPipeDiameter(OriginalPipeDiameter);
                    }
                }

                // Disconnects under the same lock a reading would hold.
                lock (this.m_Probe)
                {
                    this.m_Probe.Disconnect();
                }
            }
        }

        /// <summary>
        /// The profile finished event.
        /// </summary>
        public delegate void ProfileFinishedEvent(object sender, EventArgs args);

        #endregion

        /// <summary>
        /// Applies from the next reading; the list is disabled while a run is active.
        /// </summary>
        private void cmbFlowUnits_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.m_UserFlow = this.cmbFlowUnits.SelectedItem as Valmebex.Measure.FlowUnit;
        }
    }
}
