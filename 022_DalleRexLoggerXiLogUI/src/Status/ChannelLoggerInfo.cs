/*
 * Shows one board's flow, flow total and pressure readings in labels taken from a BoardProperties.
 * UpdateData copies the values and units from the board into the labels, then ShowHideControls
 * decides which groups are visible. That choice depends on the ShowValues bit mask and on the
 * channel counts of the XiLog's logger type. ShowValues must be set before UpdateData or ResetData
 * runs for a new mask to take effect, because visibility is only recalculated there.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Valmebex.Logger.XiLog.HW;
using Valmebex.Logger.XiLog.HW.Properties;

using DalleRex.Logger.XiLog;
using DalleRex.Logger.XiLog.UI;
using DalleRex.Logger.XiLog.UI.Interfaces;

namespace DalleRex.Logger.XiLog.UI.Status
{
	/// <summary>
	/// Summary description for ChannelLoggerInfo.
	/// </summary>
	public class ChannelLoggerInfo : System.Windows.Forms.UserControl, IUpdate
	{
		/// <summary>
		/// Source of every displayed value; it is null after the parameterless constructor until
		/// another path supplies it.
		/// </summary>
		private BoardProperties m_Board;
		private XiLogProperties m_XiLog;
		private System.Windows.Forms.Label m_lblFT;
		private System.Windows.Forms.Label m_lblFlowTotalValue;
		private System.Windows.Forms.Label m_lblPressureValue;
		private System.Windows.Forms.Label m_lblPressureUnits;
		private System.Windows.Forms.Label m_lblFlowValue;
		private System.Windows.Forms.Label m_lblFlowUnits;
		private System.Windows.Forms.Label m_lblPressure;
		private System.Windows.Forms.Label m_lblFlow;
		/// <summary>
		/// Fixed two decimals, so 12.345 is shown as "12.35".
		/// </summary>
		private const string DECIMAL_FORMAT = "F2";

		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Bit mask from the owner: bit 2 shows pressure and flow, bit 8 shows flow total; the
		/// other bits are ignored here.
		/// </summary>
		private int m_ShowValues = 0;

		public BoardProperties Board { get { return m_Board; } }
		public XiLogProperties XiLog { get { return m_XiLog; } set { m_XiLog = value; } }

		/// <summary>
		/// Chains to the parameterless constructor first so the labels exist before UpdateData
		/// writes to them.
		/// </summary>
		public ChannelLoggerInfo(BoardProperties board, XiLogProperties xiLog)
			:this()
		{
			m_Board = board;
			m_XiLog = xiLog;

			// With ShowValues still 0 at this point, every reading group starts hidden.
			UpdateData();
		}
		public ChannelLoggerInfo()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			m_lblFlowUnits.Text = "";
			m_lblPressureUnits.Text = "";
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChannelLoggerInfo));
			this.m_lblPressure = new System.Windows.Forms.Label();
			this.m_lblFlow = new System.Windows.Forms.Label();
			this.m_lblFT = new System.Windows.Forms.Label();
			this.m_lblFlowTotalValue = new System.Windows.Forms.Label();
			this.m_lblPressureValue = new System.Windows.Forms.Label();
			this.m_lblPressureUnits = new System.Windows.Forms.Label();
			this.m_lblFlowValue = new System.Windows.Forms.Label();
			this.m_lblFlowUnits = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// m_lblPressure
			// 
			this.m_lblPressure.AccessibleDescription = null;
			this.m_lblPressure.AccessibleName = null;
			resources.ApplyResources(this.m_lblPressure, "m_lblPressure");
			this.m_lblPressure.Font = null;
			this.m_lblPressure.Name = "m_lblPressure";
			// 
			// m_lblFlow
			// 
			this.m_lblFlow.AccessibleDescription = null;
			this.m_lblFlow.AccessibleName = null;
			resources.ApplyResources(this.m_lblFlow, "m_lblFlow");
			this.m_lblFlow.Font = null;
			this.m_lblFlow.Name = "m_lblFlow";
			// 
			// m_lblFT
			// 
			this.m_lblFT.AccessibleDescription = null;
			this.m_lblFT.AccessibleName = null;
			resources.ApplyResources(this.m_lblFT, "m_lblFT");
			this.m_lblFT.Font = null;
			this.m_lblFT.Name = "m_lblFT";
			// 
			// m_lblFlowTotalValue
			// 
			this.m_lblFlowTotalValue.AccessibleDescription = null;
			this.m_lblFlowTotalValue.AccessibleName = null;
			resources.ApplyResources(this.m_lblFlowTotalValue, "m_lblFlowTotalValue");
			this.m_lblFlowTotalValue.Font = null;
			this.m_lblFlowTotalValue.Name = "m_lblFlowTotalValue";
			// 
			// m_lblPressureValue
			// 
			this.m_lblPressureValue.AccessibleDescription = null;
			this.m_lblPressureValue.AccessibleName = null;
			resources.ApplyResources(this.m_lblPressureValue, "m_lblPressureValue");
			this.m_lblPressureValue.Font = null;
			this.m_lblPressureValue.Name = "m_lblPressureValue";
			// 
			// m_lblPressureUnits
			// 
			this.m_lblPressureUnits.AccessibleDescription = null;
			this.m_lblPressureUnits.AccessibleName = null;
			resources.ApplyResources(this.m_lblPressureUnits, "m_lblPressureUnits");
			this.m_lblPressureUnits.Font = null;
			this.m_lblPressureUnits.Name = "m_lblPressureUnits";
			// 
			// m_lblFlowValue
			// 
			this.m_lblFlowValue.AccessibleDescription = null;
			this.m_lblFlowValue.AccessibleName = null;
			resources.ApplyResources(this.m_lblFlowValue, "m_lblFlowValue");
			this.m_lblFlowValue.Font = null;
			this.m_lblFlowValue.Name = "m_lblFlowValue";
			// 
			// m_lblFlowUnits
			// 
			this.m_lblFlowUnits.AccessibleDescription = null;
			this.m_lblFlowUnits.AccessibleName = null;
			resources.ApplyResources(this.m_lblFlowUnits, "m_lblFlowUnits");
			this.m_lblFlowUnits.Font = null;
			this.m_lblFlowUnits.Name = "m_lblFlowUnits";
			// 
			// ChannelLoggerInfo
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.Controls.Add(this.m_lblFlowTotalValue);
			this.Controls.Add(this.m_lblFlowUnits);
			this.Controls.Add(this.m_lblFlowValue);
			this.Controls.Add(this.m_lblPressureUnits);
			this.Controls.Add(this.m_lblPressureValue);
			this.Controls.Add(this.m_lblFT);
			this.Controls.Add(this.m_lblPressure);
			this.Controls.Add(this.m_lblFlow);
			this.Font = null;
			this.Name = "ChannelLoggerInfo";
			this.ResumeLayout(false);

		}
		#endregion

		public override string ToString()
		{
			string Name = "";
			if(m_Board != null)
			{
				switch(m_Board.Board)
				{
					case BoardProperties.BoardType.Master:	Name = XiLogRes.GetResourceString("srMaster")	; break;
					case BoardProperties.BoardType.Slave:	Name = XiLogRes.GetResourceString("srSlave")	; break;
					// Any board type other than Master or Slave is also captioned with the master
					// string.
					default:								Name = XiLogRes.GetResourceString("srMaster")	; break;
				}
				return Name;
			}
			return base.ToString ();
		}
		/// <summary>
		/// Text is read-only and always follows the board type, so containers listing this control
		/// show "Master" or "Slave" rather than a stored caption.
		/// </summary>
		public override string Text { get {return ToString();} }

		public int ShowValues { set { m_ShowValues = value; } }

		/// <summary>
		/// Reports whether the flow group is visible, which is what ShowHideControls decided for
		/// bit 2 and the digital channel count.
		/// </summary>
		public bool GetTotalFlow()
		{
			return m_lblFlowUnits.Visible;
		}

		#region IUpdate Members

		/// <summary>
		/// Failures, such as a null board or XiLog, are logged and not rethrown, leaving the labels
		/// partly updated.
		/// </summary>
		public void UpdateData()
		{
			try
			{
				m_lblFlowTotalValue.Text = m_Board.FlowTotal.ToString(DECIMAL_FORMAT);
				m_lblFlowValue.Text = m_Board.Flow.ToString(DECIMAL_FORMAT);
				m_lblFlowUnits.Text = m_Board.FlowDataUnit;

				// The pressure caption is looked up as "sr" plus the board's description, so each
				// description needs a matching resource string.
				m_lblPressure.Text = XiLogRes.GetResourceString("sr" + m_Board.PressureDepthDescription);
				m_lblPressureValue.Text = m_Board.Pressure.ToString(DECIMAL_FORMAT);
				m_lblPressureUnits.Text = m_Board.PressureDataUnit;

				ShowHideControls();
			}
			catch(Exception e)
			{
				XiLogLoggerPlugIn.LogError(this, e);
			}
		}

		private void ShowHideControls()
		{
			// Bit 2 switches on both the pressure and the flow groups; the channel count can still
			// force either one off.
			bool Show = (m_ShowValues & 2) > 0;
			// A logger type with no analogue channels never shows pressure, whatever the mask
			// says.
			if(XiLog.LoggerType.NumberAnalogueChannels == 0) Show = false;

			m_lblPressure.Visible = Show;
			m_lblPressureValue.Visible = Show;
			m_lblPressureUnits.Visible = Show;

			Show = (m_ShowValues & 2) > 0;
			if(XiLog.LoggerType.NumberDigitalChannels == 0) Show = false;

			m_lblFlow.Visible = Show;
			m_lblFlowValue.Visible = Show;
			m_lblFlowUnits.Visible = Show;

			// Worked case: mask 10 (2|8) with 0 analogue and 3 digital channels hides pressure and
			// shows flow and flow total.
			Show = (m_ShowValues & 8) > 0;
			m_lblFT.Visible = Show;
			m_lblFlowTotalValue.Visible = Show;
		}
		/// <summary>
		/// Clears the board's values first, then reloads the labels from the cleared board and
		/// repaints at once.
		/// </summary>
		public void ResetData()
		{
			Board.Reset();
			UpdateData();
			Refresh();
		}

		#endregion
	}
}
