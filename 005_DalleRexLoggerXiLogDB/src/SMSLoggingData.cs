/*
 * Turns 10-bit and 11-bit XiLog report messages into XilogLoggingFunction objects, each holding
 * one timed data block, and collects them for later hand-off. Each Save call builds a 15-minute
 * pressure series from the message values and, depending on the channel, a daily volume total and
 * daily minimum and maximum series. All built objects go into one list, which AddLoggingFunctions
 * copies into a caller's list, so callers call Save first and read afterwards. Sentinel readings
 * are normalised to LoggingFunction.NO_VALUE on the way in.
 */
using System;
using System.Collections;
using Valmebex.Logger.XiLog;
using Valmebex.Logger.XiLog.HW;
using Valmebex.Logger.XiLog.HW.Properties;
using DalleRex.CommonData;
using LoggerChannelEnum = Valmebex.Logger.XiLog._11BitReportMessageResponseEventArgs.LoggerChannelEnum;

namespace DalleRex.Logger.XiLog.DB
{
    public class SMSLoggingData
    {
        private XiLogProperties m_Props;

        /// <summary>
        /// Built objects in insertion order; Add leaves an object out if the same object is already
        /// stored.
        /// </summary>
        private ArrayList m_LoggingFunction = new ArrayList();

        public SMSLoggingData(XiLogProperties props) 
        { 
            m_Props = props;
        }
        
        /// <summary>
        /// Nothing is stored when either the properties or the message are null. The 10-bit path
        /// always names the series as channel 1, while m_Channel is taken from the message's
        /// LoggerChannel.
        /// </summary>
        public void Save(_10BitReportMessageResponseEventArgs args10Bit)
        {
            // there are always two data types, the third data type is returned incorrectly from the XiLog
            // still using PRESSURE as the logging function.
            if (m_Props != null && args10Bit != null)
            {
                int nChannel = 1;

                String strLFDescription = args10Bit.LoggingFunction.ToString();
                XilogLoggingFunction objLF = new XilogLoggingFunction();
                objLF.ReadingsType = (ReadingsType)ReadingsTypeEnum.Pressure;
                objLF.DataInterval = new TimeSpan(hours: 0, minutes: 15, seconds: 0);
                objLF.DataUnits = new DataUnitsType(args10Bit.Units);
                objLF.SiteName = m_Props.Name;
                objLF.Type = (LoggingFunctionType)args10Bit.LoggingFunction;
                objLF.m_Channel = args10Bit.LoggerChannel;
                objLF.Name = String.Format("{0} {1}", strLFDescription, nChannel);
                // The first block starts one interval after StartDateTime, so a start of 10:00
                // gives a first reading at 10:15.
                objLF.AddLoggedDataBlock(args10Bit.StartDateTime.Add(objLF.DataInterval), GetValues(args10Bit.DataValues), args10Bit.Units);

                Add(objLF);

                SaveCumulative(args10Bit, nChannel);
            }
        }
        
        
        /// <summary>
        /// Duplicates are found by comparing with == against each stored item, so whatever that
        /// operator compares decides what counts as already present; the search is linear.
        /// </summary>
        private void Add(LoggingFunction logFunc)
        {
            foreach (LoggingFunction objLF in m_LoggingFunction)
            {
                if (objLF == logFunc)
                {
                    return;
                }
            }
            m_LoggingFunction.Add(logFunc);
        }
        
        private void SaveCumulative(_10BitReportMessageResponseEventArgs args10Bit, int channel)
        {
            // Adding a day before truncating gives the midnight after the start day: a start of
            // 17/05 21:00 stores the total at 18/05 00:00.
            DateTime dt = args10Bit.StartDateTime.AddDays(1);
            DateTime date = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0,0);

            XilogLoggingFunction objLF = new XilogLoggingFunction();
            objLF.ReadingsType = (ReadingsType)ReadingsTypeEnum.Volume;
            objLF.DataInterval = new TimeSpan(days: 1, hours: 0, minutes: 0, seconds: 0);
            objLF.DataUnits = new DataUnitsType(args10Bit.FlowTotalUnits);
            objLF.SiteName = m_Props.Name;
            objLF.Type = (LoggingFunctionType)args10Bit.LoggingFunction;
            objLF.Name = String.Format("{0} {1}", args10Bit.LoggingFunction.ToString(), channel);
            objLF.m_Channel = channel;
            objLF.AddLoggedDataBlock(date, GetValues(new double[] { args10Bit.FlowTotal }), args10Bit.FlowTotalUnits);

