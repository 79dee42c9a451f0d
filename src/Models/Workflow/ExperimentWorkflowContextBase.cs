namespace Brimerel.Xcalibur.Common.Models.Workflow
{
    using Brimerel.Xcalibur.Service.Workflow.Common.Tools;

    /// <summary>
    /// Base of the data of a workflow that runs an experiment's injections.
    /// </summary>
    public abstract class ExperimentWorkflowContextBase : WorkflowContextBase
    {
        /// <summary>
        /// Gets or sets the index of the injection that runs.
        /// </summary>
        public int CurrentInjection { get; set; }

        /// <summary>
        /// Gets or sets the number of injections.
        /// </summary>
        public int InjectionCount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the workflow resumes after a stop.
        /// </summary>
        public bool IsResuming { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the post-acquisition action queued work.
        /// </summary>
        public bool PostActionProcessingIsQueued { get; set; }

        /// <summary>
        /// Gets or sets the delay in milliseconds after which a pre-acquisition user error is raised.
        /// </summary>
        public int PreAcquisitionUserErrorDelay { get; set; }

        /// <summary>
        /// Gets or sets the delay in milliseconds after which a post-acquisition user error is raised.
        /// </summary>
        public int PostAcquisitionUserErrorDelay { get; set; }

        /// <summary>
        /// Gets or sets what the run does after an error.
        /// </summary>
        public ErrorActionTypes ActionOnError { get; set; }
    }
}
