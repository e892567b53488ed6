/*
 * Tests the meter's stored-data dump parser and the round trip of its settings through XML. With
 * no serial port, ReadDump works by reflection: it sets the reading-back flag, fetches the private
 * DataReceived delegate of the meter's Comms object and invokes it once per line. It then returns
 * the meter's private list of recordings. The same dump is given with English headers and with
 * French ones (comma decimals, '?' for accented letters), and both must parse to the same values.
 * Further cases feed a malformed header line and parse with no progress subscriber.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Xml;
using DalleRex.CommonData;
using Valmebex.Meters.PrimeFlo;
using Xunit;

namespace DalleRex.Tests
{
	/// <summary>
	/// 009 Valmebex.Meters.PrimeFlo: the stored-data dump parser and the meter settings kept in the logger config.
	/// Mono never raises SerialPort.DataReceived (and opens a pty only with the ptyserial stand-in preloaded), so the
	/// read-back through the simulated meter cannot run here; the dump is handed line by line to the Comms event that
	/// the port's handler would raise.
	/// </summary>
	public class PrimeFloTests
	{
		/// <summary>
		/// Flags for reaching the private instance fields that the dump reader sets and reads.
		/// </summary>
		private const BindingFlags PRIVATE = BindingFlags.NonPublic | BindingFlags.Instance;

		/// <summary>
		/// Two device blocks: F601 with three values, one of them unreadable, and F602 with one
		/// value. The dashed line closes the dump.
		/// </summary>
		private static readonly string[] M_ENGLISH = new string[]
		{
			"\\DEVICE:F601", "\\MODE:TRANSIT", "DATE            :24.03.2015", "TIME            :10:20:30",
			"par.record      :1", "Meas. Point No. :12", "Outer Diameter  :114.3 mm", "Wall Thickness  :6.02 mm",
			"Roughness       :0.4 mm", "Pipe Material   :CARBON STEEL", "Lining          :WITHOUT",
			"Medium Temperat.:10 C", "Medium          :WATER", "Transducer Type :CDM2NZ7", "Sound Path      :2 NUM",
			"Transd. Distance:39.7 mm", "Damping         :10 s", "Full-Scale Val. :100.0 m3/h",
			"Current Loop    :4/20 mA", "Storage Rate    :AVERAGE 00:15:00", "Physic. Quant.  :VOLUME FLOW",
			"Unit Of Measure :[m3/h]/[m3]", "Numb.Of Meas.Val:3", "\\DATA", "12.50;", "???;", "13.75;",
			"\\DEVICE:F602", "Numb.Of Meas.Val:1", "\\DATA", "7.5;", "----------"
		};

		// The meter's accented letters arrive as '?' through the port's ASCII encoding.
		private static readonly string[] M_FRENCH = new string[]
		{
			"\\DEVICE:F601", "\\MODE:TRANSIT", "DATE            :24.03.2015", "HEURE           :10:20:30",
			"Jeu param?tres  :1", "Point de Mesure: 12", "Diam?tre ext.   :114,3 mm", "Epaisseur paroi :6,02 mm",
			"Rugosit?        :0,4 mm", "Mat?riau tuyau  :CARBON STEEL", "Rev?tement      :WITHOUT",
			"Temp?rat. fluide:10 C", "Fluide          :WATER", "Type capteur    :CDM2NZ7", "Trajet sonique  :2 NUM",
			"Ecart capteurs  :39,7 mm", "Amortissement   :10 s", "Limite sup plage:100,0 m3/h",
			"Mode boucle cour:4/20 mA", "Taux d'enreg.   :AVERAGE 00:15:00", "Grandeur mes.   :VOLUME FLOW",
			"Unit? de mesure :[m3/h]/[m3]", "Nomb. Val. Mes. :3", "\\DATA", "12,50;", "???;", "13,75;",
			"\\DEVICE:F602", "Nomb. Val. Mes. :1", "\\DATA", "7,5;", "----------"
		};

		/// <summary>
		/// Does what ReceiveData does before it sends its request, then raises the Comms DataReceived event for
		/// each line as the port's handler would, and gives the recordings the meter object has collected.
		/// </summary>
		private static List<PrimeFloStorage> ReadDump(PrimeFlo a_objPrimeFlo, string[] a_sLines)
		{
			// Set before any line arrives, in the same order that ReceiveData follows before it
			// sends its request.
			typeof(PrimeFlo).GetField("m_blnReadingBack", PRIVATE).SetValue(a_objPrimeFlo, true);
			object objComms = typeof(PrimeFlo).GetField("flocomms", PRIVATE).GetValue(a_objPrimeFlo);
			// DataReceived is a field-like event, so its backing delegate sits in a private field
			// of the same name.
			Delegate objDataReceived = (Delegate)typeof(Comms).GetField("DataReceived", PRIVATE).GetValue(objComms);
			foreach (string sLine in a_sLines)
			{
				// DynamicInvoke passes the line as the single argument to every subscriber in
				// turn.
				objDataReceived.DynamicInvoke(sLine);
			}
			// This is the meter's own list, holding everything collected from the lines above.
			return (List<PrimeFloStorage>)typeof(PrimeFlo).GetField("deviceStorage", PRIVATE).GetValue(a_objPrimeFlo);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void ParsesTheStoredDataDump(bool a_bFrench)
		{
			PrimeFlo objPrimeFlo = new PrimeFlo(99);
			List<string> sFailures = new List<string>();
			// Each failure is recorded with its field name and message, so an empty list means
			// every header line parsed.
			objPrimeFlo.ReadbackFailed += (ex, name) => sFailures.Add(name + " " + ex.Message);
			List<object> objTexts = new List<object>();
			objPrimeFlo.ReadbackProgress += (type, update) => { if (type == PrimeFlo.UpdateType.Text) objTexts.Add(update); };

			List<PrimeFloStorage> objRecordings = ReadDump(objPrimeFlo, a_bFrench ? M_FRENCH : M_ENGLISH);

			Assert.Empty(sFailures);
			// The first text progress update announces the header stage.
			Assert.Equal("Header..", objTexts[0]);
			Assert.Equal(2, objRecordings.Count);
			PrimeFloConfig objConfig = objRecordings[0].Config;
			Assert.Equal("F601", objConfig.Device);
			Assert.Equal("TRANSIT", objConfig.Mode);
			// The header date is read day first in its dotted form, and the time is kept apart in
			// StartTime.
			Assert.Equal(new DateTime(2015, 3, 24), objConfig.StartDate);
			Assert.Equal(new TimeSpan(10, 20, 30), objConfig.StartTime);
			Assert.Equal(12, objConfig.MeasPointNo);
			// The French dump writes 114,3, so the number parsing must accept the dump's decimal
			// comma and give the same 114.3.
			Assert.Equal(114.3, objConfig.OuterDiameter);
			Assert.Equal(39.7, objConfig.TransDistance);
			Assert.Equal("10 C", objConfig.MediumTemp);
			Assert.Equal("WATER", objConfig.Medium);
			Assert.Equal(10, objConfig.Damping);
			Assert.Equal(100.0, objConfig.FullScaleValue);
			Assert.Equal("m3/h", objConfig.FullScaleUnits);
			// "AVERAGE 00:15:00" gives the interval, and "[m3/h]/[m3]" maps to the m3perhr unit.
			Assert.Equal(TimeSpan.FromMinutes(15), objConfig.Interval);
			Assert.Equal(DataUnitsEnum.m3perhr, (DataUnitsEnum)objConfig.UnitofMeasure);
			// The "???" reading becomes -9999.99, so an unreadable value keeps its place and the
			// block still holds three values.
			Assert.Equal(new double[] { 12.5, -9999.99, 13.75 }, objRecordings[0].LoggedData);
			Assert.Equal("F602", objRecordings[1].Config.Device);
			// The second \\DEVICE line starts a new recording, whose header has only the values
			// count.
			Assert.Equal(new double[] { 7.5 }, objRecordings[1].LoggedData);
		}

		[Fact]
		public void ABadHeaderLineFailsTheReadbackAndStopsStoringReadings()
		{
			PrimeFlo objPrimeFlo = new PrimeFlo(99);
			List<string> sFailures = new List<string>();
			objPrimeFlo.ReadbackFailed += (ex, name) => sFailures.Add(name);
			objPrimeFlo.ReadbackProgress += (type, update) => { };

			List<PrimeFloStorage> objRecordings = ReadDump(objPrimeFlo, new string[] { "\\DEVICE:F601", "TIME:10:20", "Numb.Of Meas.Val:1", "\\DATA", "7.5;" });

			// "TIME:10:20" has no seconds. The failure name joins the field with the text that
			// could not be parsed.
			Assert.Equal(new string[] { "TIME : parsing: 10:20" }, sFailures);
			// The values count after the bad line is still read, but 7.5 is not stored once the
			// readback has failed.
			Assert.Equal(1, objRecordings[0].Config.NoOfValues);
			Assert.Empty(objRecordings[0].LoggedData);
		}

		[Fact]
		public void ParsesTheDumpWithNoProgressHandler()
		{
			PrimeFlo objPrimeFlo = new PrimeFlo(99);
			List<string> sFailures = new List<string>();
			// No ReadbackProgress handler is attached, so parsing must not depend on one being
			// present.
			objPrimeFlo.ReadbackFailed += (ex, name) => sFailures.Add(name + " " + ex.Message);

			List<PrimeFloStorage> objRecordings = ReadDump(objPrimeFlo, M_ENGLISH);

			Assert.Empty(sFailures);
			Assert.Equal(2, objRecordings.Count);
			Assert.Equal(new double[] { 7.5 }, objRecordings[1].LoggedData);
		}

		[Fact]
		public void SavesAndLoadsTheMeterSettings()
		{
			CultureInfo objCulture = Thread.CurrentThread.CurrentCulture;
			// Set to en-US so that values such as 114.3 and 100.00 are written and read with a
			// decimal point. The old culture is restored in finally.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
			try
			{
				PrimeFloConfig objConfig = new PrimeFloConfig();
				objConfig.SiteName = "Weir Road";
				objConfig.Device = "F601";
				objConfig.StartDate = new DateTime(2015, 3, 24);
				objConfig.StartTime = new TimeSpan(10, 20, 30);
				objConfig.MeasPointNo = 12;
				objConfig.OuterDiameter = 114.3;
				objConfig.PipeMaterial = "CARBON STEEL";
				objConfig.FullScaleValue = 100.0;
				objConfig.FullScaleUnits = "m3/h";
				objConfig.UnitofMeasure = new DataUnitsType(DataUnitsEnum.m3perhr);
				objConfig.Interval = TimeSpan.FromMinutes(15);
				objConfig.NoOfValues = 3;
				XmlDocument objDocument = new XmlDocument();
				// The document is reloaded from its text, so the round trip passes through the
				// serialized form.
				objDocument.LoadXml(objConfig.CreateXmlDoc().OuterXml);

				PrimeFloConfig objLoaded = new PrimeFloConfig();
				objLoaded.LoadXMLData(objDocument);

				Assert.Equal("Weir Road", objLoaded.SiteName);
				Assert.Equal("F601", objLoaded.Device);
				Assert.Equal(new DateTime(2015, 3, 24), objLoaded.StartDate);
				Assert.Equal(new TimeSpan(10, 20, 30), objLoaded.StartTime);
				Assert.Equal(12, objLoaded.MeasPointNo);
				Assert.Equal(114.3, objLoaded.OuterDiameter);
				Assert.Equal("CARBON STEEL", objLoaded.PipeMaterial);
				Assert.Equal(DataUnitsEnum.m3perhr, (DataUnitsEnum)objLoaded.UnitofMeasure);
				Assert.Equal(TimeSpan.FromMinutes(15), objLoaded.Interval);
				Assert.Equal(3, objLoaded.NoOfValues);

				ArrayList objDetails = new ArrayList();
				Assert.True(objLoaded.GetCustomLoggerInfo("getreportsitedetails", ref objDetails));
				// Report details come as a flat list of label and value pairs. Mode was never set
				// and comes back empty.
				Assert.Equal(new object[] { "Device", "F601", "Mode", "" }, objDetails.GetRange(0, 4).ToArray());
				// Each value follows its label, so the value for Full Scale is 100.0 shown with
				// two decimals and its units.
				Assert.Equal("100.00 m3/h", objDetails[objDetails.IndexOf("Full Scale") + 1]);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = objCulture;
			}
		}
	}
}
