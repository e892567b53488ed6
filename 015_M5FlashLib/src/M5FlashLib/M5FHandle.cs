/*
 * Loads an .m5f or .m5t firmware file into memory and extracts identification data from its
 * header. M5FHandleMain checks that vfPathNameFileName exists and has one of those extensions,
 * sets vfFileType and calls fM5FReadFile. That method reads the whole file into vfFileData and
 * vfFileDataChar and checks size limits. It also extracts the five-character vfCardM5f and the
 * processor family code vfProcFamilyM5f. Failures return false, with a reason in vfM5FErrorHandle
 * for each check that fails.
 */
using System.Diagnostics;
using System;
using System.IO;
using System.Text;
using Microsoft.VisualBasic;


namespace M5FlashLib
{
    public class M5FHandle
    {
        #region Const M5F

        public const string Name = "M5FHandle";

        private string tempStr;     //Appoggio per gestione stringhe

        //Allocazione del buffer di memoria totale in Byte
        private const uint cfALLOCMEMORYSIZEMAX = 4096000;  //max 4MB
        /// <summary>
        /// Files shorter than this are rejected, but only after they have been read.
        /// </summary>
        private const uint cfALLOCMEMORYSIZEMIN = 128;      //min 16Byte footer

        // Card M5F
        private const int cf_HEADER_IDE_START = 4;
        /// <summary>
        /// Number of header bytes, starting at cf_HEADER_IDE_START, that fM5FReadFile scans for the
        /// processor family marker.
        /// </summary>
        private const int cf_HEADER_IDE_SIZE = 4*4;
        #endregion

        #region Variables M5F

        public COMHandle vfCOMHandle;
        private string vfStrErrorString;            // String for error handle


        public string vfPathNameFileName;
        public string vfM5FErrorHandle;

        //Vettore contenente l'intero file di bootload
        public byte[] vfFileData;
        public char[] vfFileDataChar;
        public long vfFileLength;
        /// <summary>
        /// 0 for an .m5f path and 1 for .m5t; set by M5FHandleMain before reading.
        /// </summary>
        public byte vfFileType;

        // File Card M5f 4 byte
        public string vfCardM5f;
        public char[] vfCardM5fChar;
        //File Processor type M5f
        public byte vfProcFamilyM5f;

        #endregion

        // Get M5f File to Memory
        public M5FHandle()
        {
        }
    
        /// <summary>
        /// vfPathNameFileName must be set beforehand. Exceptions are caught and give false, but
        /// they fill only vfStrErrorString, not vfM5FErrorHandle.
        /// </summary>
        public bool M5FHandleMain()
        {
            bool functionReturnValue;

            // Get M5F
            try
            {
                if (File.Exists(vfPathNameFileName) == false)
                {
                    vfM5FErrorHandle = "File does not exist - error";
                    functionReturnValue = false;
                    return functionReturnValue;
                }
                
                // Strings.Mid is 1-based, so starting at the length minus 3 takes the last four
                // characters, upper-cased, e.g. FW.m5f (6 characters) starts at 3 and gives .M5F.
                tempStr = Strings.Mid(Strings.UCase(vfPathNameFileName), Strings.Len(vfPathNameFileName) - 3, 4);
                if (string.Compare(tempStr, ".M5F", false) == 0 | string.Compare(tempStr, ".M5T", false) == 0)
                {
                    if (string.Compare(tempStr, ".M5F", false) == 0)
                    {
                        vfFileType = 0; // M5f
                    }
                    else
                    {
                        vfFileType = 1; // M5t
                    }

                    if (fM5FReadFile())
                    {
                        // File read OK
                        functionReturnValue = true;
                    }     
                    else
                    {
                        // File read NO
                        functionReturnValue = false;
                    }
                }
                else
                {
                    vfM5FErrorHandle = "The file is not a .m5f or .m5t - extension error";
                    functionReturnValue = false;
                }
            }
            catch (Exception exception1)
            {
                Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(exception1);
                Exception exception = exception1;
                vfStrErrorString = "Error source: " + exception.Source + "\r\n\r\nError StackTrace: " + exception.StackTrace + "\r\n\r\nError Message: " + exception.Message;
                functionReturnValue = false;
                Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
            }
            return functionReturnValue;
         
        }

