/*
 * Takes responses decoded from a logger's SMS messages and turns them into site settings, stored
 * readings, log lines, alarm files and WINS export files. Assigning the Logger property subscribes
 * the handlers. Most handlers look up the site's XiLogProperties by the sender's phone number,
 * update it from the event arguments, save it to the plug-in database through XiLogConfig, and log
 * a line that starts with the site name. Some handlers hold a lock on this instance for all of
 * these steps. Most handlers catch their exceptions and pass them to the plug-in error log instead
 * of throwing them back to the logger.
 */
namespace DalleRex.Logger.XiLog.UI
{
    using CommonLib;
    using DataBaseLibrary;
    using Valmebex.Logger;
    using Valmebex.Logger.SMS;
    using Valmebex.Logger.Text;
    using Valmebex.Logger.XiLog;
    using Valmebex.Logger.XiLog.HW;
    using Valmebex.Logger.XiLog.HW.Args;
    using Valmebex.Logger.XiLog.HW.Properties;
    using Valmebex.Logger.XiLog.Shared;
    using Valmebex.WINSFormat;
    using DalleRex.CommonData;
    using DalleRex.Logger.XiLog.DB;
    using System;
    using System.Collections;
    using System.IO;

    /// <summary>
    /// Receives the events of one XiLogLogger and turns each response into saved configuration,
    /// data or log output; all shared state comes from XiLogLoggerPlugIn.
    /// </summary>
    public class SMSListener
    {
        /// <summary>
        /// The logger whose events are subscribed; it is set only through the Logger property, so
        /// assigning the field directly would skip the event wiring.
        /// </summary>
        private XiLogLogger m_Logger;

