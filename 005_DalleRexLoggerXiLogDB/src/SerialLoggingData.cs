/*
 * Converts a serial daily-report download into logging functions by reshaping each report into an
 * 11-bit report message and passing it through SMSLoggingData. The constructor does all the
 * conversion at once, one SMSLoggingData per channel per report, and GetLoggingFunctions later
 * merges the results that share a FullDescription into one series per description.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Valmebex.Logger.XiLog;
using DalleRex.CommonData;
using Properties = Valmebex.Logger.XiLog.HW.Properties;
using Args = Valmebex.Logger.XiLog.HW.Args;
using LoggerChannelEnum = Valmebex.Logger.XiLog._11BitReportMessageResponseEventArgs.LoggerChannelEnum;

namespace DalleRex.Logger.XiLog.DB
{
    public class SerialLoggingData
    {
        private Properties.SerialLogDataProperties m_Data;

        /// <summary>
        /// One SMSLoggingData per converted channel report, filled only by the constructor.
        /// </summary>
        private ArrayList m_LogData = new ArrayList();

        public SerialLoggingData(Properties.SerialLogDataProperties Data)
        {
            m_Data = Data;
            Save();
        }

        private void Save()
        {
            // Master boards map to channels 1 and 2, other boards to 3 and 4; the digital channel
            // takes the odd number and the analogue one the even.
            LoggerChannelEnum enumCh = LoggerChannelEnum.channel1; 
            // Each report is matched against the configured channels of its board; if a board has
            // several digital or several analogue channels, the last one in the list is used. A
            // board with no channel of a kind simply gets no series of that kind.
            foreach(Args.DailyReportArgs rawData in m_Data)
            {
                // build the pressure and flow channel data.
                Properties.ChannelProperties objProps = null;
                foreach(Properties.ChannelProperties objChannel in m_Data.Channels)
                {
                    if (objChannel.Board == rawData.Board.Board
                        && (objChannel is Properties.DigitalChannelProperties))
                    {
                        objProps = objChannel;
                    }
                }

                Properties.DigitalChannelProperties objDigital = objProps as Properties.DigitalChannelProperties;

                if( rawData.Board.Board == Properties.BoardProperties.BoardType.Master )
                { 
                    enumCh = LoggerChannelEnum.channel1;
                }
                else
                {
                    enumCh = LoggerChannelEnum.channel3;
                }
                if (objDigital != null)
                {
                    Save(objDigital, rawData, enumCh);
                }

                objProps = null;
                foreach (Properties.ChannelProperties objChannel in m_Data.Channels)
                {
                    if (objChannel.Board == rawData.Board.Board
                        && (objChannel is Properties.AnalogueChannelProperties))
                    {
                        objProps = objChannel;
                    }
                }


                Properties.AnalogueChannelProperties objAnalogue = objProps as Properties.AnalogueChannelProperties;

                if( rawData.Board.Board == Properties.BoardProperties.BoardType.Master )
                { 
                    enumCh = LoggerChannelEnum.channel2;
                }
                else
                {
                    enumCh = LoggerChannelEnum.channel4;
                }
                if (objAnalogue != null)
                {
                    Save(objAnalogue, rawData, enumCh);
                }
            }
        }

        private void Save(Properties.ChannelProperties props, Args.DailyReportArgs rawData, _11BitReportMessageResponseEventArgs.LoggerChannelEnum enumCh)
        {
            // Max, Min and FlowTotal are copied for every channel kind, but SMSLoggingData decides
            // by channel which of them it stores; the readings are Flow for digital channels and
            // Pressure for analogue ones.
            _11BitReportMessageResponseEventArgs p = new _11BitReportMessageResponseEventArgs();
            p.StartDateTime = rawData.Date;
            p.LoggerChannel = enumCh;
            p.LoggingFunction = props.LoggingFunction; 
            p.Units = (DataUnitsEnum) props.Units;
            p.PressureMax = rawData.Max;
            p.PressureMin = rawData.Min;
            p.FlowTotal   = rawData.FlowTotal;
            p.FlowTotalUnits = DataUnitsEnum.UnitsVolume;
            if( props is Properties.DigitalChannelProperties )
            {
                p.DataValues = rawData.Flow;
            }
            else
            {
                p.DataValues = rawData.Pressure;
            }

            // A fresh SMSLoggingData per call means its duplicate check never spans reports;
            // merging across reports happens in GetLoggingFunctions.
            SMSLoggingData objLogData = new SMSLoggingData(props.XiLog);
            objLogData.Save(p);
            m_LogData.Add(objLogData);
        }

        /// <summary>
        /// Groups every collected function by FullDescription, sorts each group by
        /// LoggingFunction's own ordering, clones the first and appends the data blocks of the rest
        /// to that clone, so three daily reports of one pressure series come back as one function
        /// holding all three days of blocks.
        /// </summary>
        public ArrayList GetLoggingFunctions()
        {
            ArrayList arRetVal = new ArrayList();

            Dictionary<string, List<LoggingFunction>> lfDictionary = new Dictionary<string, List<LoggingFunction>>();
            foreach(SMSLoggingData objData in m_LogData)
            {
                ArrayList arLFs = new ArrayList();
                objData.AddLoggingFunctions(arLFs);
                foreach(LoggingFunction objLF in arLFs)
                {
                    // FullDescription is the only merge key, so functions from different reports
                    // that share a description but differ in anything else are still merged.
                    if (lfDictionary.ContainsKey(objLF.FullDescription) == false )
                    {
                        lfDictionary[objLF.FullDescription] = new List<LoggingFunction>();
                    }
                    lfDictionary[objLF.FullDescription].Add(objLF);                   
                }
            }

            foreach(List<LoggingFunction> arLFs in lfDictionary.Values)
            {
                arLFs.Sort();
                // Groups always hold at least one function, since each list is created when its
                // first function is added.
                LoggingFunction newLogFunc = (arLFs.Count > 0 ? arLFs[0].Clone() : null);
                int nIndex = 0;
                foreach(LoggingFunction objLF in arLFs)
                {
                    if( nIndex > 0 )
                    {
                        foreach(LoggedDataBlock objBlock in objLF.GetDataBlocks())
                        {
                            newLogFunc.AddDataBlock(objBlock);
                        }
                    }
                    nIndex++;
                }
                arRetVal.Add(newLogFunc);
            }

            return arRetVal;
        }
    }
}
