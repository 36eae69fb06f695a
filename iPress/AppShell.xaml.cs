/*
 * Builds the app's Shell from its XAML, then registers five page types under string route names so
 * Shell navigation can open them by name.
 */
using iPress.Views;
using Xamarin.Forms;

namespace iPress
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();

            // Route strings are case-sensitive keys; navigation must use exactly these names.
            Routing.RegisterRoute("SetupPage", typeof(SetupPage));
            Routing.RegisterRoute("LoginPage", typeof(LoginPage));
            Routing.RegisterRoute("ToolDetailV0Page", typeof(ToolDetailV0Page));
            Routing.RegisterRoute("ForceRecordV0Page", typeof(ForceRecordV0Page));
            Routing.RegisterRoute("ForceRecordPage", typeof(ForceRecordPage));
        }
    }
}
