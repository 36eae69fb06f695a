/*
 * Closes the app by killing the current Android process, found by its own process ID.
 */
using iPress.Services;

namespace iPress.Droid.Services
{
    public class ImpDroidCloseAppService : ICloseAppService
    {
        #region -- ICloseAppService implementación --

        public void CloseApp() => Android.OS.Process.KillProcess(Android.OS.Process.MyPid());

        #endregion
    }
}
