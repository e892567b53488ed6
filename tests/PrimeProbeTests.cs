using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DalleRex.PlugIn;
using Valmebex.Logger.PrimeMag.UI;
using Valmebex.Logger.PrimeProbe2;
using Valmebex.Logger.PrimeProbe2.UI;
using Xunit;
using static DalleRex.Tests.TestSupport;

namespace DalleRex.Tests
{
	/// <summary>
	/// 008's Current Totals and 010's Current Flow windows, opened from the program's Tools menu, over the
	/// PrimeProbe2Logger (036) and the simulated probe (stubs/DeviceSimulator/PrimeProbe2.cs) on a socat pty pair;
	/// the program's end is COM52 (setting PrimeProbe2/Port, DALLEREX_COM52 read by the kernel32 stand-in).
	/// </summary>
	public class PrimeProbeTests : IDisposable
	{
		private const int cfPort = 52;
		private readonly TempFolder m_objFolder = new TempFolder("probe-", true);
		private readonly TempSettings m_objSettings;
		private readonly DeviceLine m_objLine;
		private readonly DeviceSimulator.PrimeProbe2 m_objSim = new DeviceSimulator.PrimeProbe2();
		private readonly AppMainForm m_objHost;

		public PrimeProbeTests()
		{
			m_objSettings = new TempSettings(Path.Combine(m_objFolder.Folder, "settings.xml"));
			new Valmebex.Utilities.ConfigFile().SetInteger(PrimeProbe2Logger.SETTINGS_SECTION, "Port", cfPort);
			m_objLine = new DeviceLine(m_objFolder.Folder, cfPort, m_objSim.Serve);
			m_objHost = new AppMainForm(Path.Combine(m_objFolder.Folder, "data"));
			m_objHost.Show();
		}

		public void Dispose()
		{
			m_objHost.Dispose();
			m_objLine.Dispose();
			m_objSettings.Dispose();
			m_objFolder.Dispose();
		}

		/// <summary>Opens the window from the Tools menu item of the plug-in.</summary>
		private T Open<T>(Type a_objPlugInType, string a_sMenuText) where T : Form
		{
			IPlugBI objPlugIn = m_objHost.PlugIns.Single(p => p.GetType() == a_objPlugInType);
			MenuItem objTools = m_objHost.Menu.MenuItems.Cast<MenuItem>().Single(m => m.Text == "&Tools");
			objTools.MenuItems.Cast<MenuItem>().Single(m => m.Text == a_sMenuText).PerformClick();
			return (T)m_objHost.GetPlugInForm(objPlugIn, 1);
		}

