/*
 * Holds a meter's site, pipe, transducer and logging settings on top of the shared logger
 * configuration. Load and Save each call the base class first, then read or write the device
 * attributes and five child elements (Start, Parameters, Pipe, Transducer, Logging), so attribute
 * names and formats must stay matched between the two methods. GetCustomLoggerInfo turns the same
 * values into label and value pairs for a site-details report. Numbers and the start date go
 * through a LanguageConversion's format info in both directions, so Load parses what Save writes
 * with the same rules.
 */
using System;
using System.Xml;
using System.Collections;

using DalleRex.CommonLib;
using DalleRex.CommonData;

namespace Valmebex.Meters.PrimeFlo
{
    public class PrimeFloConfig : LoggerConfig
    {
        #region Members

        /// <summary>
        /// String settings default to empty, so a config that was never loaded saves empty
        /// attributes.
        /// </summary>
        private string m_strDevice = "";
        private string m_strMode = "";
        /// <summary>
        /// Holds only the date part of the start; the time of day is kept separately in m_tsStart
        /// and saved as its own attribute.
        /// </summary>
        private DateTime m_dtStart = DateTime.MinValue;
        private TimeSpan m_tsStart = TimeSpan.MinValue;
        private string m_strParRecord = "";
        private int m_intMeasPointNo = 0;
        private double m_dblOuterDiameter = 0;
        private double m_dblWallThickness = 0;
        private double m_dblRoughness = 0;
        private string m_strPipeMaterial = "";
        private string m_strLining = "";
        private string m_strMedium = "";
        private string m_strMediumTemp = "";
        private string m_strTransducerType = "";
        private string m_strSoundPath = "";
        private double m_dblTransDistance = 0;
        private int m_intDamping = 0;
        private double m_dblFullScaleValue = 0;
        private string m_strFullScaleUnits = "";
        private string m_str_CurrentLoop = "";
        private string m_strPhysicalQuantity = "";
        /// <summary>
        /// Defaults to C until Load replaces it from the UnitOfMeasure attribute.
        /// </summary>
        private DataUnitsType duUnitofMeasure = new DataUnitsType(DataUnitsEnum.C);
        /// <summary>
        /// One-second default until Load reads the Interval attribute.
        /// </summary>
        private TimeSpan m_tsInterval = TimeSpan.FromSeconds(1);
        private int m_intNoOfValues = 0;

        #endregion

        #region Properties

        public string Device
        {
            get { return m_strDevice; }
            set { m_strDevice = value; }
        }

        public string Mode
        {
            get { return m_strMode; }
            set { m_strMode = value; }
        }

        public TimeSpan StartTime
        {
            get { return m_tsStart; }
            set { m_tsStart = value; }
        }

        public DateTime StartDate
        {
            get { return m_dtStart; }
            set { m_dtStart = value; }
        }

        public string ParRecord
        {
            get { return m_strParRecord; }
            set { m_strParRecord = value; }
        }

        public int MeasPointNo
        {
            get { return m_intMeasPointNo; }
            set { m_intMeasPointNo = value; }
        }

        public double OuterDiameter
        {
            get { return m_dblOuterDiameter; }
            set { m_dblOuterDiameter = value; }
        }

        public double WallThickness
        {
            get { return m_dblWallThickness; }
            set { m_dblWallThickness = value; }
        }

        public double Roughness
        {
            get { return m_dblRoughness; }
            set { m_dblRoughness = value; }
        }

        public string PipeMaterial
        {
            get { return m_strPipeMaterial; }
            set { m_strPipeMaterial = value; }
        }

        public string Lining
        {
            get { return m_strLining; }
            set { m_strLining = value; }
        }

        public string Medium
        {
            get { return m_strMedium; }
            set { m_strMedium = value; }
        }

        public string MediumTemp
        {
            get { return m_strMediumTemp; }
            set { m_strMediumTemp = value; }
        }

        public string TransducerType
        {
            get { return m_strTransducerType; }
            set { m_strTransducerType = value; }
        }

