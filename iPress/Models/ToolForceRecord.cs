using System;
using SQLite;

namespace iPress.Models
{
    /// <summary>
    /// One crimp read from a tool; forces in Bar, Time in UTC.
    /// </summary>
    public class ToolForceRecord
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int ToolInfoId { get; set; }
        public int AllCount { get; set; }
        public int SubCount { get; set; }
        public double Force { get; set; }
        public double ExpectForce { get; set; }
        public double RatedPresure { get; set; }
        public DateTime Time { get; set; }
        public bool IsTop { get; set; }
    }
}
