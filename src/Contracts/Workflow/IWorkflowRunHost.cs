namespace Brimerel.Xcalibur.Service.Contracts.Workflow
{
    /// <summary>
    /// The host of a workflow run.
    /// </summary>
    public interface IWorkflowRunHost
    {
        /// <summary>
        /// Gets the controller of the run.
        /// </summary>
        IWorkflowRunController Controller { get; }

        /// <summary>
        /// Tells the host that the workflow is over.
        /// </summary>
        /// <param name="workflowId">The id of the workflow instance.</param>
        void ExitWorkflow(string workflowId);
    }
}
