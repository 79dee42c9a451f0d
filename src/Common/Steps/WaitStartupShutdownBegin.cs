using Brimerel.Xcalibur.Service.Contracts;
using Brimerel.Xcalibur.Service.Contracts.Acquisition;
using Brimerel.Xcalibur.Service.Contracts.Workflow;
using WorkflowCore.Interface;
using WorkflowCore.Models;

namespace Brimerel.Xcalibur.Service.Workflow.Common.Steps
{
    /// <summary>
    /// Wait for startup run to start
    /// </summary>
    public class WaitStartupShutdownBegin : WorkflowWaitStepBase
    {
        private readonly IAcquisitionController _acquisitionController;

        /// <summary>
        /// Initializes a new instance of the <see cref="WaitStartupShutdownBegin" /> class.
        /// </summary>
        /// <param name="runHost">The run host.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="acquisitionController">The acquisitionController</param>
        public WaitStartupShutdownBegin(
            IWorkflowRunHost runHost,
            IGlobalLogger logger,
            IAcquisitionController acquisitionController)
            : base(runHost, logger)
        {
            EventName = RunHostEvents.RunInstrumentMethodStart;
            _acquisitionController = acquisitionController;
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
            // The flags are copied to the shared controller before waiting, so event handling
            // during the wait sees whether this is a startup or a shutdown run.
            Controller.IsStartingUp = IsStartingUp;
            Controller.IsShuttingDown = IsShuttingDown;

            // Resume the acquisition while waiting, then re-pause
            _acquisitionController.Resume(false);

            // Acquisition runs only while this wait is in progress. If the base wait throws, the
            // Pause below does not run and acquisition stays resumed.
            var result = base.Execute(context);

            _acquisitionController.Pause();
            return result;
        }
    }
}