        public SMSListener()
        {        
        }
        /// <summary>
        /// Reads XiLogLoggerPlugIn.Database on each access, so handlers use whatever database the
        /// plug-in holds at that time; the report handlers use that same property directly.
        /// </summary>
        private DataBase DB
        {
            get 
            {
                return XiLogLoggerPlugIn.Database;
            }              
        }
        public XiLogLogger Logger
        {
            get { return m_Logger; }
            // Each assignment subscribes the handlers again. Assigning the same logger twice runs
            // every handler twice per response, and a logger assigned earlier keeps its
            // subscriptions. Null only clears the field.
            set
            {
                m_Logger = value;
                if (m_Logger != null) SetupLoggerEvents(m_Logger);
            }
        }
        /// <summary>
        /// Resolves the stored settings for the sending logger; the handlers use the result without
        /// a null check, so a lookup that returns null ends in the handler's catch block.
        /// </summary>
        private XiLogProperties GetXiLogProperties(PhoneNumber phoneNumber) { return XiLogLoggerPlugIn.GetXiLogProperties(phoneNumber); }
        public void StartListening()
        {
        }
        /// <summary>
        /// Disposes the current logger but leaves the reference in m_Logger, so the Logger property
        /// still returns the disposed object.
        /// </summary>
        public void StopListening()
        {
            if(m_Logger!=null) m_Logger.Dispose();
        }
        /// <summary>
        /// Used by handlers whose arguments convert to TextLoggerResponseEventArgs; it writes the
        /// logger's raw response text after the site name, as in "SiteName: response".
        /// </summary>
        private void LogMessage(XiLogProperties props, TextLoggerResponseEventArgs e)
        {
            XiLogLoggerPlugIn.LogMessage(string.Format("{0}: {1}", props.Name, e.TextResponse));
        }
        /// <summary>
        /// Same "Name: message" layout as the other overload, for text the handler builds itself,
        /// such as a localised label with a value.
        /// </summary>
        private void LogMessage(XiLogProperties props, string msg)
        {
            XiLogLoggerPlugIn.LogMessage(string.Format("{0}: {1}", props.Name, msg));
        }
        /// <summary>
        /// Wires every response event to its handler. Only OnSendSMS depends on a setting: it is
        /// subscribed only when the application type is XiLogMonitor, so in other applications the
        /// logger's send requests are not forwarded to the plug-in.
        /// </summary>
        private void SetupLoggerEvents(XiLogLogger logger)
        {
            if (SystemSettings.Instance.Application == SystemSettings.AppType.XiLogMonitor)
                logger.OnSendSMS += new SMSLogger.SendSMSMessage(logger_OnSendSMS);
            logger.AlarmResponseReceived += new AlarmResponseReceivedHandler(logger_AlarmResponseReceived);
            logger.LoggerInformationResponseReceived += new LoggerInformationResponseReceivedHandler(logger_LoggerInformationResponseReceived);
            logger.MessageReceiveTimeResponseReceived += new MessageReceiveTimeResponseReceivedHandler(logger_MessageReceiveTimeResponseReceived);
            // Transmit-time responses use the receive-time delegate and argument type, so both
            // handlers read the value from ReceiveTime.
            logger.MessageTransmitTimeResponseReceived += new MessageReceiveTimeResponseReceivedHandler(logger_MessageTransmitTimeResponseReceived);
            logger.SignalTestResponseReceived += new SignalTestResponseReceivedHandler(logger_SignalTestResponseReceived);
            logger.SignalTestResultsResponseReceived += new SignalTestResultsResponseReceivedHandler(logger_SignalTestResultsResponseReceived);
            logger._11BitReportMessageResponseReceived += new _11BitReportMessageResponseReceivedHandler(logger__11BitReportMessageResponseReceived);
            logger._10BitReportMessageResponseReceived += new _10BitReportMessageResponseReceivedHandler(logger__10BitReportMessageResponseReceived);
            logger.NameResponseReceived += new NameResponseReceivedHandler(logger_NameResponseReceived);
            logger.NotesResponseReceived += new NotesResponseReceivedHandler(logger_NotesResponseReceived);
            logger.LoggerDateTimeResponseReceived += new LoggerDateTimeResponseReceivedHandler(logger_LoggerDateTimeResponseReceived);
            logger.CommissioningModeResponseReceived += new CommissioningModeResponseReceivedHandler(logger_CommissioningModeResponseReceived);
            logger.HN1RespReceived += new Valmebex.Logger.XiLog.HW.XiLogLogger.HN1Resp(logger_HN1RespReceived);
            logger.StandbyRespReceived += new Valmebex.Logger.XiLog.HW.XiLogLogger.StandbyResp(logger_StandbyRespReceived);
            logger.EventWindowRespReceived += new Valmebex.Logger.XiLog.HW.XiLogLogger.EventWindowResp(logger_EventWindowRespReceived);
            logger.AlarmNumberRespReceived += new Valmebex.Logger.XiLog.HW.XiLogLogger.AlarmNumberResp(logger_AlarmNumberRespReceived);
            logger.AlarmStandyDurRespReceived += new Valmebex.Logger.XiLog.HW.XiLogLogger.AlarmStandyDurResp(logger_AlarmStandyDurRespReceived);
            logger.CCAResponseReceived += new Valmebex.Logger.XiLog.HW.Args.AnalogueChannelArgsReceivedHandler(logger_CCAResponseReceived);
            logger.CCDResponseReceived += new DigitalChannelReceivedHandler(logger_CCDResponseReceived);
            logger.FlowTotalResponseReceived += new Valmebex.Logger.XiLog.HW.Args.FlowTotalResponseReceivedHandler(logger_FlowTotalResponseReceived);
            logger.WindowedEventTriggerRespReceived += new Valmebex.Logger.XiLog.HW.XiLogLogger.WETResp(logger_WindowedEventTriggerRespReceived);
            logger.DailyEventTriggerRespReceived += new Valmebex.Logger.XiLog.HW.XiLogLogger.DETResp(logger_DailyEventTriggerRespReceived);
            logger.LoggerCurrentValuesResponseReceived += new Valmebex.Logger.XiLog.HW.Args.LoggerCurrentValuesResponseReceivedHandler(logger_LoggerCurrentValuesResponseReceived);
        }
        /// <summary>
        /// Records an alarm in three steps: it stores it as an AlarmData event, writes an export
        /// file when that is enabled, and raises a warning that includes the site name and a
        /// localised alarm label.
        /// </summary>
        private void logger_AlarmResponseReceived(object sender, AlarmResponseEventArgs e)
        {
            try
            {
                lock (this)
                {
                    XiLogProperties props = GetXiLogProperties(e.PhoneNumber);
                    string alarm = String.Format("{0}: ({1}) {2}",props.Name, XiLogRes.GetResourceString("srAlarm"), e.TextResponse);
                    //Save the alarm as a data event
                    AlarmData data = new AlarmData(e.PhoneNumber.LocalNumber,e.TextResponse,DB);
                    // SiteName has to be set before ExportAlarm runs, because the export file name
                    // is built from data.SiteName.
                    data.SiteName = props.Name;
                    data.Save();
                    // Export the alarm
                    ExportAlarm(data, e.TextResponse, e.Received);

                    XiLogLoggerPlugIn.LogWarning(alarm, true);
                }
            }
            catch (Exception ex)
            {
                XiLogLoggerPlugIn.LogError(this, ex);
            }
        }

