/*
 * SQLite row holding a version string under an auto-incremented key.
 */
using SQLite;

namespace iPress.Models
{
    public class VersionInfo
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Version { get; set; }
    }
}
