/*
 * Holds one process-wide tool list shared through a static property.
 */
using System.Collections.Generic;
using iPress.Models;

namespace iPress.Services
{
    class ToolRepository
    {
        public static List<Tool> Tools { get; } = new List<Tool>();
    }
}