        /// <summary>
        /// Writes the alarm text to a new text file in the configured folder. It does nothing when
        /// exporting is disabled or the location is null or empty. Any I/O failure is logged and
        /// not thrown.
        /// </summary>
        private void ExportAlarm(AlarmData data, string alarmString, DateTime received)
        {
            // A new XiLogSettings is created on every call, so a change to the export settings
            // applies to the next alarm.
            XiLogSettings settings = new XiLogSettings();
            if (!settings.ExportAlarms || string.IsNullOrEmpty(settings.AlarmsExportLocation))
                return;
            string filename = string.Empty;

            try
            {
                DirectoryInfo directory = new DirectoryInfo(settings.AlarmsExportLocation);
                // Creates the export folder, including missing parent folders, so the first alarm
                // after the setting changes does not fail.
                if (!directory.Exists) directory.Create();
                FileInfo file = null;
                Stream outputStream=null;
                int suffix = 1;
                // Looks for a free file name. On the first pass the name has no suffix; after that
                // the suffix count goes into brackets. For example, if "Site_...txt" and "Site_...
                // (2).txt" exist, the third pass picks "Site_... (3).txt". The loop stops only
                // when it reaches a name that does not exist.
                while ((file == null) || (file.Exists))
                {
                    DateTime dt = received;
                    string appendix = "";
                    if (suffix > 1) appendix = " (" + suffix.ToString() + ")";
                    // The name is the site name, the received time as day-month-year and time, and
                    // the optional suffix; two alarms received in the same second therefore end up
                    // in numbered files.
                    filename = string.Format("{0}_{1}{2}.txt", data.SiteName, dt.ToString("ddMMyyyy_hhmmss"), appendix);
                    file = new FileInfo(Path.Combine(directory.FullName, filename));
                    suffix++;
                }
                if (!file.Exists)
                    outputStream = file.Create();
                else
                    outputStream = file.Open(FileMode.Append, FileAccess.Write);

                // Disposing the writer flushes the text and also closes the underlying file
                // stream.
                using (StreamWriter writer = new StreamWriter(outputStream))
                    writer.WriteLine(alarmString);
            }
            catch (Exception ex)
            {
                XiLogLoggerPlugIn.LogError(this, ex);
            }

        }

        /// <summary>
        /// Logs the logger's clock value with a localised label; the setting is not stored.
        /// </summary>
        private void logger_LoggerDateTimeResponseReceived(object sender, LoggerDateTimeResponseEventArgs e)
        {
            try
            {
                lock (this)
                {
                    XiLogProperties props = GetXiLogProperties(e.PhoneNumber);
                    string msg = string.Format("({0})  {1}", XiLogRes.GetResourceString("srTime"), e.LoggerDateTime.ToString());
                    LogMessage(props, msg);
                }
            }
            catch (Exception ex)
            {
                XiLogLoggerPlugIn.LogError(this, ex);
            }
        }


        /// <summary>
        /// Logs the information response and stores it in the site settings through SetLoggerInfo
        /// before saving.
        /// </summary>
        private void logger_LoggerInformationResponseReceived(object sender, LoggerInformationResponseEventArgs e)
        {
            try
            {
                lock (this)
                {
                    XiLogProperties props = GetXiLogProperties(e.PhoneNumber);
                    string msg = string.Format("({0}) {1}", XiLogRes.GetResourceString("srLoggerInfo"), e.TextResponse);
                    string htmlMsg = string.Format("{0}", e.TextResponse);
                    // htmlMsg is just the response text, so the logged line is the label, then the
                    // text, then the same text again.
                    LogMessage(props, msg + htmlMsg);
                    props.SetLoggerInfo(e);
                    XiLogConfig.Save(props, DB);
                }
            }
            catch (Exception ex)
            {
                XiLogLoggerPlugIn.LogError(this, ex);
            }

        }

