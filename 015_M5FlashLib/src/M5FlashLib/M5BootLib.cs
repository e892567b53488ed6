/*
 * Runs one firmware programming session over a serial port. M5BootExe checks the file path and COM
 * port, copies the session settings into an FSMBoot instance, checks the firmware file when the
 * mode is cfCOMPLETE, and then starts a background thread. That thread steps the FSMBoot state
 * machine, copies its progress into the public vf fields and calls the optional graph callback
 * each time. It stops when the machine returns its exit or error state, then closes the serial
 * port. Callers poll vfProgressSts, vfProgressBarValue, vfBootProgressText and vfErrorDesc, which
 * the worker thread writes while the caller reads them.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
namespace M5FlashLib
{
    public class M5BootLib
    {
        /// <summary>
        /// Session states, stored as a uint in vfProgressSts: cfINIT while a session is being set
        /// up, cfBUSY once the worker starts, and cfOK or cfERR when it finishes or fails.
        /// </summary>
        public enum eStatus
        {
            cfINIT,
            cfOK,
            cfERR,
            cfBUSY
        }

        #region Var Const Program
        /// <summary>
        /// Pause in milliseconds between worker loop steps, passed to Thread.Sleep.
        /// </summary>
        private const int cfWAITSTATETHREADBOOT = 5;
        private const int cfWAITSTATETHREADSTOPCOM = 50;
        private const int cfWAITSTATETHREADCOM = 2500;
        private const int cfWAITSTATEPROGRESS = 200;
        private const int cfWAITSTATECLOSETHREAD = 400;

        /// <summary>
        /// Baud rate codes are the rate in bps divided by 100, e.g. 115200 / 100 = 1152; M5BootExe
        /// sets cfBR_115200 on every call and passes it to FSMBoot.
        /// </summary>
        private const ushort cfBR_9600 = 96;
        private const ushort cfBR_19200 = 192;
        private const ushort cfBR_38400 = 384;
        private const ushort cfBR_57600 = 576;
        private const ushort cfBR_76800 = 768;
        private const ushort cfBR_115200 = 1152;

        private const string cfBRITEM_9600 = "9600 bps";
        private const string cfBRITEM_19200 = "19200 bps";
        private const string cfBRITEM_38400 = "38400 bps";
        private const string cfBRITEM_57600 = "57600 bps";
        private const string cfBRITEM_76800 = "76800 bps";
        private const string cfBRITEM_115200 = "115200 bps";

        private const int cfCOMPORTNUMB = 128;
        private const int cfCOMPORTNUMBMAX = 0xff;

        /// <summary>
        /// Return codes of CheckFile; M5BootExe only tests for cfOKFILE and treats any other value
        /// as an error.
        /// </summary>
        private const uint cfOKFILE = 0;
        private const uint cfNAMEFILEEMPTY = 1;
        private const uint cfFILEERROR = 2; 
        #endregion

        #region Variables
        // Public mambers
        public struct INFOFILESTRUCT
        {
            /// <summary>
            /// File details are kept as display strings, filled by CheckFile from the file name,
            /// size in bytes and last write time.
            /// </summary>
            public string Name;
            public string Length;
            public string LastWriteTime;
        }

        public struct INFOPROGRAMMINGSTRUCT
        {
            /// <summary>
            /// Timing and size of the last session as text: StartTime is set when the worker
            /// starts, and the others only on success, with EndTime as HH:mm:ss, Duration in
            /// milliseconds from TimerDuration and ByteProgr from the FSMBoot firmware size.
            /// </summary>
            public string StartTime;
            public string EndTime;
            public string Duration;
            public string ByteProgr;
        }
 
        // vf - Variables in Form for interface     
        public string vfErrorDesc;                      // Description of errors detected
        /// <summary>
        /// Holds an eStatus value cast to uint; written by M5BootExe and by the worker thread.
        /// </summary>
        public uint vfProgressSts;                      // Progress status:
        public int vfProgressBarValue;                  // Bar progress report
        public string vfBootProgressText;               // Text progress report
        /// <summary>
        /// Set to true after each worker step copies new progress values; this class only ever sets
        /// it to true.
        /// </summary>
        public bool vfBootProgressVerb;
        /// <summary>
        /// Invoked on the worker thread once per loop step, including the final one, so a handler
        /// that touches UI controls runs off the UI thread.
        /// </summary>
        public delegate void sGraphManageLib();         // Eventual callback function for graph handle
        public sGraphManageLib vfGraphManageLib; 
    
        
        private COMHandle vfCOMHandle;
        private FSMBoot vfFSMBoot;

        // vf - Variables in Form for file
        public string vfPathNameFileName;
        private string vfCurrentDirectory;
        public INFOFILESTRUCT vfInfoFile;

        // vf - Variables in Form for communication
        public string vfComPort;

        // vf - Variables in Form for programming
        private ushort vfProgrammingBaudRate;
        public INFOPROGRAMMINGSTRUCT vfInfoProgr;

        // Variables for timer and thread
        private int vfStartTimerDuration;   
        private int vfCOMReportNum;          
        private bool vfStopComSearch = false;   
        /// <summary>
        /// Worker thread running sThreadBootloaderSafe; replaced on each M5BootExe call that passes
        /// validation.
        /// </summary>
        private Thread BootLoaderThread;       

        // vf - Variables in Form for errors
        private string vfStrErrorString;                // String for error handle

        #endregion


        /// <summary>
        /// One COMHandle is shared by this class and the FSMBoot created here; the Stampa delegate
        /// goes only to FSMBoot. vfCurrentDirectory starts as c:\ and is overwritten by CheckFile.
        /// </summary>
        public M5BootLib(COMHandle.StampaDel Stampa, COMHandle COMHandle)
        {
            vfCOMHandle = null;
            vfFSMBoot = null;
            vfCurrentDirectory = @"c:\";
            vfStartTimerDuration = 0;
            
            vfCOMHandle = COMHandle;
            vfFSMBoot = new FSMBoot(Stampa, COMHandle);
        }

        /// <summary>
        /// Returns at once without waiting for programming. On success vfProgressSts is cfBUSY and
        /// the worker is running; on failure it is cfERR with the reason in vfErrorDesc. A file
        /// path is required only in cfCOMPLETE mode.
        /// </summary>
        public void M5BootExe(FSMBoot.eBootModes aBootModeActive, Board.EnumMicroType micro, FSMBoot.EnumProgramCaller PrgCaller)
        {
            try
            {
                vfErrorDesc = null;
                vfProgressSts = (uint)eStatus.cfINIT;
                vfProgrammingBaudRate = cfBR_115200;
                vfProgressBarValue = 0;

                // Operators.CompareString treats null as an empty string, so this matches both
                // null and "". Validation errors do not return here; the single status check after
                // CheckFile decides whether to stop.
                if (Operators.CompareString(vfPathNameFileName, null, false) == 0 && aBootModeActive == FSMBoot.eBootModes.cfCOMPLETE)
                {
                    // Error, Path empty
                    vfErrorDesc = "Path Empty";
                    vfProgressSts = (uint)eStatus.cfERR;
                }

                // If both path and port are empty, this message replaces Path Empty.
                if (Operators.CompareString(vfComPort, null, false) == 0)
                {
                    // Error, COM empty
                    vfErrorDesc = "COM Empty";
                    vfProgressSts = (uint)eStatus.cfERR;
                }

                // Initialization of struct
                vfFSMBoot.vfProgrammingBaudRate = vfProgrammingBaudRate;
                vfFSMBoot.vfComPort = vfComPort;
                vfFSMBoot.vfCOMHandle = vfCOMHandle;
                vfFSMBoot.vfBootModeActive = aBootModeActive;
                // The micro type enum is narrowed to a byte for FSMBoot.
                vfFSMBoot.micro = (byte)micro;
                vfFSMBoot.BootProgramCaller = PrgCaller;                //M5F report call type

                if (vfFSMBoot.vfBootModeActive == FSMBoot.eBootModes.cfCOMPLETE)
                {
                    // CheckFile runs even when a path or port error has already been recorded, and
                    // it may replace vfErrorDesc.
                    if (CheckFile(micro) != cfOKFILE)
                    {
                        vfProgressSts = (uint)eStatus.cfERR;
                    }
                }

                if (vfProgressSts == (uint)eStatus.cfERR)
                {
                    return;
                }

                // Thread for Programming code
                BootLoaderThread = new Thread(sThreadBootloaderSafe);
                // A background thread does not keep the process alive, so closing the application
                // ends a session that is still in progress.
                BootLoaderThread.IsBackground = true;
                BootLoaderThread.Start();
                vfProgressSts = (uint)eStatus.cfBUSY;
            }
            catch (Exception exception1)
            {
                // Any exception during setup is shown in a message box and leaves the status at
                // cfERR.
                ProjectData.SetProjectError(exception1);
                Exception exception = exception1;
                vfStrErrorString = "Error source: " + exception.Source + "\r\n\r\nError StackTrace: " + exception.StackTrace + "\r\n\r\nError Message: " + exception.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                vfProgressSts = (uint)eStatus.cfERR;
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Checks the firmware file and records its details. Returns cfNAMEFILEEMPTY when the path
        /// has no file name part, and cfFILEERROR when FSMBoot rejects the file or any exception
        /// occurs; otherwise cfOKFILE. The file name is saved to the Path_Firmware setting before
        /// the file contents are checked, so a rejected file is still saved.
        /// </summary>
        private uint CheckFile(Board.EnumMicroType micro)
        {
            uint functionReturnValue;
            System.IO.FileInfo Fileinfo;
            try
            {
                Fileinfo = My.MyProject.Computer.FileSystem.GetFileInfo(vfPathNameFileName);
                // Path.GetFileName keeps only the part after the last separator, e.g.
                // C:\fw\app.m5f gives app.m5f, while a path ending in a separator gives an empty
                // string.
                vfCurrentDirectory = System.IO.Path.GetFileName(vfPathNameFileName);
                if (vfCurrentDirectory.Length > 0)
                {
                    My.MySettingsProperty.Settings.Path_Firmware = vfCurrentDirectory;
                    My.MySettingsProperty.Settings.Save();
                }
                else
                {
                    // Error, file empty
                    vfErrorDesc = "File Empty";
                    functionReturnValue = cfNAMEFILEEMPTY;
                    return functionReturnValue;
                }

                // File Information
                vfInfoFile.Name = System.IO.Path.GetFileName(vfPathNameFileName);
                vfInfoFile.Length = "" + Conversions.ToString(Fileinfo.Length);
                vfInfoFile.LastWriteTime = "" + Conversions.ToString(Fileinfo.LastWriteTime);

                //Load M5F/M5T
                vfFSMBoot.vfPathNameFileName = vfPathNameFileName;
                // FSMBoot loads and checks the file for the given micro type, using the path set
                // just above; on failure its error text becomes vfErrorDesc.
                if (vfFSMBoot.fPrg_BootNewFwCheck(micro)== false)
                {
                    vfErrorDesc = vfFSMBoot.vfFSMErrorHandle;
                    functionReturnValue = cfFILEERROR;
                }
                else
                {
                    functionReturnValue = cfOKFILE;
                }
            }
            catch (Exception exception1)
            {
                ProjectData.SetProjectError(exception1);
                Exception exception = exception1;
                vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + exception.Source + "\r\n\r\nError StackTrace: " + exception.StackTrace + "\r\n\r\nError Message: " + exception.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                functionReturnValue = cfFILEERROR;
                ProjectData.ClearProjectError();
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Worker thread body. It records the start time and resets FSMBoot through sPrg_InitVar.
        /// It then steps the state machine until the machine returns vfExitState or vfErrorState,
        /// and finally closes the serial port.
        /// </summary>
        private void sThreadBootloaderSafe()
        {
            try
            {
                ushort vlStateReq;
                vfErrorDesc = null;
                vfProgressSts = (uint)eStatus.cfBUSY;

                // Set Duration Init
                StartTimerDuration();

                // INFOPROGRAMMINGSTRUCT
                vfInfoProgr.StartTime = Conversions.ToDate(DateAndTime.Now).ToString("HH:mm:ss");

                vfProgressBarValue = 0;

                vfFSMBoot.sPrg_InitVar();

                // Timer for routine of recursive function both for TO and Delay for a context
                Stopwatch vlTimerFunction = new Stopwatch();
                // One stopwatch is passed by reference to every FSM step, so FSMBoot can measure
                // timeouts and delays across calls and may restart or replace it.
                vlTimerFunction.Reset();
                vlTimerFunction.Start();
                // Each pass runs one FSM step and sets the bar value to the FSM's ProgressBar
                // divided by 100 and rounded, e.g. 4560 gives 46. It then copies the progress
                // text.
                while (true)
                {
                    //Recursive FSM for programming
                    vlStateReq = vfFSMBoot.sBootloaderFSMStart(ref vlTimerFunction);

                    // Show progress bar
                    vfProgressBarValue = (int)Math.Round((double)(vfFSMBoot.vfFSMProgressHandle.ProgressBar / 100.0));
                    vfBootProgressText = vfFSMBoot.vfFSMProgressHandle.ProgressStr;
                    vfBootProgressVerb = true;

                    // Check End Bootloader
                    if (vlStateReq == vfFSMBoot.vfExitState)
                    {
                        // End time, elapsed milliseconds and firmware size are filled before cfOK
                        // is set, so a caller that sees cfOK finds them already set.
                        vfInfoProgr.EndTime = "";
                        vfInfoProgr.EndTime = Conversions.ToDate(DateAndTime.Now).ToString("HH:mm:ss");
                        vfInfoProgr.Duration = "" + Conversions.ToString(TimerDuration());
                        vfInfoProgr.ByteProgr = "" + Conversions.ToString(vfFSMBoot.vfFirmwareSize);
                        vfProgressSts = (uint)eStatus.cfOK;
                    }
                    else if (vlStateReq == vfFSMBoot.vfErrorState)
                    {
                        // A failure takes its text from FSMBoot's error field.
                        vfErrorDesc = vfFSMBoot.vfFSMErrorHandle;
                        vfProgressSts = (uint)eStatus.cfERR;
                    }

                    // Call callback graph
                    if (vfGraphManageLib != null)
                    {
                        // Called after the status update, so the callback also sees the final cfOK
                        // or cfERR state.
                        vfGraphManageLib();
                    }

                    // Check Exit
                    if (vfProgressSts == (uint)eStatus.cfOK | vfProgressSts == (uint)eStatus.cfERR)
                    {
                        break;
                    }
                    // The short sleep keeps the loop from spinning the CPU between FSM steps.
                    Thread.Sleep(cfWAITSTATETHREADBOOT);
                }
                // Reached only after the loop breaks; an exception skips this call and goes to the
                // catch.
                vfFSMBoot.sBootloaderCloseSerial();
            }
            catch (Exception exception1)
            {
                ProjectData.SetProjectError(exception1);
                // The status is set before the message box, because MsgBox blocks this thread
                // until the user dismisses it.
                vfProgressSts = (uint)eStatus.cfERR;
                Exception exception = exception1;
                vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + exception.Source + "\r\n\r\nError StackTrace: " + exception.StackTrace + "\r\n\r\nError Message: " + exception.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Closes the serial port through FSMBoot; the worker does the same itself when a session
        /// ends.
        /// </summary>
        public void BootCloseSerial()
        {
            try
            {   
                vfFSMBoot.sBootloaderCloseSerial();
            }
            catch (Exception exception1)
            {
                ProjectData.SetProjectError(exception1);
                Exception exception = exception1;
                vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + exception.Source + "\r\n\r\nError StackTrace: " + exception.StackTrace + "\r\n\r\nError Message: " + exception.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Ends the serial connection through FSMBoot's kill routine rather than its close routine.
        /// </summary>
        public void sM5BootEnd()
        {
            try
            {
                vfFSMBoot.sBootloaderKillSerial();
            }
            catch (Exception exception1)
            {
                ProjectData.SetProjectError(exception1);
                Exception exception = exception1;
                vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + exception.Source + "\r\n\r\nError StackTrace: " + exception.StackTrace + "\r\n\r\nError Message: " + exception.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Aborts the worker through sStopThread, then drops the reference to it.
        /// </summary>
        private void sKillThread()
        {
            try
            {
                sStopThread();
                BootLoaderThread = null;
            }
            catch (Exception exception1)
            {
                ProjectData.SetProjectError(exception1);
                Exception exception = exception1;
                vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + exception.Source + "\r\n\r\nError StackTrace: " + exception.StackTrace + "\r\n\r\nError Message: " + exception.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                ProjectData.ClearProjectError();
            }
        }
        /// <summary>
        /// Aborts the worker thread if one was created and does nothing when the field is null.
        /// </summary>
        private void sStopThread()
        {
            try
            {
                if ((BootLoaderThread == null) == false)
                {
                    BootLoaderThread.Abort();
                }
            }
            catch (Exception exception1)
            {
                ProjectData.SetProjectError(exception1);
                Exception exception = exception1;
                vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + exception.Source + "\r\n\r\nError StackTrace: " + exception.StackTrace + "\r\n\r\nError Message: " + exception.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Returns the milliseconds elapsed since StartTimerDuration, measured with
        /// Computer.Clock.TickCount. Both signed tick values are shifted by 2^31 into the uint
        /// range, which keeps their order, e.g. start 100 and now 350 become 2147483748 and
        /// 2147483998, giving 250. On an exception it returns 0.
        /// </summary>
        private uint TimerDuration()
        {
            uint functionReturnValue;
            uint vlSub;
            uint vlMeasureTime;

            uint vlStartTimerDuration;
            uint vlTimerDuration;


            try
            {
                vlStartTimerDuration = (uint)(vfStartTimerDuration - -2147483648L);
                vlTimerDuration = (uint)(My.MyProject.Computer.Clock.TickCount - -2147483648L);
                if (vlStartTimerDuration <= vlTimerDuration)
                {
                    vlSub = vlTimerDuration - vlStartTimerDuration;
                }
                else
                {
                    // The current count is below the start, which means TickCount wrapped past
                    // int.MaxValue since the start, so the gap is measured through the top of the
                    // uint range.
                    vlSub = uint.MaxValue - (vlStartTimerDuration - vlTimerDuration);
                }
                vlMeasureTime = vlSub;
                functionReturnValue = vlMeasureTime;
            }
            catch (Exception exception1)
            {
                ProjectData.SetProjectError(exception1);
                Exception exception = exception1;
                vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + exception.Source + "\r\n\r\nError StackTrace: " + exception.StackTrace + "\r\n\r\nError Message: " + exception.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                functionReturnValue = 0u;
                ProjectData.ClearProjectError();
            }
            return functionReturnValue;
        }

        // Set StartDuration 
        private void StartTimerDuration()
        {
            try
            {
                // Stores the raw signed tick count; TimerDuration shifts it before subtracting.
                vfStartTimerDuration = My.MyProject.Computer.Clock.TickCount;
            }
            catch (Exception exception1)
            {
                ProjectData.SetProjectError(exception1);
                Exception exception = exception1;
                vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + exception.Source + "\r\n\r\nError StackTrace: " + exception.StackTrace + "\r\n\r\nError Message: " + exception.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                ProjectData.ClearProjectError();
            }
        }
    }


}