        public string SoundPath
        {
            get { return m_strSoundPath; }
            set { m_strSoundPath = value; }
        }

        public double TransDistance
        {
            get { return m_dblTransDistance; }
            set { m_dblTransDistance = value; }
        }

        public int Damping
        {
            get { return m_intDamping; }
            set { m_intDamping = value; }
        }

        public double FullScaleValue
        {
            get { return m_dblFullScaleValue; }
            set { m_dblFullScaleValue = value; }
        }

        public string FullScaleUnits
        {
            get { return m_strFullScaleUnits; }
            set { m_strFullScaleUnits = value; }
        }

        public string CurrentLoop
        {
            get { return m_str_CurrentLoop; }
            set { m_str_CurrentLoop = value; }
        }

        public string PhysicalQuantity
        {
            get { return m_strPhysicalQuantity; }
            set { m_strPhysicalQuantity = value; }
        }

        public DataUnitsType UnitofMeasure
        {
            get { return duUnitofMeasure; }
            set { duUnitofMeasure = value; }
        }

        public TimeSpan Interval
        {
            get { return m_tsInterval; }
            set { m_tsInterval = value; }
        }

        public int NoOfValues
        {
            get { return m_intNoOfValues; }
            set { m_intNoOfValues = value; }
        }

        #endregion

        /// <summary>
        /// Sets LoggerFamily to the same PrimeFlo text that GetCustomSectionName returns.
        /// </summary>
        public PrimeFloConfig()
            : base()
        {
            LoggerFamily = "PrimeFlo";
        }

        #region Common Logger Config Overrides

        public override string GetCustomSectionName()
        {
            return "PrimeFlo";
        }

        public override bool GetCustomLoggerInfo(string strMessage, ref ArrayList arData)
        {
            bool blnHandled = false;

            // Exact, case-sensitive match. Any other message leaves arData untouched and returns
            // false.
            if (strMessage == "getreportsitedetails")
            {
                // Appends 23 pairs, label first and then value, so arData grows by 46 entries with
                // labels at even offsets from where it started.
                arData.Add(Language.srDevice);
                arData.Add(Device);
                arData.Add(Language.srMode);
                arData.Add(Mode);
                arData.Add(Language.srDate);
                // The date and time of day here use the current culture, unlike the fixed pattern
                // Save writes.
                arData.Add(StartDate.ToShortDateString());
                arData.Add(Language.srTime);
                arData.Add(StartTime.ToString());
                arData.Add(Language.srParRecord);
                arData.Add(ParRecord);
                arData.Add(Language.srMeasPointNo);
                arData.Add(MeasPointNo.ToString());
                arData.Add(Language.srOuterDiameter);
                // Lengths print with two decimals and a mm suffix, e.g. 114.3 becomes "114.30 mm",
                // with the decimal mark taken from the current culture.
                arData.Add(string.Format("{0:F2} mm", OuterDiameter));
                arData.Add(Language.srWallThickness);
                arData.Add(string.Format("{0:F2} mm", WallThickness));
                arData.Add(Language.srRoughness);
                arData.Add(string.Format("{0:F2} mm", Roughness));
                arData.Add(Language.srPipeMaterial);
                arData.Add(PipeMaterial);
                arData.Add(Language.srLining);
                arData.Add(Lining);
                arData.Add(Language.srMedium);
                arData.Add(Medium);
                arData.Add(Language.srMediumTemp);
                arData.Add(MediumTemp);
                arData.Add(Language.srTransducerType);
                arData.Add(TransducerType);
                arData.Add(Language.srSoundPath);
                arData.Add(SoundPath);
                arData.Add(Language.srTransDist);
                arData.Add(string.Format("{0:F2} mm", TransDistance));
                arData.Add(Language.srDamping);
                arData.Add(Damping.ToString());
                arData.Add(Language.srFullScale);
                // Value and unit share one entry, e.g. 10 with unit "m/s" gives "10.00 m/s".
                arData.Add(string.Format("{0:F2} {1}", FullScaleValue, FullScaleUnits));
                arData.Add(Language.srCurrentLoop);
                arData.Add(CurrentLoop);
                arData.Add(Language.srInterval);
                arData.Add(Interval.ToString());
                arData.Add(Language.srPhysicalQuantity);
                arData.Add(PhysicalQuantity);
                arData.Add(Language.srUnitOfMeasure);
                arData.Add(UnitofMeasure.ToString(true));
                arData.Add(Language.srNumberOfValues);
                arData.Add(NoOfValues.ToString());

                blnHandled = true;
            }

            return blnHandled;
        }

