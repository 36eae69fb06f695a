/*
 * Holds the app-wide login state for binding through the shared Instance, reading user name, role
 * and logged-in flag straight from LoginService. Because those values live in the service, each
 * command raises the property notifications itself after a state change. It also re-evaluates all
 * three commands' CanExecute, so buttons enable or disable together: login and navigate-to-login
 * only while logged out, logout only while logged in.
 */
using iPress.Resx;
using iPress.Services;
using System;
using Xamarin.Forms;

namespace iPress.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        public string UserName { get => LoginService.Instance.UserName; }
        public string UserNameDisplay
        {
            get
            {
                return IsLogged ? AppResources.Hello + "," + UserName : AppResources.NotLoggedIn;
            }
        }

        public bool IsLogged { get => LoginService.Instance.IsLoggedIn; }
        public Role Role { get => LoginService.Instance.Role; }
        public Command LoginCommand { get; }
        public Command NavigateToLoginCommand { get; }
        public Command LogoutCommand { get; }
        public LoginViewModel()
        {
            NavigateToLoginCommand = new Command(async () =>
            {
                // Typed credentials from a previous attempt are cleared before the login page
                // opens.
                UserNameText = null;
                PasswordText = null;
                await Shell.Current.GoToAsync("LoginPage");
            }, () => !IsLogged);

            LoginCommand = new Command(async () =>
            {
                // Credentials come from the UserNameText and PasswordText fields bound on the
                // login page, and are saved on success.
                var logged = await LoginService.Instance.LoginAsync(UserNameText, PasswordText, saveLoginInfo: true);
                if (logged)
                {
                    OnPropertyChanged(nameof(IsLogged));
                    OnPropertyChanged(nameof(Role));
                    OnPropertyChanged(nameof(UserName));
                    OnPropertyChanged(nameof(UserNameDisplay));
                    LoginCommand.ChangeCanExecute();
                    LogoutCommand.ChangeCanExecute();
                    NavigateToLoginCommand.ChangeCanExecute();
                    await PageHelper.AlartAsync(Shell.Current, AppResources.LoginSuccess);
                    // After the success alert, the login page is popped off the navigation stack;
                    // a failed attempt leaves it open.
                    await Shell.Current.Navigation.PopAsync();
                }
                else
                {
                    await PageHelper.AlartAsync(Shell.Current, AppResources.FailedUserLogin);
                }
            }, () => !IsLogged);

            LogoutCommand = new Command(async () =>
            {
                await LoginService.Instance.LogoutAsync();
                OnPropertyChanged(nameof(IsLogged));
                OnPropertyChanged(nameof(Role));
                OnPropertyChanged(nameof(UserName));
                OnPropertyChanged(nameof(UserNameDisplay));
                LoginCommand.ChangeCanExecute();
                LogoutCommand.ChangeCanExecute();
                NavigateToLoginCommand.ChangeCanExecute();
                await PageHelper.AlartAsync(Shell.Current, AppResources.LogoutSuccess);
            }, () => IsLogged);
        }
        /// <summary>
        /// Single shared instance, so every page bound to it sees the same login state.
        /// </summary>
        public static readonly LoginViewModel Instance = new LoginViewModel();
        public string UserNameText { get; set; }
        public string PasswordText { get; set; }
    }
}
