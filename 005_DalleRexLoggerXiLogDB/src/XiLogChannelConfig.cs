using System;
using System.Collections;
using System.Xml;
using DalleRex.CommonData;
using Valmebex.Logger.XiLog.HW.Properties;
using Valmebex.Logger.XiLog.HW;

namespace DalleRex.Logger.XiLog.DB
{
    /**
     * @brief This XiLog Channel configuration configuration stores information related to a single XiLog channel.
     */
    public class XiLogChannelConfig : ChannelConfig
    {
        /// <summary>
        /// Channel configuration for one XiLog channel, bridging hardware channel properties and
        /// the configuration XML.
        /// </summary>
        private XiLogConfig m_XiLogCfg;

        private ChannelProperties m_Channel;

        public XiLogChannelConfig()
            : base(null)
        { }

        public XiLogChannelConfig(LoggerConfig cfg)
            : base(cfg)
        { }

        public XiLogChannelConfig(XiLogConfig cfg)
            : base(cfg)
        {
            m_XiLogCfg = cfg;
        }

        public XiLogChannelConfig(XiLogConfig cfg, ChannelProperties channel)
            : base(cfg)
        {
            m_XiLogCfg = cfg;
            Init(channel);
        }

        public override void Init(object[] args)
        {
            base.Init(args);
            if (args.Length > 1)
            {
                if (args[0] is XiLogConfig)
                {
                    m_XiLogCfg = (XiLogConfig)args[0];
                }
                if (args[1] is ChannelProperties)
                {
                    Init((ChannelProperties)args[1]);
                }
            }
        }

        private void Init(ChannelProperties channel)
        {
            m_Channel = channel;
            // Fields are copied from the channel only while the parent configuration is saving.
            if (m_Channel != null && m_XiLogCfg != null
                && m_XiLogCfg.IsSaving )
            {
                ID = m_Channel.ID;
                SensorName = m_Channel.SensorName;
                Description = m_Channel.ChannelDescription;
                LoggingFunction = m_Channel.LoggingFunction;
            }
        }

        // write the xml as appropriate for the Xilog channel
        protected override bool SaveChannelXML(XmlElement e)
        {
            // Without a channel nothing is written and false tells the caller the save did not
            // happen.
            if (m_Channel == null)
                return false;

            // save the channel properties for the base XiLog
            m_Channel.SaveXml(e, XMLDocument);

            // save logging functions
            SaveLoggingFunctions();

            return true;
        }

        private void SaveLoggingFunctions()
        {
            LoggingFunctionConfig objCfg = null;

            // Every channel gets a 15-minute Pressure series; analogue data adds a daily volume
            // series, and pressure functions add daily min and max, matching what SMSLoggingData
            // produces.
            objCfg = new LoggingFunctionConfig(this);
            objCfg.ReadingsType = (ReadingsType)ReadingsTypeEnum.Pressure;
            objCfg.DataUnits = m_Channel.Units;
            objCfg.DataInterval = new TimeSpan(hours: 0, minutes: 15, seconds: 0 );
            LoggingFunctions.Add(objCfg);
            // Other logging functions get only the Pressure series.
            switch (LoggingFunction)
            {
                case LoggingFunctionEnum.ANALOG_DATA:
                    objCfg = new LoggingFunctionConfig(this);
                    objCfg.ReadingsType = (ReadingsType)ReadingsTypeEnum.Volume;
                    objCfg.DataUnits = m_Channel.Units;
                    objCfg.DataInterval = new TimeSpan(days: 1, hours: 0, minutes: 0, seconds: 0);
                    LoggingFunctions.Add(objCfg);
                    break;
                case LoggingFunctionEnum.PRESSURE_OUTSIDE_RANGE:
                case LoggingFunctionEnum.PRESSURE:
                    objCfg = new LoggingFunctionConfig(this);
                    objCfg.ReadingsType = (ReadingsType)ReadingsTypeEnum.Minimum;
                    objCfg.DataUnits = m_Channel.Units;
                    objCfg.DataInterval = new TimeSpan(days: 1, hours: 0, minutes: 0, seconds: 0);
                    LoggingFunctions.Add(objCfg);

                    objCfg = new LoggingFunctionConfig(this);
                    objCfg.ReadingsType = (ReadingsType)ReadingsTypeEnum.Maximum;
                    objCfg.DataUnits = m_Channel.Units;
                    objCfg.DataInterval = new TimeSpan(days: 1, hours: 0, minutes: 0, seconds: 0);
                    LoggingFunctions.Add(objCfg);
                    break;
            }
        }

        // read the xml as appropriate for the Xilog channel
        protected override bool LoadChannelXML(XmlElement e)
        {
            // if no channel specified, there is nothing to do
            if (m_Channel == null)
                return true;

            // if the XiLog cfg is not specified, then there is nothing to do, 
            // or if the configuration is set to save in the database, then there is nothing to do.
            if (m_XiLogCfg == null || m_XiLogCfg.IsDBSpecific == true)
                return true;

            // set the sensors for the channel
            m_Channel.LoggingFunction = LoggingFunction;
            m_Channel.SetSensor(SensorName);
            m_Channel.ChannelDescription = Description;
            m_Channel.LoadXml(e, XMLDocument);

            return true;
        }

        // Get the specific channel information in the XiLog channel
        public override bool GetCustomChannelInfo(string strMessage, ref ArrayList arData)
        {
            // The base handler runs first, even when this channel is unset and false is returned.
            base.GetCustomChannelInfo(strMessage, ref arData);

            // if no channel specified, there is nothing to do
            if (m_Channel == null)
                return false;

            // The message is matched case-insensitively; unknown messages still return true.
            string strTmpMsg = strMessage.ToLower();
            switch (strTmpMsg)
            {
                case "getreportcontrols":
                    m_Channel.GetValues(arData);

                    break;
                default:
                    break;
            }
            return true;
        }
    }
}
