/*
 * Runs a firmware flash, identify-only or reset-only job on a background thread and reports its
 * progress through public fields. The caller sets vfComPort and, for flashing, vfPathNameFileName,
 * then calls M5FlashExe. That method validates the inputs, copies the settings into the shared
 * FSMFlash instance, checks the firmware file and starts sThreadBootloaderSafe. The worker steps
 * the state machine, copies progress and results into public fields, and calls vfGraphManageLib
 * after each step until the status becomes OK or ERR. Callers poll vfProgressSts or IsThOn to
 * follow the job.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace M5FlashLib
{
	public class M5FlashLib
	{

		// ------------------------------------
		//      CONSTANT GLOBALS
		// ------------------------------------

		private const int cfWAITSTATETHREADBOOT = 5;

		private const int cfWAITSTATELOG = 50;
		private const int cfWAITSTATETHREADSTOPCOM = 50;
		private const int cfWAITSTATETHREADCOM = 2500;
		private const int cfWAITSTATEPROGRESS = 200;
		private const int cfWAITSTATECLOSETHREAD = 400;
		private const int cfWAITSTATECLOSEAPP = 2500;
		private const int cfWAITSTATESEARCHCOM = 1500;

		/// <summary>
		/// Baud rate codes are the bit rate divided by 100, so 9600 bps becomes 96 and 1.5 Mbps
		/// becomes 15000.
		/// </summary>
		private const ushort cfBR_9600 = 96;
		private const ushort cfBR_19200 = 192;
		private const ushort cfBR_38400 = 384;
		private const ushort cfBR_57600 = 576;
		private const ushort cfBR_76800 = 768;
		private const ushort cfBR_115200 = 1152;
		private const ushort cfBR_1500000 = 15000;

		private const string cfBRITEM_9600 = "9600 bps";
		private const string cfBRITEM_19200 = "19200 bps";
		private const string cfBRITEM_38400 = "38400 bps";
		private const string cfBRITEM_57600 = "57600 bps";
		private const string cfBRITEM_76800 = "76800 bps";
		private const string cfBRITEM_115200 = "115200 bps";
		private const string cfBRITEM_1500000 = "1.5 Mbps";

		private const int cfCOMPORTNUMB = 50;
		private const int cfCOMPORTNUMBMAX = 255;

		/// <summary>
		/// Return codes of CheckFile, which M5FlashExe compares against cfOKFILE.
		/// </summary>
		private const uint cfOKFILE = 0u;
		private const uint cfNAMEFILEEMPTY = 1u;
		private const uint cfFILEERROR = 2u;

		/// <summary>
		/// Stored as a uint in vfProgressSts, so comparisons cast the members to uint.
		/// </summary>
		public enum eStatus : int
		{
			cfINIT = 0, // Programmer non avviato
			cfOK = 1,
			cfERR = 2,  // il programmer ha finito, con errori
			cfBUSY = 3  // in esecuzione
		}

		// ------------------------------------
		//      VARIABLES
		// ------------------------------------        

		private COMHandle vfCOMHandle = null;
		private FSMFlash vfFSMFlash = null;
		private FSMBoot vfFSMBoot = null;

		/// <summary>
		/// The worker thread invokes this once per state machine step, so handlers run off the UI
		/// thread.
		/// </summary>
		public delegate void sGraphManageLib();
		public sGraphManageLib vfGraphManageLib;

		public string vfPathNameFileName;
		public string vfComPort;
		private string vfStrErrorString;
		private string vfCurrentDirectory = "c:\\";

		public struct INFOFILESTRUCT
		{
			public string Name;
			public string Length;
			public string LastWriteTime;
		}
		public INFOFILESTRUCT vfInfoFile;
		public struct INFOPROGRAMMINGSTRUCT
		{
			public string StartTime;
			public string EndTime;
			public string Duration;
			public string ByteProgr;
			public bool Result;
		}
		public INFOPROGRAMMINGSTRUCT vfInfoProgr;

		public string vfErrorDesc;
		public uint vfProgressSts = 0;          // 0 = "INIT", 1 = "OK", 2 = "ERROR", 3  = "RUN"
		public int vfProgressBarValue = 0;
		public string vfFlashProgressText;
		public bool vfFlashProgressVerb = false;

		private int vfStartTimerDuration = 0;

		private int vfCOMReportNum = 0;

		private bool vfStopComSearch = false;

		private ushort vfProgrammingBaudRate;

		private System.Threading.Thread BootLoaderThread;

		public FSMFlash.eFlashModes vfUserBootModeActive;
		public string vfProduct;
		/// <summary>
		/// Three slots are allocated, but the worker fills only indexes 0 and 1.
		/// </summary>
		public string[] vfLoaderVersion = new string[3];
		public string[] vfFirmwareVersion = new string[3];

		// ------------------------------------
		//      API START
		// ------------------------------------

		public void M5FlashExe(FSMFlash.eFlashModes aUserBootModeActive, Board.EnumMicroType micro, FSMFlash.EnumProgramCaller PrgCaller)
		{
			try
			{
				// Clears the error text and status from any earlier run before validating, so an
				// early return reports only this call's problem.
				vfErrorDesc = null;
				vfProgressSts = (uint)eStatus.cfINIT;

				// Every run asks the state machine for the 1.5 Mbps code; the other rates are not
				// selected here.
				vfProgrammingBaudRate = cfBR_1500000;
				vfProgressBarValue = 0;

				if (string.IsNullOrEmpty(vfComPort))
				{
					vfErrorDesc = "COM Empty";
					vfProgressSts = (uint)eStatus.cfERR;
					return;
				}

				// One FSMFlash instance is reused across runs, so these settings must be copied in
				// on each call before the thread starts.
				vfFSMFlash.vfProgrammingBaudRate = vfProgrammingBaudRate;
				vfFSMFlash.vfComPort = vfComPort;
				vfFSMFlash.vfCOMHandle = vfCOMHandle;
				vfFSMFlash.vfUserBootModeActive = aUserBootModeActive;
				vfUserBootModeActive = aUserBootModeActive;
				vfFSMFlash.micro = (byte)micro;
				vfFSMFlash.FlashProgramCaller = PrgCaller;

				// Reset-only and identify-only modes write no firmware, so they skip the path and
				// file checks.
				if (aUserBootModeActive != FSMFlash.eFlashModes.cfRESETONLY &&
				    aUserBootModeActive != FSMFlash.eFlashModes.cfIDENTIFYONLY)
				{
					if (string.IsNullOrEmpty(vfPathNameFileName))
					{
						vfErrorDesc = "Path Empty";
						vfProgressSts = (uint)eStatus.cfERR;
						return;
					}
					if (CheckFile() != cfOKFILE)
					{
						vfProgressSts = (uint)eStatus.cfERR;
						return;
					}
				}

				// A background thread does not keep the process alive if the application exits
				// while a job is running.
				BootLoaderThread = new System.Threading.Thread(sThreadBootloaderSafe);
				BootLoaderThread.IsBackground = true;
				BootLoaderThread.Start();


				vfProgressSts = (uint)eStatus.cfBUSY;
				return;

			}
			catch (Exception ex)
			{
				vfStrErrorString = "Error source: " + ex.Source + "\r\n\r\n" + "Error StackTrace: " + ex.StackTrace + "\r\n\r\n" + "Error Message: " + ex.Message;
				Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly);
				vfProgressSts = (uint)eStatus.cfERR;
			}
		}

		private uint CheckFile()
		{
			try
			{
				System.IO.FileInfo fileInfo;
				fileInfo = global::M5FlashLib.My.MyProject.Computer.FileSystem.GetFileInfo(vfPathNameFileName);
				// GetFileName keeps only the name part, so a path ending in a separator, such as
				// "C:\fw\", yields "" and the check returns cfNAMEFILEEMPTY. That name part, not
				// the folder, is what gets saved into the Path_Firmware setting.
				vfCurrentDirectory = System.IO.Path.GetFileName(vfPathNameFileName);
				if (vfCurrentDirectory.Length > 0)
				{
					global::M5FlashLib.My.MySettingsProperty.Settings.Path_Firmware = vfCurrentDirectory;
					global::M5FlashLib.My.MySettingsProperty.Settings.Save();
				}
				else
				{
					vfErrorDesc = "File Empty";
					return cfNAMEFILEEMPTY;
				}

				vfInfoFile.Name = System.IO.Path.GetFileName(vfPathNameFileName);
				// Size and timestamp are stored as text for display by the caller.
				vfInfoFile.Length = "" + Conversions.ToString(fileInfo.Length);
				vfInfoFile.LastWriteTime = "" + Conversions.ToString(fileInfo.LastWriteTime);

				vfFSMFlash.vfPathNameFileName = vfPathNameFileName;
				// The state machine validates the file contents; on failure its own error text
				// becomes vfErrorDesc.
				if (!vfFSMFlash.fPrg_FlashNewFwCheck())
				{
					vfErrorDesc = vfFSMFlash.vfFSMErrorHandle;
					return cfFILEERROR;
				}
				return cfOKFILE;

			}
			catch (Exception ex)
			{
				vfStrErrorString = "Error source: " + ex.Source + "\r\n\r\n" + "Error StackTrace: " + ex.StackTrace + "\r\n\r\n" + "Error Message: " + ex.Message;
				Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly);
				vfProgressSts = (uint)eStatus.cfERR;
				return cfFILEERROR;
			}
		}

		/// <summary>
		/// True while the worker runs. It is cleared in the finally block even after an exception,
		/// so IsThOn can be polled to wait for the thread to finish.
		/// </summary>
		private bool thOn = false;
		public bool IsThOn()
		{
			return thOn;
		}

		private void sThreadBootloaderSafe()
		{
			thOn = true;
			try
			{
				vfErrorDesc = null;
				vfProgressSts = (uint)eStatus.cfBUSY;

				// Captures the start tick that TimerDuration later subtracts to fill Duration.
				StartTimerDuration();
				vfInfoProgr.StartTime = DateTime.Now.ToString("HH:mm:ss");

				vfProgressBarValue = 0;

				// Resets the state machine's variables so a new run does not continue from the
				// previous run's state.
				vfFSMFlash.sPrg_InitVar();

				while (true)
				{
					// Each call advances the state machine one step and returns its current state.
					// That state is compared with the machine's exit and error states below.
					ushort fstate = vfFSMFlash.sUserloaderFSMStart();

					// ProgressBar is scaled down by 100 and rounded; for example, 4550 gives 46.
					// The checked cast throws if the result does not fit an int.
					vfProgressBarValue = checked((int)Math.Round(vfFSMFlash.vfFSMProgressHandle.ProgressBar / 100d));
					vfFlashProgressText = vfFSMFlash.vfFSMProgressHandle.ProgressStr;
					vfFlashProgressVerb = true;

					// Reaching the exit state means success, so product and version data are
					// copied out for the caller.
					if (fstate == vfFSMFlash.vfExitState)
					{
						vfInfoProgr.Result = true;
						vfProduct = vfFSMFlash.vfProduct;

						vfLoaderVersion[0] = vfFSMFlash.vfLoaderVersionRead[0];
						vfFirmwareVersion[0] = vfFSMFlash.vfFirmwareVersionRead[0];
						vfLoaderVersion[1] = vfFSMFlash.vfLoaderVersionRead[1];
						vfFirmwareVersion[1] = vfFSMFlash.vfFirmwareVersionRead[1];


						// Checks indexes 0 and 1. A firmware version is blanked if it is shorter
						// than eight characters or starts with "NO VALID" in any letter case; for
						// example, "no valid fw" becomes "".
						byte i = 0;
						do
						{
							if (vfFirmwareVersion[i].Length >= 8)
							{
								string s = vfFirmwareVersion[i].ToUpper().Substring(0, 8);
								if (s == "NO VALID")
								{
									vfFirmwareVersion[i] = "";
								}
							}
							else
							{
								vfFirmwareVersion[i] = "";
							}
							i += 1;
						} while (i <= 1);
						vfInfoProgr.EndTime = DateTime.Now.ToString("HH:mm:ss");
						// Elapsed time in clock ticks, measured from StartTimerDuration.
						vfInfoProgr.Duration = "" + Conversions.ToString(TimerDuration());

						vfInfoProgr.ByteProgr = "" + vfFSMFlash.vfApplicationSize;
						vfProgressSts = (uint)eStatus.cfOK;
					}
					else if (fstate == vfFSMFlash.vfErrorState)
					{
						vfErrorDesc = vfFSMFlash.vfFSMErrorHandle;
						vfProgressSts = (uint)eStatus.cfERR;
					}



					if (vfGraphManageLib != null)
					{
						vfGraphManageLib();
					}

					// Only a final OK or ERR ends the loop. Any other state sleeps 5 ms and steps
					// again.
					if (vfProgressSts == (uint)eStatus.cfOK || vfProgressSts == (uint)eStatus.cfERR)
					{
						break;
					}

					System.Threading.Thread.Sleep(5);
				}
				// Abort and serial close run only when the loop ends normally. An exception skips
				// them and goes straight to the message box.
				vfFSMFlash.sWriteAbort();
				vfFSMFlash.sUserloaderCloseSerial();
			}
			catch (Exception ex)
			{
				vfStrErrorString = "Error source: " + ex.Source + "\r\n\r\n" + "Error StackTrace: " + ex.StackTrace + "\r\n\r\n" + "Error Message: " + ex.Message;
				Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly);
				vfProgressSts = (uint)eStatus.cfERR;
			}
			finally
			{
				thOn = false;
			}
		}

		/// <summary>
		/// Only clears the previous result flag; status and error text are reset later by
		/// M5FlashExe.
		/// </summary>
		public void sM5FlashInit()
		{
			try
			{
				vfInfoProgr.Result = false;


			}
			catch (Exception ex)
			{
				vfStrErrorString = "Error source: " + ex.Source + "\r\n\r\n" + "Error StackTrace: " + ex.StackTrace + "\r\n\r\n" + "Error Message: " + ex.Message;
				Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly);
				vfProgressSts = (uint)eStatus.cfERR;
			}
		}

		/// <summary>
		/// Delegates teardown of the state machine's serial connection.
		/// </summary>
		public void sM5FlashEnd()
		{
			try
			{
				vfFSMFlash.sUserloaderKillSerial();

			}
			catch (Exception ex)
			{
				vfStrErrorString = "Error source: " + ex.Source + "\r\n\r\n" + "Error StackTrace: " + ex.StackTrace + "\r\n\r\n" + "Error Message: " + ex.Message;
				Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly);
				vfProgressSts = (uint)eStatus.cfERR;
			}
		}

		/// <summary>
		/// Stops the worker and drops the reference so a later M5FlashExe creates a fresh thread.
		/// </summary>
		private void sKillThread()
		{
			try
			{
				sStopThread();
				BootLoaderThread = null;

			}
			catch (Exception ex)
			{
				vfStrErrorString = "Error source: " + ex.Source + "\r\n\r\n" + "Error StackTrace: " + ex.StackTrace + "\r\n\r\n" + "Error Message: " + ex.Message;
				Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly);
				vfProgressSts = (uint)eStatus.cfERR;
			}
		}

		private void sStopThread()
		{
			try
			{
				if (BootLoaderThread != null)
				{
					BootLoaderThread.Abort();
				}

			}
			catch (Exception ex)
			{
				vfStrErrorString = "Error source: " + ex.Source + "\r\n\r\n" + "Error StackTrace: " + ex.StackTrace + "\r\n\r\n" + "Error Message: " + ex.Message;
				Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly);
				vfProgressSts = (uint)eStatus.cfERR;
			}
		}

		/// <summary>
		/// Returns the board's micro count as a byte, or 0 if the query throws.
		/// </summary>
		public byte checkHowManyMicro()
		{
			byte temp = 0;
			try
			{
				temp = (byte)Board.Check_micro_board(Board.BoardConnected);

			}
			catch (Exception ex)
			{
				vfStrErrorString = "Error source: " + ex.Source + "\r\n\r\n" + "Error StackTrace: " + ex.StackTrace + "\r\n\r\n" + "Error Message: " + ex.Message;
				Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly);
				vfProgressSts = (uint)eStatus.cfERR;
			}
			return temp;
		}

		/// <summary>
		/// Delegates a software reset of the micro to the state machine.
		/// </summary>
		public void FlashSoftwareReset()
		{
			try
			{
				vfFSMFlash.MicroResetSw();

			}
			catch (Exception ex)
			{
				vfStrErrorString = "Error source: " + ex.Source + "\r\n\r\n" + "Error StackTrace: " + ex.StackTrace + "\r\n\r\n" + "Error Message: " + ex.Message;
				Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly);
				vfProgressSts = (uint)eStatus.cfERR;
			}
		}

		/// <summary>
		/// Both signed tick values are shifted by subtracting int.MinValue, which maps them in
		/// order onto 0..uint.MaxValue so they compare as unsigned. For example, start 1000 and now
		/// 4000 become 2147484648 and 2147487648, giving 3000. When the current value is below the
		/// start, the counter has wrapped, and the else branch measures the distance across the
		/// wrap.
		/// </summary>
		private uint TimerDuration()
		{
			uint t_Result = 0;
			try
			{
				uint t_StopTimerDuration;
				uint t_TimerDuration;
				t_StopTimerDuration = checked((uint)(vfStartTimerDuration - (long)int.MinValue));
				t_TimerDuration = checked((uint)(global::M5FlashLib.My.MyProject.Computer.Clock.TickCount - (long)int.MinValue));
				if (t_StopTimerDuration <= t_TimerDuration)
				{
					t_Result = t_TimerDuration - t_StopTimerDuration;
				}
				else
				{
					t_Result = uint.MaxValue - (t_StopTimerDuration - t_TimerDuration);
				}

			}
			catch (Exception ex)
			{
				vfStrErrorString = "Class name: FSMFlash" + "\r\n\r\n" + "Error source: " + ex.Source + "\r\n\r\n" + "Error StackTrace: " + ex.StackTrace + "\r\n\r\n" + "Error Message: " + ex.Message;
				Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly);
			}
			return t_Result;
		}

		private void StartTimerDuration()
		{
			try
			{
				vfStartTimerDuration = global::M5FlashLib.My.MyProject.Computer.Clock.TickCount;

			}
			catch (Exception ex)
			{
				vfStrErrorString = "Class name: FSMFlash" + "\r\n\r\n" + "Error source: " + ex.Source + "\r\n\r\n" + "Error StackTrace: " + ex.StackTrace + "\r\n\r\n" + "Error Message: " + ex.Message;
				Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly);
			}
		}

		/// <summary>
		/// The same COMHandle and print delegate are handed to both state machines, so they share
		/// one serial handle.
		/// </summary>
		public M5FlashLib(COMHandle.StampaDel Stampa, COMHandle COMHandle)
		{
			vfCOMHandle = COMHandle;

			vfFSMFlash = new FSMFlash(Stampa, COMHandle);
			vfFSMBoot = new FSMBoot(Stampa, COMHandle);
		}

	}


}