		private static T Field<T>(Form a_objForm, string a_sName)
		{
			return (T)a_objForm.GetType().GetField(a_sName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(a_objForm);
		}

		[Fact]
		public void CurrentTotals_RunShowsTotalsAndAlarmsAndFollowsThem_StopRestoresEnergySavingAndDisconnects()
		{
			m_objSim.Velocity = 0;
			m_objSim.Alarms = DeviceSimulator.PrimeProbe2.AlarmLowBattery;
			CurrentTotals objForm = Open<CurrentTotals>(typeof(CurrentTotalsPlugIn), "Current Totals...");
			PrimeProbe2Logger objProbe = Field<PrimeProbe2Logger>(objForm, "m_Probe");
			Label objTotal = Field<Label>(objForm, "lblTotalPosValue");
			ListBox objAlarms = Field<ListBox>(objForm, "lbAlarms");

			Field<Button>(objForm, "btnRun").PerformClick();

			WaitFor(() => objTotal.Text != "", "the totals");
			Assert.False(m_objSim.EnergySaving);
			Assert.Equal((1234.5).ToString("F3") + " m3", objTotal.Text);
			Assert.Equal((234.5).ToString("F3") + " m3", Field<Label>(objForm, "lblPartialPosValue").Text);
			Assert.Equal((1.25).ToString("F3") + " m3", Field<Label>(objForm, "lblPartialNegValue").Text);
			Assert.Equal((12.75).ToString("F3") + " m3", Field<Label>(objForm, "lblTotalNegValue").Text);
			Assert.Equal(new[] { "Low battery" }, objAlarms.Items.Cast<string>());

			// reverse flow: the negative totals grow and the alarm shows; the low battery alarm goes
			m_objSim.Alarms = 0;
			m_objSim.Velocity = -2;
			WaitFor(() => objAlarms.Items.Cast<string>().SequenceEqual(new[] { "Reverse flow" }), "the reverse flow alarm");
			string sNegative = Field<Label>(objForm, "lblTotalNegValue").Text;
			WaitFor(() => Field<Label>(objForm, "lblTotalNegValue").Text != sNegative, "the negative total to follow");

			Field<Button>(objForm, "btnStop").PerformClick();

			WaitFor(() => Field<Button>(objForm, "btnRun").Enabled, "the stop");
			Assert.True(m_objSim.EnergySaving);
			Assert.False(objProbe.SerialPort.IsConnected);
			objForm.Close();
		}

		/// <summary>
		/// Live and averaged flow in the unit picked, the probe's flow rising by a step at each reading: the live
		/// value is the last reading converted, and successive averages of numSamples readings lie numSamples steps
		/// apart (numSamples + 1 if an average took one reading too many).
		/// </summary>
		[Theory]
		[InlineData(11, FlowUnit_m3perhour, 3.6)]
		[InlineData(25, FlowUnit_lpersecond, 1 / 3.6)]
		public void CurrentFlow_ShowsLiveAndAveragedFlowInTheUnitPicked(int a_nProbeUnits, int a_nPickedUnits, double a_dFactor)
		{
			const int cnSamples = 3;
			m_objSim.FlowUnits = a_nProbeUnits;
			m_objSim.PipeDiameter = 100;
			m_objSim.VelocityStep = 0.01;
			CurrentFlow objForm = Open<CurrentFlow>(typeof(CurrentFlowPlugIn), "Current Flow...");
			Field<ComboBox>(objForm, "cmbFlowUnits").SelectedIndex = a_nPickedUnits;
			Field<NumericUpDown>(objForm, "numSamples").Value = cnSamples;
			ProfileGraph objAverages = Field<ProfileGraph>(objForm, "graphAverageFlow");

			Field<Button>(objForm, "btnRun").PerformClick();

			WaitFor(() => Field<Label>(objForm, "txtAverageFlow").Text != "" && objAverages.Values.Skip(objAverages.Values.Length - 2).All(v => v != 0), "two averages");
			Field<Button>(objForm, "btnStop").PerformClick();
			WaitFor(() => Field<Button>(objForm, "btnRun").Enabled, "the stop");
			Application.DoEvents();

			// the probe's flow per step of velocity, in its own units
			double dStep = m_objSim.FlowLitresPerSecond(m_objSim.VelocityStep) * (a_nProbeUnits == 25 ? 3.6 : 1);
			double[] arAverages = objAverages.Values.Skip(objAverages.Values.Length - 2).ToArray();
			// the shown averages have two decimals
			Assert.InRange(arAverages[1] - arAverages[0], cnSamples * dStep * a_dFactor - 0.011, cnSamples * dStep * a_dFactor + 0.011);
			double dLive = double.Parse(Field<Label>(objForm, "txtFlow").Text);
			Assert.InRange(dLive, arAverages[1], arAverages[1] + (cnSamples + 1) * dStep * a_dFactor);
			Assert.Equal(a_nPickedUnits == FlowUnit_m3perhour ? "m3/h" : "l/s", Field<Label>(objForm, "lblFlow").Text);
			Assert.True(m_objSim.EnergySaving);
			objForm.Close();
		}

		private const int FlowUnit_lpersecond = (int)Valmebex.Measure.FlowUnit.Units.lpersecond;
		private const int FlowUnit_m3perhour = (int)Valmebex.Measure.FlowUnit.Units.m3perhour;

		/// <summary>
		/// A velocity run with energy saving already off: sampling starts all the same, the probe gives the
		/// velocity (pipe diameter 0; its flow units m3/h are not taken for the velocity's) and Stop puts the
		/// diameter back.
		/// </summary>
		[Fact]
		public void CurrentFlow_VelocityRunWithEnergySavingOff_SamplesTheVelocityAndRestoresTheDiameter()
		{
			m_objSim.EnergySaving = false;
			m_objSim.FlowUnits = (int)Valmebex.Measure.FlowUnit.Units.m3perhour;
			m_objSim.Velocity = 1.5;
			CurrentFlow objForm = Open<CurrentFlow>(typeof(CurrentFlowPlugIn), "Current Flow...");
			Field<ComboBox>(objForm, "cmbFlowUnits").SelectedIndex = (int)Valmebex.Measure.FlowUnit.Units.MetresPerSecond;

			Field<Button>(objForm, "btnVelocity").PerformClick();

			WaitFor(() => Field<Label>(objForm, "txtFlow").Text != "", "the velocity");
			Assert.Equal(0, m_objSim.PipeDiameter);
			Assert.Equal(1.5.ToString("F2"), Field<Label>(objForm, "txtFlow").Text);
			Field<Button>(objForm, "btnStop").PerformClick();
			WaitFor(() => Field<Button>(objForm, "btnRun").Enabled, "the stop");
			Assert.Equal(150, m_objSim.PipeDiameter);
			Assert.False(m_objSim.EnergySaving);
			Assert.False(Field<PrimeProbe2Logger>(objForm, "m_Probe").SerialPort.IsConnected);

			// closed during a velocity run, the window gives the diameter back too
			Field<Button>(objForm, "btnVelocity").PerformClick();
			WaitFor(() => m_objSim.PipeDiameter == 0, "the velocity run");
			objForm.Close();
			Assert.Equal(150, m_objSim.PipeDiameter);
		}

		/// <summary>A probe of another software version is not sampled: the window lets it go and offers Run again.</summary>
		[Fact]
		public void CurrentFlow_ProbeOfAnotherVersion_IsNotSampled()
		{
			m_objSim.SoftwareVersion = 3.2;
			CurrentFlow objForm = Open<CurrentFlow>(typeof(CurrentFlowPlugIn), "Current Flow...");

			Field<Button>(objForm, "btnRun").PerformClick();

			WaitFor(() => Field<Button>(objForm, "btnRun").Enabled, "Run to come back");
			Assert.False(Field<Button>(objForm, "btnStop").Enabled);
			Assert.Null(Field<System.Threading.Timer>(objForm, "timerProfile"));
			Assert.False(Field<PrimeProbe2Logger>(objForm, "m_Probe").SerialPort.IsConnected);
			Assert.True(m_objSim.EnergySaving);
			objForm.Close();
		}

		/// <summary>An error reply of the probe throws with its code; a probe that does not answer, after the time-out.</summary>
		[Fact]
		public void Probe_ErrorReplyAndNoAnswer_Throw()
		{
			using (PrimeProbe2Logger objProbe = new PrimeProbe2Logger(Valmebex.Logger.CommsType.Serial))
			{
				objProbe.SerialPort.TimeoutPeriod = 2;
				Assert.True(objProbe.Connect(null, cfPort));
				Valmebex.Logger.Text.TextLoggerResponseException ex = Assert.Throws<Valmebex.Logger.Text.TextLoggerResponseException>(() => objProbe.SetPipeDiameter(-5));
				Assert.Equal((Valmebex.Logger.LoggerResponseError)DeviceSimulator.PrimeProbe2.ErrBadParameter, ex.LoggerError);
				Assert.Equal(150, objProbe.GetPipeDiameter());

				m_objSim.Silent = true;
				Stopwatch objWatch = Stopwatch.StartNew();
				Assert.Throws<Valmebex.Logger.Text.LoggerNotRespondingException>(() => objProbe.GetFlowRateValueTechnicalUnits());
				Assert.InRange(objWatch.ElapsedMilliseconds, 1500, 6000);
			}
		}
	}
}
