namespace Brimerel.Xcalibur.Common.Models.Workflow
{
    /// <summary>
    /// Base of the data of a workflow.
    /// </summary>
    public abstract class WorkflowContextBase
    {
        /// <summary>
        /// Gets or sets a value indicating whether the run was terminated.
        /// </summary>
        public bool IsTerminated { get; set; }
    }
}