        /// <summary>
        /// Only logs: there is no settings lookup, lock or try/catch, so an exception here goes
        /// back to the code that raised the event. It identifies the logger by
        /// PhoneNumber.OriginalNumber and not by site name.
        /// </summary>
        private void logger_LoggerCurrentValuesResponseReceived(object sender, LoggerCurrentValuesArgs e)
        {
            XiLogLoggerPlugIn.LogMessage(XiLogRes.GetResourceString("srXiLogLogger") + " " + XiLogRes.GetResourceString("srCurrentValues2") + " " + XiLogRes.GetResourceString("srMessageReceived") + " " + XiLogRes.GetResourceString("srForLogger") + " " + e.PhoneNumber.OriginalNumber + ": " + e.TextResponse);
        }

        /// <summary>
        /// Logs the message receive time and stores it in TimeMRT.
        /// </summary>
        private void logger_MessageReceiveTimeResponseReceived(object sender, MessageReceiveTimeResponseEventArgs e)
        {
            try
            {
                lock (this)
                {
                    XiLogProperties props = GetXiLogProperties(e.PhoneNumber);
                    string msg = string.Format("({0}) {1}", XiLogRes.GetResourceString("srMessageReceiveTime"), e.ReceiveTime);
                    LogMessage(props, msg);
                    DateTime now = DateTime.Now;
                    // Only the time of day is kept, placed on 1 January of the current year; for
                    // example a ReceiveTime of 07:30:15 is stored as 1 January at 07:30:15, and
                    // any whole days in the value are dropped.
                    props.TimeMRT = new DateTime(now.Year, 1, 1, e.ReceiveTime.Hours, e.ReceiveTime.Minutes, e.ReceiveTime.Seconds, 0);
                    XiLogConfig.Save(props, DB);
                }
            }
            catch (Exception ex)
            {
                XiLogLoggerPlugIn.LogError(this, ex);
            }
        }
        /// <summary>
        /// Works the same way as the receive-time handler but stores the value in TimeMTT.
        /// </summary>
        private void logger_MessageTransmitTimeResponseReceived(object sender, MessageReceiveTimeResponseEventArgs e)
        {
            try
            {
                lock (this)
                {
                    XiLogProperties props = GetXiLogProperties(e.PhoneNumber);
                    string msg = string.Format("({0}) {1}", XiLogRes.GetResourceString("srMessageTransmitTime"), e.ReceiveTime);
                    LogMessage(props, msg);
                    DateTime now = DateTime.Now;
                    props.TimeMTT = new DateTime(now.Year, 1, 1, e.ReceiveTime.Hours, e.ReceiveTime.Minutes, e.ReceiveTime.Seconds, 0);
                    XiLogConfig.Save(props, DB);
                }
            }
            catch (Exception ex)
            {
                XiLogLoggerPlugIn.LogError(this, ex);
            }
        }
        /// <summary>
        /// The log shows TextResponse, while Notes stores e.Value, which is the parsed value and
        /// not the whole response.
        /// </summary>
        private void logger_NotesResponseReceived(object sender, StringResponseEventArgs e)
        {
            try
            {
                lock (this)
                {
                    XiLogProperties props = GetXiLogProperties(e.PhoneNumber);
                    string msg = string.Format("({0})  {1}", XiLogRes.GetResourceString("srNotes"), e.TextResponse);
                    LogMessage(props, msg);
                    props.Notes = e.Value;
                    XiLogConfig.Save(props, DB);
                }
            }
            catch (Exception ex)
            {
                XiLogLoggerPlugIn.LogError(this, ex);
            }
        }
        /// <summary>
        /// Logs only that the signal test was sent; nothing is saved.
        /// </summary>
        private void logger_SignalTestResponseReceived(object sender, SignalTestResponseEventArgs e)
        {
            try
            {
                lock (this)
                {
                    XiLogProperties props = GetXiLogProperties(e.PhoneNumber);
                    LogMessage(props, XiLogRes.GetResourceString("srSigTestSent"));
                }
            }
            catch (Exception ex)
            {
                XiLogLoggerPlugIn.LogError(this, ex);
            }

        }
        /// <summary>
        /// Logs RegisteredAverage as a percentage; the result is not stored in the settings.
        /// </summary>
        private void logger_SignalTestResultsResponseReceived(object sender, SignalTestResultsResponseEventArgs e)
        {
            try
            {
                lock (this)
                {
                    XiLogProperties props = GetXiLogProperties(e.PhoneNumber);
                    string msg = string.Format("({0}) {1}%", XiLogRes.GetResourceString("srSigTestResult"), e.RegisteredAverage);
                    LogMessage(props, msg);
                }
            }
            catch (Exception ex)
            {
                XiLogLoggerPlugIn.LogError(this, ex);
            }
        }
        /// <summary>
        /// Handles an 11-bit report message in this order: log it, store the readings through
        /// SMSLoggingData, convert them into logging functions, add each one to the database,
        /// export WINS if enabled, then save the settings. An exception at any step skips all later
        /// steps, including the final settings save.
        /// </summary>
        private void logger__11BitReportMessageResponseReceived(object sender, _11BitReportMessageResponseEventArgs e)
        {
            try
            {
                lock (this)
                {
                    XiLogProperties props = GetXiLogProperties(e.PhoneNumber);
                    string msg = string.Format("({0}) {1} {2}", XiLogRes.GetResourceString("srReportMsg"), e.StartDateTime.ToShortDateString(), e.LoggerChannel.ToString());
                    LogMessage(props, msg);
                    // Save the SMS logging data
                    SMSLoggingData loggingData = new SMSLoggingData(props);
                    loggingData.Save(e);
                    // Convert this to an array list of logging functions
                    ArrayList list = new ArrayList();
                    // Fills the list with the logging functions built from the saved report; the
                    // database step and the WINS export both use this one list.
                    loggingData.AddLoggingFunctions(list);
                    // Save the logging functions to the database
                    foreach (LoggingFunction function in list)
                    {
                        XiLogLoggerPlugIn.Database.AddLoggingFunction(function, false);
                    }
                    // Settings are read for each report, so turning WINS export on or off applies
                    // to the next report.
                    XiLogSettings settings = new XiLogSettings();
                    if (settings.WINSExportEnabled)
                        ExportWINS(list, settings.WINSExportPath, props);
                    XiLogConfig.Save(props, DB);
                }
            }
            catch (Exception ex)
            {
                XiLogLoggerPlugIn.LogError(this, ex);
            }
        }