        /// <summary>
        /// The base section loads first. Each of the five child elements must exist, because [0] of
        /// an empty node list is null and the next GetAttribute then throws. A missing numeric
        /// attribute reads as an empty string, so its Parse throws FormatException.
        /// </summary>
        protected override void LoadXMLLoggerConfigSection(XmlElement objLoggerConfigElement)
        {
            LanguageConversion lc = new LanguageConversion();
            base.LoadXMLLoggerConfigSection(objLoggerConfigElement);

            Device = objLoggerConfigElement.GetAttribute("DeviceID");
            Mode = objLoggerConfigElement.GetAttribute("Mode");

            // GetElementsByTagName searches all descendants, and only the first match is used.
            XmlElement objStart = (objLoggerConfigElement.GetElementsByTagName("Start")[0] as XmlElement);
            // The date is parsed with lc.DateTimeFormat, the format Save writes it with
            // (dd/MM/yyyy), so the day and month order survives a save and load.
            StartDate = DateTime.Parse(objStart.GetAttribute("Date"), lc.DateTimeFormat);
            // Expects TimeSpan text as Save writes it, e.g. "08:30:00" for half past eight.
            StartTime = TimeSpan.Parse(objStart.GetAttribute("Time"));

            XmlElement objParameters = (objLoggerConfigElement.GetElementsByTagName("Parameters")[0] as XmlElement);
            ParRecord = objParameters.GetAttribute("ParRecord");
            // Integers are parsed with the current culture, the same way Save writes them.
            MeasPointNo = int.Parse(objParameters.GetAttribute("MeasPointNo"));

            XmlElement objPipe = (objLoggerConfigElement.GetElementsByTagName("Pipe")[0] as XmlElement);
            OuterDiameter = double.Parse(objPipe.GetAttribute("OuterDiameter"), lc.NumberFormat);
            WallThickness = double.Parse(objPipe.GetAttribute("WallThickness"), lc.NumberFormat);
            Roughness = double.Parse(objPipe.GetAttribute("Roughness"), lc.NumberFormat);
            PipeMaterial = objPipe.GetAttribute("Material");
            Lining = objPipe.GetAttribute("Lining");
            Medium = objPipe.GetAttribute("Medium");
            MediumTemp = objPipe.GetAttribute("MediumTemp");

            XmlElement objTransducer = (objLoggerConfigElement.GetElementsByTagName("Transducer")[0] as XmlElement);
            TransducerType = objTransducer.GetAttribute("Type");
            SoundPath = objTransducer.GetAttribute("SoundPath");
            TransDistance = double.Parse(objTransducer.GetAttribute("Distance"), lc.NumberFormat);
            Damping = int.Parse(objTransducer.GetAttribute("Damping"));
            FullScaleValue = double.Parse(objTransducer.GetAttribute("FullScaleValue"), lc.NumberFormat);
            FullScaleUnits = objTransducer.GetAttribute("FullScaleUnit");
            CurrentLoop = objTransducer.GetAttribute("CurrentLoop");

            XmlElement objLoggerConfig = (objLoggerConfigElement.GetElementsByTagName("Logging")[0] as XmlElement);
            // Interval round-trips through TimeSpan text, e.g. 15 minutes is stored as "00:15:00".
            Interval = TimeSpan.Parse(objLoggerConfig.GetAttribute("Interval"));
            // The attribute name includes the dots and must match Save exactly.
            PhysicalQuantity = objLoggerConfig.GetAttribute("Physic.Quant.");
            // If Parse returns anything other than a DataUnitsType, the as cast stores null.
            UnitofMeasure = DataUnitsType.Parse(objLoggerConfig.GetAttribute("UnitOfMeasure")) as DataUnitsType;
            NoOfValues = int.Parse(objLoggerConfig.GetAttribute("NoOfValues"));
        }

