/*
 * SQLite row of stored credentials, keyed by user name, so each name has at most one row.
 */
using SQLite;
using Xamarin.Forms;

namespace iPress.Models
{
    public class LoginInfo
    {
        [PrimaryKey]
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