        /// <summary>
        /// Builds site data from the site's name and notes and one channel entry for each data
        /// block of every non-cumulative function, then passes it to XiLogHostExport. A false
        /// result is logged as an error naming the site and path. Exceptions are not caught here;
        /// they reach the caller.
        /// </summary>
        public static void ExportWINS(ArrayList loggingFunctions, string path, XiLogProperties xiLogProperties)
        {
            XiLogExportSiteData siteData = new XiLogExportSiteData();
            siteData.Name = xiLogProperties.Name;
            siteData.Notes = xiLogProperties.Notes;
            // The foreach casts each element to XilogLoggingFunction, so a list element of any
            // other type throws InvalidCastException.
            foreach (XilogLoggingFunction function in loggingFunctions)
            {
                // Only non-cumulative functions become channels; total, maximum and minimum
                // functions are reached only through lookups such as the one below.
                if (function.ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.ReadingsTypeNonCumulative)
                {
                    foreach (LoggedDataBlock block in function.GetDataBlocks())
                    {
                        XiLogExportChannelData channelData = new XiLogExportChannelData(block.DataStart, block.DataFinish);
                        channelData.Average = function;
                        // Pairs the average with the total-at-period-end function of the same
                        // logging function type; this is null when the list has none.
                        channelData.Total = FindLoggingFunction(loggingFunctions, function.Type.LoggingFunctionEnum, ReadingsTypeEnum.ReadingsTypeTotalAtPeriodEnd);
                        channelData.Type = (LoggingFunctionEnum)function.Type;
                        channelData.DetailedTime = false;
                        // Channel label is "D" for digital or "A" for analogue followed by the
                        // channel number, for example digital channel 2 gives "D2".
                        channelData.Channel = ((function.m_IsDigitalChannel) ? "D" : "A")+function.m_Channel.ToString();
                        siteData.Channels.Add(channelData);
                    }
                }

            }
            if (!XiLogHostExport.ExportWINS("XiLog Host", siteData, path))
            {
                XiLogLoggerPlugIn.LogError(null, string.Format(Resources.String_Error_WINSExportFailed, siteData.Name, path));
            }
        }

