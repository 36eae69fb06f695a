/*
 * Sets up the Xamarin.Forms app at launch: registers the Syncfusion license and a Logger service,
 * applies the UI culture matching the saved language, waits for login to finish, then shows the
 * AppShell.
 */
using iPress.Services;
using iPress.Views;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace iPress
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
            DependencyService.Register<Logger>();
            // Matches the stored language name exactly; any other value leaves resources on the
            // device's current UI culture.
            switch (Settings.Instance.Language)
            {
                case "English":
                    // Setting both CurrentUICulture and AppResources.Culture makes resource
                    // lookups return the chosen language's strings.
                    CultureInfo cultureInfo = new CultureInfo("en-US");
                    CultureInfo.CurrentUICulture = cultureInfo;
                    iPress.Resx.AppResources.Culture = cultureInfo;
                    break;
                case "简体中文":
                    CultureInfo cultureInfo2= new CultureInfo("zh-CN");
                    CultureInfo.CurrentUICulture = cultureInfo2;
                    iPress.Resx.AppResources.Culture = cultureInfo2;
                    break;
                case "한국어":
                    CultureInfo cultureInfo3 = new CultureInfo("ko-KR");
                    CultureInfo.CurrentUICulture = cultureInfo3;
                    iPress.Resx.AppResources.Culture = cultureInfo3;
                    break;
                default:
                    iPress.Resx.AppResources.Culture = CultureInfo.CurrentUICulture;
                    break;
            }
            // Wait blocks the constructor until login completes, so the shell is built afterwards;
            // a faulted login throws an AggregateException here.
            LoginService.Instance.LoginAsync().Wait();

            MainPage = new AppShell();
        }

        /// <summary>
        /// Lifecycle hooks are left empty.
        /// </summary>
        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
