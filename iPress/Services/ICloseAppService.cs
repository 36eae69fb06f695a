/*
 * Contract for closing the app; the Android activity registers its implementation.
 */
namespace iPress.Services
{
    public interface ICloseAppService
    {
        void CloseApp();
    }
}
