using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FTD2XX_NET;

namespace LibM5DriverInstall
{
    /// <summary>
    /// Driver installation of the M5 "modem" (the converter's FTDI USB cable): which FTDI devices are plugged in.
    /// </summary>
    public class ClassMdmInstall
    {
        /// <summary>
        /// A plugged FTDI device: Name is its COM port, or its description when the port is not known.
        /// </summary>
        public class classPortPlugged
        {
            public bool Plugged;
            public string Name = "";
        }

        /// <summary>
        /// The six arguments are the controls of the installation window (status labels, log box, progress);
        /// without a window they are null.
        /// </summary>
        public ClassMdmInstall(object lblStatus = null, object txtLog = null, object pbar = null, object btnInstall = null, object lblDriver = null, object formMain = null)
        {
        }

        /// <summary>
        /// Lists the FTDI devices the D2XX driver sees. Plugged is true for a device that can be opened (present
        /// and not taken by another program). showMsgErr shows a driver failure in a message box.
        /// </summary>
        public List<classPortPlugged> GetFTDIPlugged(bool showMsgErr)
        {
            List<classPortPlugged> list = new List<classPortPlugged>();
            try
            {
                FTDI ftdi = new FTDI();
                uint n = 0;
                ftdi.GetNumberOfDevices(ref n);
                if (n == 0)
                {
                    return list;
                }
                FTDI.FT_DEVICE_INFO_NODE[] nodes = new FTDI.FT_DEVICE_INFO_NODE[n];
                ftdi.GetDeviceList(nodes);
                foreach (FTDI.FT_DEVICE_INFO_NODE node in nodes)
                {
                    if (node == null)
                    {
                        continue;
                    }
                    classPortPlugged port = new classPortPlugged();
                    port.Name = node.Description;
                    if (ftdi.OpenByLocation(node.LocId) == FTDI.FT_STATUS.FT_OK)
                    {
                        string com;
                        if (ftdi.GetCOMPort(out com) == FTDI.FT_STATUS.FT_OK && !string.IsNullOrEmpty(com))
                        {
                            port.Name = com;
                        }
                        port.Plugged = true;
                        ftdi.Close();
                    }
                    list.Add(port);
                }
            }
            catch (Exception ex)
            {
                if (showMsgErr)
                {
                    MessageBox.Show(ex.Message, "GetFTDIPlugged", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            return list;
        }
    }
}
