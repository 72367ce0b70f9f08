// Stand-in for the maker's CECommon library (not served here): the process entities, written from their callers in src/.
namespace CECommon.Structures
{
    /// <summary>
    /// A file or mail taken in; processes handle it.
    /// </summary>
    public class ImportedObject
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// A running process; its steps log each activity.
    /// </summary>
    public class Process
    {
        public int Id { get; set; }

        public ImportedObject ImportedObject { get; set; }

        public Projects Project { get; set; }

        public Accounts Account { get; set; }

        public Workflows Workflow { get; set; }

        public Services Service { get; set; }

        public ICollection<ProcessStep> ProcessSteps { get; set; } = new List<ProcessStep>();
    }

    public class ProcessStep
    {
        public int Id { get; set; }

        public Process Process { get; set; }
    }

    /// <summary>
    /// The statistics record of a process.
    /// </summary>
    public class StatsProcess
    {
        public int Id { get; set; }

        public ImportedObject ImportedObject { get; set; }

        public Accounts Account { get; set; }

        public Workflows Workflow { get; set; }

        public ICollection<StatsProcessStep> StatsProcessSteps { get; set; } = new List<StatsProcessStep>();
    }

    public class StatsProcessStep
    {
        public int Id { get; set; }

        public StatsProcess StatsProcess { get; set; }
    }

    public class ExtInfo
    {
        public int Id { get; set; }

        public ICollection<ExtInfoUser> ExtInfoUsers { get; set; } = new List<ExtInfoUser>();
    }

    public class ExtInfoUser
    {
        public int Id { get; set; }
    }
}
