// Stand-in: the service's run host, holding the run controller and recording the exit.
namespace Stubs
{
    using Brimerel.Xcalibur.Service.Contracts.Workflow;

    /// <summary>
    /// Holds the controller of the run and records the workflow that exited.
    /// </summary>
    public class RunHost : IWorkflowRunHost
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="RunHost" /> class.
        /// </summary>
        /// <param name="controller">The run's controller.</param>
        public RunHost(RunController controller)
        {
            this.Controller = controller;
        }

        /// <inheritdoc />
        public IWorkflowRunController Controller { get; }

        /// <summary>
        /// Gets the id that ExitWorkflow was given.
        /// </summary>
        public string ExitedWorkflowId { get; private set; }

        /// <inheritdoc />
        public void ExitWorkflow(string workflowId)
        {
            this.ExitedWorkflowId = workflowId;
        }
    }
}
