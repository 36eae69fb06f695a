/*
 * Checks the setup page's language and unit pickers, the privacy-policy prompt shown when Chinese
 * is set without consent, and the About page's policy link. SaveLanguage writes and saves
 * Settings, then reloads them so the next AppHost.Start behaves like a fresh launch. Tests that
 * change language or consent restore English and consent in finally blocks, so later tests start
 * from the same state.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using iPress.Models;
using iPress.Resx;
using iPress.Services;
using iPress.ViewModels;
using iPress.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace iPress.Tests
{
    public class SetupTests
    {
        static async Task<SetupPage> OpenSetup(Droid.MainActivity activity)
        {
            await Shell.Current.GoToAsync("//SetupPage");
            return activity.Shown<SetupPage>();
        }

        /// <summary>
        /// Returns the Picker inside cell n of the TableView's first section: cell 0 holds language
        /// and cell 1 holds units.
        /// </summary>
        static Picker PickerOf(Page page, int cell)
        {
            var cells = ((TableView)((ContentPage)page).Content).Root[0];
            return ((StackLayout)((PickerCell)cells[cell]).View).Children.OfType<Picker>().Single();
        }

        static void SaveLanguage(string language, bool allowPrivacy)
        {
            Settings.Instance.Language = language;
            Settings.Instance.AllowPrivacy = allowPrivacy;
            Settings.Save();
            AppHost.ReloadSettings();
        }

        [Fact]
        public async Task PickingALanguageSwitchesTheAppAndIsKeptForTheNextStart()
        {
            SaveLanguage("English", true);
            var page = await OpenSetup(AppHost.Start());

            // Setting SelectedItem applies the switch at once, so the assertions follow with no
            // wait.
            PickerOf(page, 0).SelectedItem = "简体中文";
            try
            {
                Assert.Equal("zh-CN", CultureInfo.CurrentUICulture.Name);
                Assert.Equal("设置", page.Title);
                Assert.Equal("工具", Shell.Current.Items[0].Title);
                Assert.Equal("Alert: 语言已切换，部分文字在重启应用后生效。", Dialogs.Shown.Last());
                Assert.Contains("简体中文", File.ReadAllText(Constants.ConfigPath));

                // The UI culture is reset to invariant before restarting, so zh-CN can only come
                // back from the saved config.
                AppHost.ReloadSettings();
                CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
                page = await OpenSetup(AppHost.Start());
                Assert.Equal("zh-CN", CultureInfo.CurrentUICulture.Name);
                Assert.Equal("工具", Shell.Current.Items[0].Title);
            }
            finally
            {
                // Switching back to English in finally also serves as a test, checked after the
                // block.
                PickerOf(page, 0).SelectedItem = "English";
            }
            Assert.Equal("Setup", page.Title);
            Assert.Equal("English", Settings.Instance.Language);
        }

        [Fact]
        public async Task PickingMPaShowsForcesInMPa()
        {
            SaveLanguage("English", true);
            var page = await OpenSetup(AppHost.Start());
            // A force of 705 against an expected and rated 700; MPa values are bar divided by 10.
            var force = new ForceRecordViewModel(new ToolInfo(), new ToolForceRecord { Force = 705, ExpectForce = 700, RatedPresure = 700, IsTop = true });
            Assert.Equal("705 Bar", force.ForceString);

            PickerOf(page, 1).SelectedItem = "MPa";
            try
            {
                Assert.Equal("70.5 MPa", force.ForceString);
                Assert.Equal("70 MPa", force.ExpectForceString);
                // The range 63-80.5 MPa is 630 to 805 bar, which is 0.9 and 1.15 times the rated
                // 700.
                Assert.Equal("63-80.5 MPa", force.PresureRangeString);
                // Unlike a language change, a unit change shows no dialog.
                Assert.Empty(Dialogs.Shown);
            }
            finally
            {
                PickerOf(page, 1).SelectedItem = "Bar";
            }
        }

        [Fact]
        public async Task PrivacyPolicyInChineseIsAskedOnceAndAgreeIsKept()
        {
            SaveLanguage("简体中文", false);
            try
            {
                // With Chinese and no consent saved, start-up shows the privacy policy page first.
                var activity = AppHost.Start();
                var policy = activity.Shown<PrivacyPolicyPage>();
                Assert.NotNull(policy);

                // The policy link is the second child of the StackLayout in the grid's first cell,
                // and the tappable text is span 3.
                var link = (Label)((StackLayout)((Grid)policy.Content).Children[0]).Children[1];
                ((TapGestureRecognizer)link.FormattedText.Spans[3].GestureRecognizers[0]).SendTapped(link);
                Assert.Equal("https://privacy.example/PrivacyPolicy_cn.html", Browser.Opened.Last());

                ((Grid)policy.Content).Children.OfType<Button>().Single(b => b.Text == "同意").Click();
                // Agreeing opens ToolListPage and saves consent, so a reloaded start goes straight
                // to the tool list.
                await AppHost.Until(() => activity.CurrentPage is ToolListPage);
                Assert.True(Settings.Instance.AllowPrivacy);

                AppHost.ReloadSettings();
                Assert.IsType<ToolListPage>(AppHost.Start().CurrentPage);
            }
            finally
            {
                SaveLanguage("English", true);
                new SetupViewModel().Language = "English";
            }
        }

        [Fact]
        public void DisagreeClosesTheApp()
        {
            SaveLanguage("简体中文", false);
            int killed = 0;
            // Kill is swapped for a delegate that records the pid, so the test process survives
            // the disagree path.
            Android.OS.Process.Kill = pid => killed = pid;
            try
            {
                var policy = AppHost.Start().Shown<PrivacyPolicyPage>();
                ((Grid)policy.Content).Children.OfType<Button>().Single(b => b.Text == "不同意").Click();
                // Disagreeing kills the app's own process and leaves consent false.
                Assert.Equal(Environment.ProcessId, killed);
                Assert.False(Settings.Instance.AllowPrivacy);
            }
            finally
            {
                SaveLanguage("English", true);
                new SetupViewModel().Language = "English";
            }
        }

        [Fact]
        public void AboutLinkOpensThePolicyInEnglish()
        {
            SaveLanguage("English", true);
            AppHost.Start();
            // With English set, the About page opens the English policy page.
            new AboutViewModel().OpenPrivacyPolicyCommand.Execute(null);
            Assert.Equal("https://privacy.example/PrivacyPolicy.html", Browser.Opened.Last());
        }
    }
}
