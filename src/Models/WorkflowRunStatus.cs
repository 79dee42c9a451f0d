namespace Brimerel.Xcalibur.Common.Models
{
    /// <summary>
    /// The state of a workflow run, as the run controller reports it.
    /// </summary>
    public enum WorkflowRunStatus
    {
        /// <summary>The run goes on.</summary>
        Running,

        /// <summary>The run is paused.</summary>
        Paused,

        /// <summary>The run stopped and waits to be resumed.</summary>
        Stopped,

        /// <summary>The run is over.</summary>
        RunCompleted,
    }
}