        /// <summary>
        /// Opens the file with FileShare.None, so no other handle can open it while it is read.
        /// Exceptions are not caught here and go to the caller. The early returns below still close
        /// the reader and stream through the finally block.
        /// </summary>
        public bool fM5FReadFile()
        {
            FileStream fs = null;
            BinaryReader br = null;
            Encoding cp = Encoding.GetEncoding(20127);  //ASCI
            bool functionReturnValue;

            try
            {
                fs = new FileStream(vfPathNameFileName, FileMode.Open, FileAccess.Read, FileShare.None);
                br = new BinaryReader(fs);
                vfFileLength = br.BaseStream.Length;
                if (vfFileLength > cfALLOCMEMORYSIZEMAX)
                {
                    vfM5FErrorHandle = "File too big, max 4MB - M5F/M5T file error";
                    functionReturnValue = false;
                    return functionReturnValue;

                }
                // Both arrays hold exactly vfFileLength elements, because the - 1 + 1 cancels.
                vfFileData = new byte[(int)vfFileLength - 1 + 1];
                vfFileDataChar = new char[(int)vfFileLength - 1 + 1];
                for (int i = 0; i <= vfFileLength - 1; i++)
                {
                    vfFileData[i] = br.ReadByte();
                    // Convert.ToChar maps each byte to the character with the same code, 0 to 255.
                    vfFileDataChar[i] = Convert.ToChar(vfFileData[i]);  //Ascii conversion
                }
                if (vfFileLength < cfALLOCMEMORYSIZEMIN)
                {
                    vfM5FErrorHandle = "File too small, min 128B - M5F/M5T file error";
                    functionReturnValue = false;
                    return functionReturnValue;
                }
                //Card M5f
                vfCardM5fChar = new char[4 + 1];
                // Copies five bytes, at offsets 4 through 8, into vfCardM5f.
                for (int k = 0; k <= 4; k++)
                {
                    //header start is 0h04
                    vfCardM5fChar[k] = vfFileDataChar[k + cf_HEADER_IDE_START];
                }
                //Assigned CardM5f
                vfCardM5f = "";
                string tempCardM5fChar = new string(vfCardM5fChar);
                vfCardM5f = tempCardM5fChar;

                //Processor Family RL78 / RX600
                for (int i = 0; i <= cf_HEADER_IDE_SIZE - 1; i++)
                {
                    // For i from 3 to 15, the three bytes before funIndex form a window starting
                    // at offsets 4 to 16, so _P1 or _P2 is searched for in bytes 4 to 18. A later
                    // match overwrites an earlier one, and if nothing matches vfProcFamilyM5f
                    // keeps its previous value.
                    int funIndex = cf_HEADER_IDE_START + i;
                    if (i > 2)
                    {
                        //12 Byte
                        //_P1 
                        if (Convert.ToChar(vfFileData[funIndex-3]) == '_' & Convert.ToChar(vfFileData[funIndex-2]) == 'P' & Convert.ToChar(vfFileData[funIndex-1]) == '1')
                        {
                            //Processor RL78 family
                            vfProcFamilyM5f = 0;
                        }
                        else if (Convert.ToChar(vfFileData[funIndex-3]) == '_' & Convert.ToChar(vfFileData[funIndex-2]) == 'P' & Convert.ToChar(vfFileData[funIndex-1]) == '2')
                        {
                            //Processor RX600 family
                            vfProcFamilyM5f = 1;
                        }

                    }
                }
            }
            finally
            {
                // Closes the reader and then the stream on every exit path, including the early
                // returns above.
                if (Information.IsNothing(br) == false)
                {
                    br.Close();
                }
                if (Information.IsNothing(fs) == false)
                {
                    fs.Close();
                }
            }
            functionReturnValue = true;
            return functionReturnValue;
        }
    }
}
