/*
 * Form-level contract exposing the logger, its connection mode and properties, along with upload
 * (returning a bool), page loading and a database-loaded notification.
 */
using Valmebex.Logger.XiLog.HW;
using Valmebex.Logger.XiLog.HW.Properties;

namespace DalleRex.Logger.XiLog.UI.Interfaces
{
    interface IXiLogForm
    {
        XiLogLoggerPlugIn.ConnectionMode ConnectionMode {get;set;}
        XiLogLogger Logger { get; }
        XiLogProperties Properties { set; get; }

        bool Upload();

        void LoadPages();

        void DatabaseLoaded();
    }
}
