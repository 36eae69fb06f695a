/*
 * Shows the privacy consent prompt: agreeing records and saves consent, then closes the modal;
 * disagreeing asks a platform service to close the app; tapping the policy opens it in the
 * browser.
 */
using iPress.Resx;
using iPress.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace iPress.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyPolicyPage : ContentPage
    {
        public PrivacyPolicyPage()
        {
            InitializeComponent();
        }

        async void Agree_Clicked(object sender, System.EventArgs e)
        {
            // Consent is saved before the modal is popped, so it is stored even if the page never
            // returns.
            Settings.Instance.AllowPrivacy = true;
            Settings.Save();
            await Navigation.PopModalAsync();
        }

        void Disagree_Clicked(object sender, System.EventArgs e)
        {
            DependencyService.Get<ICloseAppService>().CloseApp();
        }

        void PrivacyPolicy_Tapped(object sender, System.EventArgs e)
        {
            // A name like "zh-CN" gets the Chinese page, but a bare "zh" or a null name falls
            // through to the default page.
            if (System.Globalization.CultureInfo.CurrentUICulture.Name?.StartsWith("zh-") ?? false)
            {
                Browser.OpenAsync("https://privacy.example/PrivacyPolicy_cn.html");
            }
            else
            {
                Browser.OpenAsync("https://privacy.example/PrivacyPolicy.html");
            }
        }
    }
}