            Add(objLF);
        }
        
        /// <summary>
        /// Channels 1 and 3 (digital) are numbered 1 and 2 and also get a daily volume total;
        /// channels 2 and 4 (analogue) are numbered 1 and 2 and may get daily min/max series. The
        /// pressure series itself is stored last, after those extra series.
        /// </summary>
        public void Save(_11BitReportMessageResponseEventArgs args11Bit)
        {
            if (m_Props != null && args11Bit != null)
            {

                int nChannel = 1;

                String strLFDescription = args11Bit.LoggingFunction.ToString();
                XilogLoggingFunction objLF = new XilogLoggingFunction();
                objLF.ReadingsType = (ReadingsType)ReadingsTypeEnum.Pressure;
                objLF.DataInterval = new TimeSpan(0, minutes: 15, seconds: 0);
                objLF.DataUnits = new DataUnitsType(args11Bit.Units);
                objLF.SiteName = m_Props.Name;
                objLF.Type = (LoggingFunctionType)args11Bit.LoggingFunction;

                // Any other LoggerChannel value matches no case, leaving Name unset and the
                // channel number at 1.
                switch (args11Bit.LoggerChannel)
                {
                    case LoggerChannelEnum.channel1:
                    case LoggerChannelEnum.channel3:
                        if (args11Bit.LoggerChannel == LoggerChannelEnum.channel3)
                        {
                            nChannel = 2;
                        }
                        objLF.Name = String.Format("{0} {1}", strLFDescription, nChannel);
                        SaveCumulative(args11Bit, nChannel);
                        break;

                    case LoggerChannelEnum.channel2:
                    case LoggerChannelEnum.channel4:
                        if (args11Bit.LoggerChannel == LoggerChannelEnum.channel4)
                        {
                            nChannel = 2;
                        }
                        if (args11Bit.LoggingFunction == LoggingFunctionEnum.ANALOG_DATA)
                        {
                            // The analogue prefix resource is joined straight onto the description
                            // with no space between them.
                            objLF.Name = String.Format("{0}{1} {2}", XiLogRes.GetResourceString("srAnalogue"), strLFDescription, nChannel);    
                        }
                        else if (args11Bit.LoggingFunction == LoggingFunctionEnum.PRESSURE_OUTSIDE_RANGE)
                        {
                            objLF.Name = String.Format("{0} {1}", strLFDescription, nChannel);
                            // Either bound moved off its Single sentinel means min/max readings
                            // came in, so the message's min/max units are set to pressure, which
                            // makes the check below call SaveMinMax; this changes the caller's
                            // args object.
                            if (args11Bit.PressureMin != Single.MinValue || args11Bit.PressureMax != Single.MaxValue)
                            {
                                args11Bit.MinMaxPressureUnits = DataUnitsEnum.UnitsPressure;
                            }
                        }
                        else
                        {
                            objLF.Name = String.Format("{0} {1}", strLFDescription, nChannel);
                        }
                        // Reached for every analogue channel, so a message that already carries
                        // min/max units gets min/max series whatever its logging function.
                        if (args11Bit.MinMaxPressureUnits != DataUnitsEnum.UnitsNone)
                        {
                            SaveMinMax(args11Bit, nChannel);
                        }
                        break;
                }
                objLF.m_Channel = nChannel;
                // True only for channels 1 and 3, matching the digital branch above.
                objLF.m_IsDigitalChannel = (args11Bit.LoggerChannel == LoggerChannelEnum.channel1 || args11Bit.LoggerChannel == LoggerChannelEnum.channel3);

                objLF.AddLoggedDataBlock(args11Bit.StartDateTime.Add(objLF.DataInterval), GetValues(args11Bit.DataValues), args11Bit.Units);
                Add(objLF);
            }
        }
        
