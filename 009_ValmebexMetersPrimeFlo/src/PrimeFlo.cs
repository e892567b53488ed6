/*
 * Reads logged measurements back from a flow meter over a port-numbered Comms link and turns the
 * device's text dump into a list of PrimeFloStorage objects. Comms raises DataReceived for each
 * line, and Process routes it: a \DEVICE line opens a new storage block, header lines fill its
 * Config through ProcessHeader, and once \DATA is seen ProcessData appends numbers to LoggedData.
 * The two flags m_blnIsHeader and m_blnReadingBack are the shared state that decides the route,
 * and ReceiveData must set the readback flag before any value lines are kept. The
 * end-of-transmission line ends slave mode, disconnects and hands the whole list to
 * ReadbackFinished, while any parse error resets the flags and raises ReadbackFailed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalleRex.CommonData;
using DalleRex.CommonLib;

namespace Valmebex.Meters.PrimeFlo
{
    public class PrimeFlo
    {
        public delegate void ReadbackFailedDelegate(Exception ex, String name);
        public event ReadbackFailedDelegate ReadbackFailed;
        public delegate void ReadbackFinishedDelegate(List<PrimeFloStorage> deviceStorage);
        public event ReadbackFinishedDelegate ReadbackFinished;
        /// <summary>
        /// Tells a ReadbackProgress subscriber how to read the object argument: Text and FooterText
        /// carry a string, Max and Value carry an int, and Increment carries null.
        /// </summary>
        public enum UpdateType { Text, FooterText,Value,Max, Increment };
        public delegate void UpdateReadbackDelegate(UpdateType type, object update);
        /// <summary>
        /// Starts with an empty handler, so the many ReadbackProgress calls below can be raised
        /// without a null check even when nobody has subscribed.
        /// </summary>
        public event UpdateReadbackDelegate ReadbackProgress = delegate { };
        public delegate void commstraffic(string strMessage, Comms.Traffic traffic);
        public event commstraffic CommsTrafficReceived;

        /// <summary>
        /// One entry per \DEVICE block in the current dump; Connect replaces the list and
        /// ReadbackFinished receives it.
        /// </summary>
        List<PrimeFloStorage> deviceStorage = new List<PrimeFloStorage>();
        Comms flocomms;

        /// <summary>
        /// The block that header and data lines are written into; it is replaced each time a
        /// \DEVICE line arrives.
        /// </summary>
        PrimeFloStorage currentStorage;
        /// <summary>
        /// True while incoming lines are parsed as header fields; a \DATA line clears it, and
        /// reaching NoOfValues values, a failure or Disconnect sets it again.
        /// </summary>
        private Boolean m_blnIsHeader = true;

        /// <summary>
        /// Set only by ReceiveData; ProcessData ignores lines while it is false, and a "----" line,
        /// a failure or Disconnect clears it.
        /// </summary>
        private Boolean m_blnReadingBack = false;

        public PrimeFlo(int port)
        {
            ChangePort(port);
           
        }

        /// <summary>
        /// Each line Comms delivers goes straight to the parser, so parsing runs on whatever thread
        /// Comms raises the event from.
        /// </summary>
        void flocomms_DataReceived(string newline)
        {
            Process(newline);
        }

        /// <summary>
        /// A link read error ends the readback: both flags return to their start values so the next
        /// readback begins in header mode, and subscribers get the error with the comms-failure
        /// text.
        /// </summary>
        void flocomms_FailedRead(Exception ex)
        {
            ApplicationLog.Instance.Error("Failed Read ::" + ex.Message);
            m_blnIsHeader = true;
            m_blnReadingBack = false;
            if (ReadbackFailed != null)
            {
                ReadbackFailed(ex, Language.srCommsFailure);
            }
        }

        void flocomms_CommsTrafficReceived(string strMessage, Comms.Traffic traffic)
        {
            if (CommsTrafficReceived != null)
            {
                CommsTrafficReceived(strMessage, traffic);
            }
        }

        /// <summary>
        /// The label plus the raw line of the field being parsed; it is passed to ReadbackFailed as
        /// the second argument so a failure names the line that caused it.
        /// </summary>
        private String currentparse = "";
        private void Process(string strdata)
        {
        
            try
            {

               
                // \DEVICE is checked before the header/data split, so a new device block can begin
                // in either mode; StartsWith also strips the label, leaving only the device text
                // in strdata.
                if (ResponseCheck.StartsWith(Valmebex.Meters.PrimeFlo.ResponseCheck.Response.DEVICE, ref strdata))
                {
                    currentparse = "\\DEVICE : parsing: " + strdata;
                    currentStorage = new PrimeFloStorage();
                    deviceStorage.Add(currentStorage);

                    this.currentStorage.Config.Device = strdata;

                    m_blnIsHeader = true;


                }
                else if (strdata.StartsWith("----"))
                {
                    // A dashed line stops value collection; any values after it are dropped until
                    // ReceiveData is called again.
                    m_blnReadingBack = false;
                }
                else if (ResponseCheck.StartsWith(ResponseCheck.Response.ENDOFTRANS, ref strdata))
                {
                    currentparse = "END OF TRAN : parsing: " + strdata;
                    // End of transmission: the device is taken out of slave mode and the link
                    // closed before the finished list is published, so Disconnect has already
                    // reset both flags when subscribers run.
                    EndSlaveMode();
                    Disconnect();
                    if (ReadbackFinished != null)
                    {
                        ReadbackFinished(deviceStorage);
                    }
                  
                }
                else if (m_blnIsHeader==true)
                {
                    ProcessHeader(strdata);
                }
                else 
                {
                    ProcessData(strdata);
                    } 


            }
            catch (Exception ex)
            {
                // Any exception from the header or data parsers, such as an unparsable number or a
                // short split array, lands here and resets to header mode; the devices gathered so
                // far stay in the list.
                m_blnIsHeader = true;
                m_blnReadingBack = false;
                if (ReadbackFailed != null)
                {
                    ReadbackFailed(ex, currentparse);
                }
            }


        }

        /// <summary>
        /// Tries each known label in turn against the line and stores the value part in
        /// currentStorage.Config; only the first matching branch runs. Most branches raise one
        /// progress Increment.
        /// </summary>
        private void ProcessHeader(string strdata)
        {

            if (ResponseCheck.Contains(ResponseCheck.Response.MODE,ref strdata))
            {
                currentparse = "\\MODE : parsing: " + strdata;
                
             this.currentStorage.Config.Mode = strdata;

             // At \MODE the progress range is set to 22 for the header fields; the NUMBEROFVALUES
             // branch later replaces it with the value count.
             ReadbackProgress(UpdateType.Text, string.Format("{0}..", Language.srReadingHeader));
             ReadbackProgress(UpdateType.Max, 22);
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.DATE,ref strdata))
            {
                currentparse = "DATE : parsing: " + strdata;
                
              
                // The date is read as day.month.year: parts 0, 1 and 2 become day, month and year,
                // and the time of day is left at zero.
                String[] d = strdata.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                this.currentStorage.Config.StartDate = new DateTime(Convert.ToInt32(d[2]), Convert.ToInt32(d[1]), Convert.ToInt32(d[0]), 0, 0, 0);
                ReadbackProgress(UpdateType.Increment, null);
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.TIME,ref strdata))
            {
                currentparse = "TIME : parsing: " + strdata;
            
       
                // Example: " 01:02:03" after label removal splits into 01, 02 and 03, giving a
                // TimeSpan of 1 h 2 min 3 s; any other part count throws and ends the readback.
                String[] t = strdata.Trim().Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length == 3)
                {

                    this.currentStorage.Config.StartTime = new TimeSpan(Convert.ToInt32(t[0].Trim()), Convert.ToInt32(t[1].Trim()), Convert.ToInt32(t[2].Trim()));
                }
                else
                {
                    throw new Exception("Failed Reading Time!");
                }
                ReadbackProgress(UpdateType.Increment, null);
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.PARRECORD, ref strdata))
            {
                currentparse = "Par.Record : parsing: " + strdata;
            
       
                this.currentStorage.Config.ParRecord = strdata;
                ReadbackProgress(UpdateType.Increment, null);
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.MEASPOINT,ref strdata))
            {
                currentparse = "Meas. Point No.: : parsing: " + strdata;

                // Colons and dashes are stripped before parsing; a value that still isn't an
                // integer is stored as 0 rather than failing the readback.
                String measPoint = strdata.Replace(":", "").Replace("-", "").Trim();
                int t = 0;
                if (Int32.TryParse(measPoint, out t))
                {
                    this.currentStorage.Config.MeasPointNo = t;
                }
                else
                {
                    this.currentStorage.Config.MeasPointNo = 0;
                }
                ReadbackProgress(UpdateType.Increment, null);
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.OUTERDIAMETER, ref strdata,"mm"))
            {
                // Passing "mm" strips the unit, so "Outer Diameter : 114,3 mm" reduces to " 114,3
                // ", which ConvertToDouble reads as 114.3.
                currentparse = "Outer Diameter : parsing: " + strdata;
                
 
                this.currentStorage.Config.OuterDiameter = ConvertToDouble(strdata);

                ReadbackProgress(UpdateType.Increment, null);
            }

            else if (ResponseCheck.Contains(ResponseCheck.Response.WALLTHICKNESS, ref strdata, "mm"))
            {
                currentparse = "Wall Thickness : parsing: " + strdata;
            
       
                this.currentStorage.Config.WallThickness = ConvertToDouble(strdata);

                ReadbackProgress(UpdateType.Increment, null);
            }

            else if (ResponseCheck.Contains(ResponseCheck.Response.ROUGHNESS, ref strdata, "mm"))
            {
                currentparse = "Roughness : parsing: " + strdata;
            
       
                this.currentStorage.Config.Roughness = ConvertToDouble(strdata);

                ReadbackProgress(UpdateType.Increment, null);
            }

            else if (ResponseCheck.Contains(ResponseCheck.Response.PIPEMATERIAL, ref strdata))
            {
                currentparse = "Pipe Material : parsing: " + strdata;
            
       
                this.currentStorage.Config.PipeMaterial = strdata;
                ReadbackProgress(UpdateType.Increment, null);
            }

            else if (ResponseCheck.Contains(ResponseCheck.Response.LINING,ref strdata))
            {
                currentparse = "Lining : parsing: " + strdata;
            
        
                this.currentStorage.Config.Lining = strdata;
                ReadbackProgress(UpdateType.Increment, null);
            }

            else if (ResponseCheck.Contains(ResponseCheck.Response.MEDIUMTEMP, ref strdata))
            {
                // This branch is checked before MEDIUM because a "Medium Temperat." line also
                // contains "Medium"; swapping the two branches would file temperatures under
                // Medium.
                currentparse = "Medium Temperat. : parsing: " + strdata;
               
       
                this.currentStorage.Config.MediumTemp = strdata;
                ReadbackProgress(UpdateType.Increment, null);
            }

            else if (ResponseCheck.Contains(ResponseCheck.Response.MEDIUM,ref strdata))
            {
                currentparse = "Medium : parsing: " + strdata;
            
       
                this.currentStorage.Config.Medium = strdata;
                ReadbackProgress(UpdateType.Increment, null);
            }

            else if (ResponseCheck.Contains(ResponseCheck.Response.TRANSDUCERTYPE, ref strdata))
            {
                currentparse = "Transducer Type : parsing: " + strdata;
            
       
                this.currentStorage.Config.TransducerType = strdata;
                ReadbackProgress(UpdateType.Increment, null);
            }

            else if (ResponseCheck.Contains(ResponseCheck.Response.SOUNDPATH,ref strdata))
            {
                currentparse = "Sound Path : parsing: " + strdata;
            
       
                this.currentStorage.Config.SoundPath = strdata;
                ReadbackProgress(UpdateType.Increment, null);
            }

            else if (ResponseCheck.Contains(ResponseCheck.Response.TRANSDISTANCE, ref strdata,"mm"))
            {
                currentparse = "Transd. Distance : parsing: " + strdata;
                
       
                this.currentStorage.Config.TransDistance = ConvertToDouble(strdata);
                ReadbackProgress(UpdateType.Increment, null);
            }

            else if (ResponseCheck.Contains(ResponseCheck.Response.DAMPING, ref strdata, "s"))
            {
                // Removal "s" drops every s left in the value, so "Damping : 10 s" becomes " 10 "
                // and is stored as 10.
                currentparse = "Damping : parsing: " + strdata;
               
                this.currentStorage.Config.Damping = Convert.ToInt32(strdata);

                ReadbackProgress(UpdateType.Increment, null);
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.FULLSCALEVAL,ref strdata))
            {
                // The value and its unit are split on spaces: " 5,5 m3/h" gives 5.5 and "m3/h". A
                // value with no unit part throws on t[1], and the catch in Process handles it.
                currentparse = "Full-Scale Val. : parsing: " + strdata;
                
                String[] t  = strdata.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                this.currentStorage.Config.FullScaleValue = ConvertToDouble(t[0]);
                this.currentStorage.Config.FullScaleUnits = t[1];
                ReadbackProgress(UpdateType.Increment, null);
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.CURRENTLOOP,ref strdata))
            {
                currentparse = "Current Loop : parsing: " + strdata;
                
       
                this.currentStorage.Config.CurrentLoop = strdata;
                ReadbackProgress(UpdateType.Increment, null);
            }

            else if (ResponseCheck.Contains(ResponseCheck.Response.STORAGERATE,ref strdata))
            {
                currentparse = "Storage Rate : parsing: " + strdata;
                
                // The AVERAGE and SAMPLES words are removed first so only h:m:s remains; "
                // 00:01:00" becomes a one-minute interval, and any other shape throws.
                String[] t = strdata.Replace("AVERAGE","").Replace("SAMPLES","").Trim()
                                    .Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length == 3)
                {
                   
                    this.currentStorage.Config.Interval = new TimeSpan(Convert.ToInt32(t[0]), Convert.ToInt32(t[1]), Convert.ToInt32(t[2]));
                }
                else
                {
                    throw new Exception("Failed Storage Rate!");
                }
                ReadbackProgress(UpdateType.Increment, null);
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.PHYSICALQUANT, ref strdata))
            {
                currentparse = "Physic. Quant : parsing: " + strdata;
               
       
                this.currentStorage.Config.PhysicalQuantity = strdata;

                ReadbackProgress(UpdateType.Increment, null);
            }

            else if (ResponseCheck.Contains(ResponseCheck.Response.UNITOFMEASURE, ref strdata))
            {
                // The unit is the text inside the first [...] pair, handed to DataUnitsType.Parse.
                // If no bracket pair is present or parsing throws, the catch falls back to IVALUE
                // without raising a progress increment.
                try
                {
                    currentparse = "Unit Of Measure : parsing: " + strdata;
                
                    String s = strdata;

                    Boolean readstart = false;
                    List<String> vals = new List<String>();
                    String add = "";

                    // A small scanner: '[' starts collecting, ']' closes and saves the collected
                    // text, and characters outside brackets are skipped, so "x [A] y [B]" yields A
                    // and then B.
                    foreach (Char c in s)
                    {

                        if (readstart)
                        {
                            if (c == Convert.ToChar("]"))
                            {
                                readstart = false;
                                vals.Add(add);
                            }
                            else
                            {
                                add = add + Convert.ToString(c);
                            }
                        }
                        else if (c == Convert.ToChar("["))
                        {
                            readstart = true;
                            add = "";
                        }

                    }

                    this.currentStorage.Config.UnitofMeasure = new DataUnitsType(DataUnitsType.Parse(vals[0], true));

                    ReadbackProgress(UpdateType.Increment, null);
                }
                catch
                {
                    this.currentStorage.Config.UnitofMeasure = new DataUnitsType(DataUnitsEnum.IVALUE);
                }
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.NUMBEROFVALUES, ref strdata))
            {
                currentparse = "Numb. Of Meas.Val : parsing: " + strdata;
                
       
                // The value count decides when data mode ends, and it becomes the new progress
                // maximum.
                this.currentStorage.Config.NoOfValues = Convert.ToInt32(strdata);
                if (ReadbackProgress != null)
                {
                    ReadbackProgress(UpdateType.Increment, null);
                    ReadbackProgress(UpdateType.Max, this.currentStorage.Config.NoOfValues);
                }
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.DATA, ref strdata))
            {
                currentparse = "\\DATA : parsing: " + strdata;
                // Every following line goes to ProcessData until the expected count is reached.
                m_blnIsHeader = false;
                ReadbackProgress(UpdateType.Text, string.Format("{0}...",Language.srReadingValues));
            } 

        }

        /// <summary>
        /// Keeps a line only when readback is on and the line is not backslash-tagged. The first
        /// ';'-separated field, with commas turned to dots, is parsed as a double, and "???" is
        /// stored as -9999.99. Example: "12,5;\t" gives 12.5.
        /// </summary>
        private void ProcessData(string strdata)
        {
            currentparse = "Data retrieval : parsing: " + strdata;
            if (!strdata.StartsWith("\\") && m_blnReadingBack == true)
            {
                String s = strdata.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)[0].Trim().TrimEnd(new char[] { ';', '\t' });
                s = s.Replace(",", ".");
                if (s == "???")
                {
                    s = "-9999.99";
                }
                this.currentStorage.LoggedData.Add(Double.Parse(s, new LanguageConversion().NumberFormat));
                // The footer shows the running count against NoOfValues, and Value carries the
                // zero-based index of the value just added.
                ReadbackProgress(UpdateType.FooterText, string.Format("{0}...{1} {2} {3}",Language.srReadingValue, this.currentStorage.LoggedData.Count, Language.srOf,this.currentStorage.Config.NoOfValues));
                ReadbackProgress(UpdateType.Value, this.currentStorage.LoggedData.Count-1);

                // When the expected count is reached, the parser returns to header mode, ready for
                // the next block's header lines.
                if (this.currentStorage.LoggedData.Count == this.currentStorage.Config.NoOfValues)
                {
                    m_blnIsHeader = true;
                }
            }
        }

        /// <summary>
        /// Accepts either decimal separator by turning commas into dots before parsing with the
        /// convert field's number format.
        /// </summary>
        private Double ConvertToDouble(String value)
        {
            value = value.Replace(",", ".");
            return Double.Parse(value, convert.NumberFormat);
        }

        private DalleRex.CommonLib.LanguageConversion convert = new LanguageConversion();

        /// <summary>
        /// Sends the end-slave-mode command; Process calls this on end of transmission, before
        /// Disconnect.
        /// </summary>
        public bool EndSlaveMode()
        {
            Boolean ret = flocomms.SendByte(PrimeFloCommands.EndSlaveMode(), "READY");
            return ret;
        }

        /// <summary>
        /// Raises the readback flag before requesting stored data, so that ProcessData does not
        /// drop the first value lines.
        /// </summary>
        public void ReceiveData()
        {
            m_blnReadingBack = true;
            flocomms.SendByte(PrimeFloCommands.ReceiveStoredData());
        }

        #region Public Methods
        /// <summary>
        /// Starts slave mode with Send rather than SendByte and returns what Comms reports.
        /// </summary>
        public Boolean SendWakeUp()
        {
            return flocomms.Send(PrimeFloCommands.StartSlaveMode(), "READY");
        }

        /// <summary>
        /// Reports false only when sending the clear command throws; the device's reply is not
        /// checked.
        /// </summary>
        public Boolean ClearData()
        {
            Boolean ret = true;
            try
            {

                flocomms.SendByte(PrimeFloCommands.ClearStoredData());
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

       

        /// <summary>
        /// Starts a fresh dump: earlier devices and values are discarded before the link opens.
        /// </summary>
        public Boolean Connect()
        {
            deviceStorage = new List<PrimeFloStorage>();
            currentStorage = new PrimeFloStorage();
            return flocomms.Connect();
        }

        

        /// <summary>
        /// Resets both parser flags so the next readback starts in header mode, then closes the
        /// link.
        /// </summary>
        public Boolean Disconnect()
        {
            m_blnIsHeader = true;
            m_blnReadingBack = false;
            return flocomms.Disconnect();
        }

        /// <summary>
        /// Builds a new Comms for the port and hooks its three events to this class; the
        /// constructor uses it, and it can be called again to switch ports.
        /// </summary>
        public void ChangePort(Int32 port)
        {
            flocomms = new Comms(port);
            flocomms.DataReceived += new Comms.newdatareceived(flocomms_DataReceived);
            flocomms.FailedRead += new Comms.failedread(flocomms_FailedRead);
            flocomms.CommsTrafficReceived += new Comms.commstraffic(flocomms_CommsTrafficReceived);
        }
        #endregion

    }
}
