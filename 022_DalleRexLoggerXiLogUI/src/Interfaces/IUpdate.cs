/*
 * Lets containers such as TabControlEx push data refreshes and resets down to child controls.
 */
namespace DalleRex.Logger.XiLog.UI.Interfaces
{
    interface IUpdate
    {
        void UpdateData();
        void ResetData();
    }
}