        private void SaveCumulative(_11BitReportMessageResponseEventArgs args11Bit, int channel)
        {
            // Same result as the 10-bit overload, reached by truncating first and then adding a
            // day: 17/05 21:00 gives 18/05 00:00.
            DateTime date = new DateTime(args11Bit.StartDateTime.Year, args11Bit.StartDateTime.Month, args11Bit.StartDateTime.Day, 0, 0, 0,0);
            date = date.AddDays(1);


            XilogLoggingFunction objLF = new XilogLoggingFunction();
            objLF.ReadingsType = (ReadingsType)ReadingsTypeEnum.Volume;
            objLF.DataInterval = new TimeSpan(days: 1, hours: 0, minutes: 0, seconds: 0);
            objLF.DataUnits = new DataUnitsType(args11Bit.FlowTotalUnits);
            objLF.SiteName = m_Props.Name;
            objLF.Type =  (LoggingFunctionType) args11Bit.LoggingFunction;
            objLF.Name = String.Format("{0} {1}", args11Bit.LoggingFunction.ToString(), channel);
            objLF.m_Channel = channel;
            objLF.m_IsDigitalChannel = (args11Bit.LoggerChannel == LoggerChannelEnum.channel1 || args11Bit.LoggerChannel == LoggerChannelEnum.channel3);

            objLF.AddLoggedDataBlock(date, GetValues(new double[] { args11Bit.FlowTotal }), args11Bit.FlowTotalUnits);

            Add(objLF);
        }

        /// <summary>
        /// Builds two daily series, minimum then maximum, each with a single value in the message's
        /// units. Unlike the volume totals these are dated at midnight of the start day itself, so
        /// 17/05 21:00 gives 17/05 00:00. Both share the same Name and channel and differ only in
        /// ReadingsType.
        /// </summary>
        private void SaveMinMax(_11BitReportMessageResponseEventArgs args11Bit, int channel)
        {
            DateTime date = new DateTime(args11Bit.StartDateTime.Year, args11Bit.StartDateTime.Month, args11Bit.StartDateTime.Day, 0, 0, 0, 0);

            XilogLoggingFunction objLF = new XilogLoggingFunction();
            objLF.ReadingsType = (ReadingsType)ReadingsTypeEnum.Minimum;
            objLF.DataInterval = new TimeSpan(days: 1, hours: 0, minutes: 0, seconds: 0);
            objLF.DataUnits = new DataUnitsType(args11Bit.Units);
            objLF.SiteName = m_Props.Name;
            objLF.Type = (LoggingFunctionType)args11Bit.LoggingFunction;
            objLF.Name = String.Format("{0} {1}", args11Bit.LoggingFunction.ToString(), channel);
            objLF.m_Channel = channel;
            objLF.m_IsDigitalChannel = (args11Bit.LoggerChannel == LoggerChannelEnum.channel1 || args11Bit.LoggerChannel == LoggerChannelEnum.channel3);
            objLF.AddLoggedDataBlock(date, GetValues(new double[] { args11Bit.PressureMin }), args11Bit.Units);

            Add(objLF);

            objLF = new XilogLoggingFunction();
            objLF.ReadingsType = (ReadingsType)ReadingsTypeEnum.Maximum;
            objLF.DataInterval = new TimeSpan(days: 1, hours: 0, minutes: 0, seconds: 0);
            objLF.DataUnits = new DataUnitsType(args11Bit.Units);
            objLF.SiteName = m_Props.Name;
            objLF.Type = (LoggingFunctionType)args11Bit.LoggingFunction;
            objLF.Name = String.Format("{0} {1}", args11Bit.LoggingFunction.ToString(), channel);
            objLF.m_Channel = channel;
            objLF.m_IsDigitalChannel = (args11Bit.LoggerChannel == LoggerChannelEnum.channel1 || args11Bit.LoggerChannel == LoggerChannelEnum.channel3);
            objLF.AddLoggedDataBlock(date, GetValues(new double[] { args11Bit.PressureMax }), args11Bit.Units);

            Add(objLF);
        }

        /// <summary>
        /// Changes the passed array in place and returns that same array. A value whose whole part,
        /// cast to Int64, equals NO_VALUE cast to int is replaced by NO_VALUE exactly, so a
        /// fractional reading just beside the sentinel becomes the sentinel; any exception during
        /// the check also turns that value into NO_VALUE.
        /// </summary>
        private double[] GetValues(double[] values)
        {
            for (int nIndex = 0; nIndex < values.Length; nIndex++)
            {
                try
                {
                    if ((Int64)values[nIndex] == (int)LoggingFunction.NO_VALUE)
                    {
                        values[nIndex] = LoggingFunction.NO_VALUE;
                    }
                }
                catch 
                {
                    values[nIndex] = LoggingFunction.NO_VALUE;
                }

            }
            return values;
        }

        /// <summary>
        /// Appends rather than replaces: items already in lfs are kept, and the added entries are
        /// the same objects this instance holds.
        /// </summary>
        public void AddLoggingFunctions(ArrayList lfs)
        {
            foreach (LoggingFunction objLF in m_LoggingFunction)
            {
                lfs.Add(objLF);
            }
        }
    }
}
