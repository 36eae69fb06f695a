/*
 * Exercises sign-in and sign-out through the shared LoginViewModel against credentials seeded in
 * the local database. The tests drive the UI through AppHost and check alert dialogs, the display
 * name, and what a fresh LoginService finds once settings are reloaded. The first test follows one
 * whole session: sign in from the About page, simulate a restart, then sign out. The second checks
 * that bad or empty credentials leave the view model signed out with a failure alert.
 */
using System.Linq;
using System.Threading.Tasks;
using iPress.Models;
using iPress.Services;
using iPress.ViewModels;
using iPress.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace iPress.Tests
{
    public class LoginTests
    {
        [Fact]
        public async Task SignInFromAboutIsKeptAcrossARestartAndSignOutForgetsIt()
        {
            // Seeds the stored login that the sign-in below must match.
            await (await AppHost.Database()).InsertOrReplaceAsync(new LoginInfo { UserName = "anna", Password = "s3cret" });
            var activity = AppHost.Start();
            await Shell.Current.GoToAsync("//AboutPage");
            var vm = LoginViewModel.Instance;
            Assert.Equal("Not logged in", vm.UserNameDisplay);

            vm.NavigateToLoginCommand.Execute(null);
            await AppHost.Until(() => activity.CurrentPage is LoginPage);
            vm.UserNameText = "anna";
            vm.PasswordText = "s3cret";
            // The login page's Grid must hold exactly one Button, because Single throws otherwise.
            var login = ((Grid)activity.Shown<LoginPage>().Content).Children.OfType<Button>().Single();
            login.Click();
            await AppHost.Until(() => activity.CurrentPage is AboutPage);
            // The button is checked only after the About page is back, once sign-in has finished.
            Assert.False(login.IsEnabled);

            Assert.Contains("Alert: Login successful", Dialogs.Shown);
            Assert.Equal("Hello,anna", vm.UserNameDisplay);
            // ReloadSettings stands in for a restart, so a new LoginService must sign in from
            // persisted settings alone and get Role.User.
            AppHost.ReloadSettings();
            var restarted = new LoginService();
            Assert.True(await restarted.LoginAsync());
            Assert.Equal(Role.User, restarted.Role);

            vm.LogoutCommand.Execute(null);
            await AppHost.Until(() => !vm.IsLogged);
            Assert.Equal("Not logged in", vm.UserNameDisplay);
            // After logout the persisted login is gone, so a fresh service's LoginAsync returns
            // false.
            AppHost.ReloadSettings();
            Assert.False(await new LoginService().LoginAsync());
        }

        /// <summary>
        /// Runs twice, once with a wrong password for an existing user and once with both fields
        /// empty; both must give the same alert.
        /// </summary>
        [Theory]
        [InlineData("anna", "wrong")]
        [InlineData("", "")]
        public async Task WrongPasswordOrEmptyFieldsStaySignedOut(string user, string password)
        {
            await (await AppHost.Database()).InsertOrReplaceAsync(new LoginInfo { UserName = "anna", Password = "s3cret" });
            AppHost.Start();
            var vm = LoginViewModel.Instance;
            vm.UserNameText = user;
            vm.PasswordText = password;

            vm.LoginCommand.Execute(null);
            // The test waits for the first dialog rather than for IsLogged, because IsLogged is
            // already false before the command runs.
            await AppHost.Until(() => Dialogs.Shown.Count > 0);

            Assert.Equal("Alert: Login failed: wrong user name or password", Dialogs.Shown[0]);
            Assert.False(vm.IsLogged);
        }
    }
}
