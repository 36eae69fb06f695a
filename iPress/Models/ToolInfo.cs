using System;
using SQLite;

namespace iPress.Models
{
    /// <summary>
    /// A tool as last read, kept so its force records can be shown offline.
    /// </summary>
    public class ToolInfo
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public Guid ToolId { get; set; }
        public string Sn { get; set; }
        public string Model { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Bar.
        /// </summary>
        public double ExpectForce { get; set; }
        public int PCBCount { get; set; }
        public int AllCount { get; set; }
        public int SubCount { get; set; }
        public int RatedPresure { get; set; }
        public string SoftVersion { get; set; }
        public string HardVersion { get; set; }
        public bool UseRatedPresure { get; set; }
    }
}
