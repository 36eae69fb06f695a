/*
 * Starts the Android app: initializes Xamarin.Essentials and Forms, registers the Android logger
 * and close-app service with DependencyService, and only then loads App, so App's code can resolve
 * both services.
 */
using Android.App;
using Android.OS;
using iPress.Droid.Services;
using iPress.Services;
using Xamarin.Forms;

namespace iPress.Droid
{
    [Activity(Label = "iPress", MainLauncher = true)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);
            DependencyService.Register<ILogger, LoggerAndroid>();
            DependencyService.Register<ICloseAppService, ImpDroidCloseAppService>();
            LoadApplication(new App());
        }
    }
}
