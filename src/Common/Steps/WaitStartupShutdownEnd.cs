using Brimerel.Xcalibur.Service.Contracts;
using Brimerel.Xcalibur.Service.Contracts.Workflow;
using WorkflowCore.Interface;
using WorkflowCore.Models;

namespace Brimerel.Xcalibur.Service.Workflow.Common.Steps
{
    /// <summary>
    /// Wait for startup run to end
    /// </summary>
    public class WaitStartupShutdownEnd : WorkflowWaitStepBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WaitStartupShutdownEnd" /> class.
        /// </summary>
        /// <param name="runHost">The run host.</param>
        /// <param name="logger">The logger.</param>
        public WaitStartupShutdownEnd(
            IWorkflowRunHost runHost,
            IGlobalLogger logger)
            : base(runHost, logger)
        {
            // The step completes when the instrument method finishes, which marks the end of the
            // startup or shutdown run.
            EventName = RunHostEvents.RunInstrumentMethodComplete;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the workflow is starting up
        /// </summary>
        public bool IsStartingUp { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the workflow is shutting down
        /// </summary>
        public bool IsShuttingDown { get; set; }

        /// <inheritdoc />
        public override ExecutionResult Execute(IStepExecutionContext context)
        {
            // The flags are set before waiting, so the controller knows which kind of run is
            // ending while the completion event is handled.
            Controller.IsStartingUp = IsStartingUp;
            Controller.IsShuttingDown = IsShuttingDown;

            return base.Execute(context);
        }
    }
}
