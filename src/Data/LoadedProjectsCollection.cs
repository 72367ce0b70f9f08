using System.Collections.Generic;

namespace CyteNix.Data
{
    /// <summary>
    /// Keeps all loaded project in memory
    /// </summary>
    public static class LoadedProjectsCollection
    {
        /// <summary>
        /// Static, so one list is shared by every user and circuit in the process; List is not
        /// thread-safe for concurrent writers.
        /// </summary>
        public static List<LoadedProject> LoadedProjects { get; set; } = new List<LoadedProject>();
    }
}
