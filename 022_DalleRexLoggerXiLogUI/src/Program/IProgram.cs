using Valmebex.Logger.XiLog.HW;
using Valmebex.Logger.XiLog.HW.Properties;

namespace DalleRex.Logger.XiLog.UI.Program
{
    /// <summary>
    /// A page of the program form: it edits the shared properties of the logger being programmed.
    /// </summary>
    interface IProgram
    {
        XiLogLoggerPlugIn.ConnectionMode ConnectionMode { set; }
        object ParentObject { set; }
        XiLogProperties Properties { set; }
        XiLogLogger Logger { set; }
    }
}
