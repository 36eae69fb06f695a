/*
 * Keeps the signed-in state in one shared instance. A login succeeds only when a LoginInfo row
 * matches both user name and password, and it moves Role from Guest to User; the credentials can
 * be stored in Settings so the parameterless LoginAsync can sign in again on its own. Logout
 * resets the state and clears the stored credentials.
 */
using System.Threading.Tasks;
using iPress.Models;

namespace iPress.Services
{
    public enum Role
    {
        Guest,
        User
    }

    /// <summary>
    /// Signs in against the accounts in the database's LoginInfo table.
    /// </summary>
    public class LoginService
    {
        public static LoginService Instance { get; } = new LoginService();

        public string UserName { get; private set; }
        public bool IsLoggedIn { get; private set; }
        public Role Role { get; private set; } = Role.Guest;

        /// <summary>
        /// Signs in again with the login kept in Settings. It runs on the thread pool, so the UI
        /// thread may wait on it.
        /// </summary>
        public Task<bool> LoginAsync()
        {
            var settings = Settings.Instance;
            // With no stored name it returns false at once, without touching the database.
            if (string.IsNullOrEmpty(settings.LoginName))
                return Task.FromResult(false);
            return Task.Run(() => LoginAsync(settings.LoginName, settings.LoginPassword, saveLoginInfo: false));
        }

        public async Task<bool> LoginAsync(string userName, string password, bool saveLoginInfo)
        {
            // An empty name or password fails before any query; a failed match leaves the earlier
            // user and role as they were.
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
                return false;
            var db = await ZendelorDatabase.Instance;
            var account = await db.DB.Table<LoginInfo>().FirstOrDefaultAsync(x => x.UserName == userName && x.Password == password);
            if (account == null)
                return false;
            UserName = account.UserName;
            IsLoggedIn = true;
            Role = Role.User;
            // Credentials are stored only after a match, so a wrong password never overwrites the
            // saved login.
            if (saveLoginInfo)
            {
                Settings.Instance.LoginName = userName;
                Settings.Instance.LoginPassword = password;
                Settings.Save();
            }
            return true;
        }

        /// <summary>
        /// Completes synchronously; the task is returned only to match the asynchronous login.
        /// </summary>
        public Task LogoutAsync()
        {
            UserName = null;
            IsLoggedIn = false;
            Role = Role.Guest;
            Settings.Instance.LoginName = null;
            Settings.Instance.LoginPassword = null;
            Settings.Save();
            return Task.CompletedTask;
        }
    }
}
