/*
 * Starts the app through AppHost and checks that the shell has its title and its four tabs, and
 * that the Tools page comes first. It also checks that after an empty settings file is written and
 * the cached settings are dropped, the app still starts and its pressure unit reads as Bar.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using iPress.Services;
using iPress.Views;
using Xamarin.Forms;
using Xunit;

namespace iPress.Tests
{
    public class AppTests
    {
        [Fact]
        public void StartShowsTheShellOnTheToolsPage()
        {
            var activity = AppHost.Start();

            var shell = Shell.Current;
            Assert.Equal("Zendelor", shell.Title);
            Assert.Equal(new[] { "Tools", "Forces", "Setup", "About" }, shell.Items.Select(i => i.Title));
            Assert.IsType<ToolListPage>(activity.CurrentPage);
            Assert.Equal("Tools", activity.CurrentPage.Title);
        }

        [Fact]
        public void StartAfterAnInterruptedSaveUsesDefaultSettings()
        {
            File.WriteAllText(Constants.ConfigPath, "");
            // Without this, the settings loaded by an earlier test would be kept and the empty
            // file would never be read.
            AppHost.ReloadSettings();

            Assert.IsType<ToolListPage>(AppHost.Start().CurrentPage);
            Assert.Equal("Bar", Settings.Instance.PresureUnit);
        }
    }
}
