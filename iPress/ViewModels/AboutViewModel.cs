/*
 * Backs the About page: sets the localized title and builds two commands, one opening the privacy
 * policy page in the system browser, the other navigating the shell to the setup page.
 */
using System;
using System.Windows.Input;

using Xamarin.Essentials;
using Xamarin.Forms;
using System.Globalization;
using iPress.Resx;
using iPress.Services;
using iPress.Views;

namespace iPress.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        public AboutViewModel()
        {
            Title = AppResources.About;

            OpenPrivacyPolicyCommand = new Command(async () =>
            {
                // Any Chinese UI culture, such as zh-CN as set by the setup screen, gets the
                // Chinese policy page; a null culture name falls through to the default page.
                if (CultureInfo.CurrentUICulture.Name?.StartsWith("zh-") ?? false)
                {
                    await Browser.OpenAsync("https://privacy.example/PrivacyPolicy_cn.html");
                }
                else
                {
                    await Browser.OpenAsync("https://privacy.example/PrivacyPolicy.html");
                }
            });

            SetupCommand = new Command(async () =>
            {
                await Shell.Current.GoToAsync(nameof(SetupPage));
            });
        }

        public ICommand OpenPrivacyPolicyCommand { get; }
        public ICommand LoginCommand { get; }
        public ICommand LogoutCommand { get; }
        public ICommand SetupCommand { get; }
    }
}