        /// <summary>
        /// The base section saves first. Children are appended on every call, so saving into an
        /// element that already has them leaves duplicates, and Load then reads the first of each.
        /// </summary>
        protected override void SaveXMLLoggerConfigSection(XmlElement objLoggerConfigElement)
        {
            LanguageConversion lc = new LanguageConversion();
            base.SaveXMLLoggerConfigSection(objLoggerConfigElement);

            objLoggerConfigElement.SetAttribute("DeviceID", Device);
            objLoggerConfigElement.SetAttribute("Mode", Mode);

            // Elements are created through XMLDocument, which must be the document that owns
            // objLoggerConfigElement, or AppendChild rejects them.
            XmlElement objStart = objLoggerConfigElement.AppendChild(XMLDocument.CreateElement("Start")) as XmlElement;
            // The / in the pattern is replaced by the date separator from lc's format info, which
            // Load also parses with.
            objStart.SetAttribute("Date", StartDate.ToString("dd/MM/yyyy", lc.DateTimeFormat));
            objStart.SetAttribute("Time", StartTime.ToString());

            XmlElement objParameters = objLoggerConfigElement.AppendChild(XMLDocument.CreateElement("Parameters")) as XmlElement;
            objParameters.SetAttribute("ParRecord", ParRecord);
            objParameters.SetAttribute("MeasPointNo", MeasPointNo.ToString());

            XmlElement objPipe = objLoggerConfigElement.AppendChild(XMLDocument.CreateElement("Pipe")) as XmlElement;
            // Doubles use lc.NumberFormat, the same format info Load parses them with, so the
            // decimal mark matches.
            objPipe.SetAttribute("OuterDiameter", OuterDiameter.ToString(lc.NumberFormat));
            objPipe.SetAttribute("WallThickness", WallThickness.ToString(lc.NumberFormat));
            objPipe.SetAttribute("Roughness", Roughness.ToString(lc.NumberFormat));
            objPipe.SetAttribute("Material", PipeMaterial);
            objPipe.SetAttribute("Lining", Lining);
            objPipe.SetAttribute("Medium", Medium);
            objPipe.SetAttribute("MediumTemp", MediumTemp);

            XmlElement objTransducer = objLoggerConfigElement.AppendChild(XMLDocument.CreateElement("Transducer")) as XmlElement;
            objTransducer.SetAttribute("Type", TransducerType);
            objTransducer.SetAttribute("SoundPath", SoundPath);
            objTransducer.SetAttribute("Distance", TransDistance.ToString(lc.NumberFormat));
            objTransducer.SetAttribute("Damping", Damping.ToString());
            objTransducer.SetAttribute("FullScaleValue", FullScaleValue.ToString(lc.NumberFormat));
            objTransducer.SetAttribute("FullScaleUnit", FullScaleUnits);
            objTransducer.SetAttribute("CurrentLoop", CurrentLoop);

            XmlElement objLoggerConfig = objLoggerConfigElement.AppendChild(XMLDocument.CreateElement("Logging")) as XmlElement;
            objLoggerConfig.SetAttribute("Interval", Interval.ToString());
            objLoggerConfig.SetAttribute("Physic.Quant.", PhysicalQuantity);
            // Written with the two-argument ToString, whereas the report uses the one-argument
            // form; Load passes this text to DataUnitsType.Parse.
            objLoggerConfig.SetAttribute("UnitOfMeasure", UnitofMeasure.ToString(true, true));
            objLoggerConfig.SetAttribute("NoOfValues", NoOfValues.ToString());
        }

        #endregion
    }
}