        /// <summary>
        /// Fills the first channel of the WINS file with the total, maximum and minimum readings of
        /// the matching logging functions for one data block. A units field is set only when its
        /// reading is found.
        /// </summary>
        private static void AddWINSChannelData(ArrayList loggingFunctions, LoggingFunction loggingFunction, LoggedDataBlock loggedDataBlock, WINSFile winsFile)
        {
            ChannelData channelData;
            // The as-cast gives null when the first channel is not a ChannelData, and the later
            // out arguments would then throw NullReferenceException.
            channelData=channelData = winsFile.Channels[0] as ChannelData ;
            LoggingFunction function = FindLoggingFunction(loggingFunctions, (LoggingFunctionEnum)loggingFunction.Type, ReadingsTypeEnum.ReadingsTypeTotalAtPeriodEnd);
            if (function!=null)
            {
                // Total is read at the end of the block, while the maximum and minimum below are
                // read at its start.
                if (function.GetReadingContaining(loggedDataBlock.DataFinish, out channelData.Total))
                    channelData.TotalUnits = function.DataUnits;
            }
            function = FindLoggingFunction(loggingFunctions, (LoggingFunctionEnum)loggingFunction.Type, ReadingsTypeEnum.ReadingsTypeNonCumulativeMaximum);
            if (function != null)
            {
                if (function.GetReadingContaining(loggedDataBlock.DataStart, out channelData.Max))
                    channelData.MaxUnits = function.DataUnits;
            }
            function = FindLoggingFunction(loggingFunctions, (LoggingFunctionEnum)loggingFunction.Type, ReadingsTypeEnum.ReadingsTypeNonCumulativeMinimum);
            if (function != null)
            {
                if (function.GetReadingContaining(loggedDataBlock.DataStart, out channelData.Min))
                    channelData.MinUnits = function.DataUnits;
            }           
        }

        /// <summary>
        /// Returns the first function in list order whose logging function type and readings type
        /// both match, or null when none does; later duplicates are never returned.
        /// </summary>
        private static LoggingFunction FindLoggingFunction(ArrayList loggingFunctions, LoggingFunctionEnum loggingFunctionEnum, ReadingsTypeEnum readingsTypeEnum)
        {
            foreach (LoggingFunction function in loggingFunctions)
            {
                if (function.Type.LoggingFunctionEnum == loggingFunctionEnum &&
                    function.ReadingsType.ReadingsTypeEnum == readingsTypeEnum)
                    return function;
            }
            return null;
        }

        /// <summary>
        /// Runs the same pipeline as the 11-bit handler for 10-bit report messages; a change to one
        /// usually needs the same change in the other.
        /// </summary>
        private void logger__10BitReportMessageResponseReceived(object sender, _10BitReportMessageResponseEventArgs e)
        {
            try
            {
                lock (this)
                {
                    XiLogProperties props = GetXiLogProperties(e.PhoneNumber);
                    string msg = string.Format("({0}) {1} {2}", XiLogRes.GetResourceString("srReportMsg"), e.StartDateTime.ToShortDateString(), e.LoggerChannel.ToString());
                    LogMessage(props, msg);
                    // Save the SMS logging data
                    SMSLoggingData loggingData = new SMSLoggingData(props);
                    loggingData.Save(e);
                    // Convert this to an array list of logging functions
                    ArrayList list = new ArrayList();
                    loggingData.AddLoggingFunctions(list);
                    // Save the logging functions to the database
                    foreach (LoggingFunction function in list)
                    {
                        XiLogLoggerPlugIn.Database.AddLoggingFunction(function, false);
                    }
                    XiLogSettings settings = new XiLogSettings();
                    if (settings.WINSExportEnabled)
                        ExportWINS(list, settings.WINSExportPath, props);
                    XiLogConfig.Save(props, DB);
                }
            }
            catch (Exception ex)
            {
                XiLogLoggerPlugIn.LogError(this, ex);
            }
        }

