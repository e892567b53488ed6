/*
 * Contract for UI parts bound to one logger device: its logger, connection mode, properties,
 * serial-only flag and owning object.
 */
using Valmebex.Logger.XiLog.HW.Properties;
using Valmebex.Logger.XiLog.HW;


namespace DalleRex.Logger.XiLog.UI.Interfaces
{
    interface IManageDevice
    {
        XiLogLogger Logger { get; set; }
        XiLogLoggerPlugIn.ConnectionMode ConnectionMode { get; set; }

        XiLogProperties Properties { get; set; }

        bool IsSerialOnly { get; }

        object ParentObject { get; set; }
    }
}
