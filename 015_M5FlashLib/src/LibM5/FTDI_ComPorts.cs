using System;
using System.Collections.Generic;
using FTD2XX_NET;

namespace LibM5.USB
{
    /// <summary>
    /// Serial (COM) ports of the FTDI USB bridges plugged in, through the D2XX driver.
    /// </summary>
    public static class FTDI_ComPorts
    {
        /// <summary>
        /// Returns the COM port name of every FTDI device that has one. On a driver failure the list is empty
        /// and err tells why.
        /// </summary>
        public static List<string> GetComPortList(ref string err)
        {
            List<string> list = new List<string>();
            err = "";
            try
            {
                FTDI ftdi = new FTDI();
                uint n = 0;
                if (ftdi.GetNumberOfDevices(ref n) != FTDI.FT_STATUS.FT_OK)
                {
                    err = "FTDI: GetNumberOfDevices failed";
                    return list;
                }
                if (n == 0)
                {
                    return list;
                }
                FTDI.FT_DEVICE_INFO_NODE[] nodes = new FTDI.FT_DEVICE_INFO_NODE[n];
                if (ftdi.GetDeviceList(nodes) != FTDI.FT_STATUS.FT_OK)
                {
                    err = "FTDI: GetDeviceList failed";
                    return list;
                }
                foreach (FTDI.FT_DEVICE_INFO_NODE node in nodes)
                {
                    if (node == null || ftdi.OpenByLocation(node.LocId) != FTDI.FT_STATUS.FT_OK)
                    {
                        continue;
                    }
                    string com;
                    if (ftdi.GetCOMPort(out com) == FTDI.FT_STATUS.FT_OK && !string.IsNullOrEmpty(com))
                    {
                        list.Add(com);
                    }
                    ftdi.Close();
                }
            }
            catch (Exception ex)
            {
                err = ex.Message;
            }
            return list;
        }
    }
}