        /// <summary>
        /// Stores the logger's reported name as the site name before logging, so the log line
        /// already shows the new name.
        /// </summary>
        private void logger_NameResponseReceived(object sender, StringResponseEventArgs e)
        {
            try
            {
                XiLogProperties props = GetXiLogProperties(e.PhoneNumber);
                props.Name = e.Value;
                XiLogConfig.Save(props, DB);
                LogMessage(props, e);
            }
            catch (Exception ex)
            {
                XiLogLoggerPlugIn.LogError(this, ex);
            }

        }
        /// <summary>
        /// Stores the commissioning flag from the boolean response, then saves and logs the raw
        /// response.
        /// </summary>
        private void logger_CommissioningModeResponseReceived(object sender, BooleanResponseEventArgs e)
        {
            try
            {
                XiLogProperties props = GetXiLogProperties(e.PhoneNumber);
                props.Commissioning = e.Value;
                XiLogConfig.Save(props, DB);
                LogMessage(props, e);
            }
            catch (Exception ex)
            {
                XiLogLoggerPlugIn.LogError(this, ex);
            }

        }
        /// <summary>
        /// Stores the parsed value as the first host number.
        /// </summary>
        private void logger_HN1RespReceived(object sender, StringResponseEventArgs e)
        {
            try
            {
                XiLogProperties props = GetXiLogProperties(e.PhoneNumber);
                props.HostNumber1 = e.Value;
                XiLogConfig.Save(props, DB);
                LogMessage(props, e);
            }
            catch (Exception ex)
            {
                XiLogLoggerPlugIn.LogError(this, ex);
            }

        }
        /// <summary>
        /// Copies the start and end days into the site's Standby settings and logs the text from
        /// DisplayString instead of the raw response.
        /// </summary>
        private void logger_StandbyRespReceived(object sender, StartEndDaysArgs e)
        {
            try
            {
                XiLogProperties props = GetXiLogProperties(e.PhoneNumber);
                props.Standby.Copy(e);
                XiLogConfig.Save(props, DB);
                LogMessage(props, e.DisplayString());
            }
            catch (Exception ex)
            {
                XiLogLoggerPlugIn.LogError(this, ex);
            }

        }
        /// <summary>
        /// Copies the start and end days into the site's EventWindow settings.
        /// </summary>
        private void logger_EventWindowRespReceived(object sender, StartEndDaysArgs e)
        {
            try
            {
                XiLogProperties props = GetXiLogProperties(e.PhoneNumber);
                props.EventWindow.Copy(e);
                XiLogConfig.Save(props, DB);
                LogMessage(props, e);
            }
            catch (Exception ex)
            {
                XiLogLoggerPlugIn.LogError(this, ex);
            }

        }
        /// <summary>
        /// Picks the alarm number slot from the character just before the first '='. For example,
        /// in "AN2=0123" the '=' is at index 3 and the '2' before it selects AlarmNumber2.
        /// </summary>
        private void logger_AlarmNumberRespReceived(object sender, StringResponseEventArgs e)
        {
            try
            {
                XiLogProperties props = GetXiLogProperties(e.PhoneNumber);
                int index = e.TextResponse.IndexOf('=');
                // If there is no '=' or it is at index 0 or 1, nothing is saved or logged. Any
                // digit other than 1 or 2 changes nothing, but the settings are still saved and
                // the response logged.
                if (index > 1)
                {
                    switch (e.TextResponse[index - 1])
                    {
                        case '1':
                            props.AlarmNumber1 = e.Value;
                            break;
                        case '2':
                            props.AlarmNumber2 = e.Value;
                            break;
                    }
                    XiLogConfig.Save(props, DB);
                    LogMessage(props, e);
                }
            }
            catch (Exception ex)
            {
                XiLogLoggerPlugIn.LogError(this, ex);
            }
        }
        private void logger_AlarmStandyDurRespReceived(object sender, StringResponseEventArgs e)
        {
            try
            {
                XiLogProperties props = GetXiLogProperties(e.PhoneNumber);
                // int.Parse throws on a value that is not a whole number; the catch block logs
                // that error, and the settings are neither saved nor logged.
                props.AlarmStandby = int.Parse(e.Value);
                XiLogConfig.Save(props, DB);
                LogMessage(props, e);
            }
            catch (Exception ex)
            {
                XiLogLoggerPlugIn.LogError(this, ex);
            }
        }
        /// <summary>
        /// Applies the analogue channel setup to the first channel on the same board. When no
        /// channel matches, nothing changes, but the settings are still saved and logged.
        /// </summary>
        private void logger_CCAResponseReceived(object sender, AnalogueChannelArgs e)
        {
            try
            {
                XiLogProperties props = GetXiLogProperties(e.PhoneNumber);
                foreach (AnalogueChannelProperties channel in props.AnalogueChannels)
                {
                    if (channel.Board == e.Board)
                    {
                        channel.Setup(e);
                        break;
                    }
                }
                XiLogConfig.Save(props, DB);
                LogMessage(props, e);
            }
            catch (Exception ex)
            {
                XiLogLoggerPlugIn.LogError(this, ex);
            }
        }
        /// <summary>
        /// Applies the digital channel setup to the first digital channel on the same board; as in
        /// the analogue case, a board with no match still leads to a save and a log line.
        /// </summary>
        private void logger_CCDResponseReceived(object sender, DigitalChannelArgs e)
        {
            try
            {
                XiLogProperties props = GetXiLogProperties(e.PhoneNumber);
                foreach (DigitalChannelProperties channel in props.DigitalChannels)
                {
                    if (channel.Board == e.Board)
                    {
                        channel.Setup(e);
                        break;
                    }
                }
                XiLogConfig.Save(props, DB);
                LogMessage(props, e);
            }
            catch (Exception ex)
            {
                XiLogLoggerPlugIn.LogError(this, ex);
            }
        }
        /// <summary>
        /// Stores the reported flow total on the first digital channel on the same board.
        /// </summary>
        private void logger_FlowTotalResponseReceived(object sender, FlowTotalResponseEventArgs e)
        {
            try
            {
                XiLogProperties props = GetXiLogProperties(e.PhoneNumber);
                foreach (DigitalChannelProperties channel in props.DigitalChannels)
                {
                    if (channel.Board == e.Board)
                    {
                        channel.FlowTotal = e.FlowTotal;
                        break;
                    }
                }
                XiLogConfig.Save(props, DB);
                LogMessage(props, e);
            }
            catch (Exception ex)
            {
                XiLogLoggerPlugIn.LogError(this, ex);
            }

        }
        /// <summary>
        /// Copies the windowed event triggers to the analogue or digital channels, depending on
        /// IsAnalogue. There is no break, so every channel on the matching board gets the same
        /// triggers.
        /// </summary>
        private void logger_WindowedEventTriggerRespReceived(object sender, WindowedEventArgs e)
        {
            try
            {
                XiLogProperties props = GetXiLogProperties(e.PhoneNumber);
                if (e.IsAnalogue)
                {
                    foreach (AnalogueChannelProperties channel in props.AnalogueChannels)
                    {
                        if (channel.Board == e.Board)
                        {
                            channel.Events.WindowedEvents.Copy(e.Triggers);
                        }
                    }
                }
                else
                {
                    foreach (DigitalChannelProperties channel in props.DigitalChannels)
                    {
                        if (channel.Board == e.Board)
                        {
                            channel.Events.WindowedEvents.Copy(e.Triggers);
                        }
                    }
                }
                XiLogConfig.Save(props, DB);
                LogMessage(props, e);
            }
            catch (Exception ex)
            {
                XiLogLoggerPlugIn.LogError(this, ex);
            }

        }
        /// <summary>
        /// Works like the windowed trigger handler but fills DailyEvents, again on every channel on
        /// the matching board.
        /// </summary>
        private void logger_DailyEventTriggerRespReceived(object sender, DailyEventArgs e)
        {
            try
            {
                XiLogProperties props = GetXiLogProperties(e.PhoneNumber);
                if (e.IsAnalogue)
                {
                    foreach (AnalogueChannelProperties channel in props.AnalogueChannels)
                    {
                        if (channel.Board == e.Board)
                        {
                            channel.Events.DailyEvents.Copy(e.Triggers);
                        }
                    }
                }
                else
                {
                    foreach (DigitalChannelProperties channel in props.DigitalChannels)
                    {
                        if (channel.Board == e.Board)
                        {
                            channel.Events.DailyEvents.Copy(e.Triggers);
                        }
                    }
                }
                XiLogConfig.Save(props, DB);
                LogMessage(props, e);
            }
            catch (Exception ex)
            {
                XiLogLoggerPlugIn.LogError(this, ex);
            }
        }

        /// <summary>
        /// Forwards the logger's outgoing message to the plug-in for sending. It is subscribed only
        /// in the XiLogMonitor application and has no try/catch.
        /// </summary>
        private void logger_OnSendSMS(string msg, string phoneNumber)
        {
            XiLogLoggerPlugIn.SendSMS(msg, phoneNumber);
        }
    }
}
