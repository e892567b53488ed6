/*
 * Device-bound status part that can run, show results, upload and post-initialize.
 */
namespace DalleRex.Logger.XiLog.UI.Interfaces
{
    interface IStatus :IManageDevice
    {
        void Run();
        void ShowResult();

        void Upload();

        void PostInit();
        
        bool SaveRemote { get; set; }
    }
}
