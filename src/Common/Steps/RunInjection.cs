namespace Brimerel.Xcalibur.Service.Workflow.Common.Steps
{
    using Brimerel.Xcalibur.Common.Models;
    using Brimerel.Xcalibur.Common.Models.Experiment;
    using Brimerel.Xcalibur.Common.Models.Workflow;
    using Brimerel.Xcalibur.Service.Contracts;
    using Brimerel.Xcalibur.Service.Contracts.Workflow;

    using Microsoft.Extensions.Logging;

    using WorkflowCore.Interface;
    using WorkflowCore.Models;

    /// <summary>
    /// A workflow step to Run an injection.
    /// </summary>
    public class RunInjection : StepBase
    {
        /// <summary>
        ///     Gets the <see cref="IWorkflowRunController" /> interface.
        /// </summary>
        protected IWorkflowRunController Controller { get; }

        /// <summary>
        /// Gets or sets the InjectionNumber value.
        /// </summary>
        public int InjectionNumber { get; set; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="RunInjection" /> class.
        /// </summary>
        /// <param name="runHost">The reference to the <see cref="IWorkflowRunHost" /> interface.</param>
        /// <param name="globalLogger">The <see cref="IGlobalLogger" /> interface.</param>
        public RunInjection(IWorkflowRunHost runHost, IGlobalLogger globalLogger)
            : base(globalLogger)
        {
            // Clearing both flags on construction marks that injections, not startup or shutdown,
            // are now running.
            this.Controller = runHost.Controller;
            this.Controller.IsStartingUp = false;
            this.Controller.IsShuttingDown = false;
        }

        /// <summary>
        ///     The <c>Execute</c> method for <see cref="RunInjection" />.
        /// </summary>
        /// <param name="context">The <see cref="IStepExecutionContext" /> interface.</param>
        /// <returns>The <see cref="ExecutionResult" /> interface.</returns>
        public override ExecutionResult Execute(IStepExecutionContext context)
        {
            // The workflow data must derive from ExperimentWorkflowContextBase or the cast throws.
            var workflowControllerContext = (ExperimentWorkflowContextBase)context.Workflow.Data;

            // On termination the context is flagged so the While loop exits, and no injection is
            // queued.
            if (this.Controller.WorkflowTerminationRequested)
            {
                workflowControllerContext.IsTerminated = true;
                return ExecutionResult.Next();
            }

            if (this.Controller.InjectionStopRequested || this.Controller.IsOverlapError)
            {
                // Stop signal can come during SampleAcquire or SampleComplete wait times so we have to keep going and let them finish.
                this.Controller.InjectionStopRequested = false;

                // Set the flag to update the file names (Same name except change sequence)
                this.Controller.SetNeedUpdateFileName();

                // If it was an overlap error, we need to rerun the same injection.
                this.Controller.IsOverlapError = false;
            }
            else
            {
                // Advances to the next injection; for example, 0 becomes 1. A stop or overlap
                // error skips this so the same injection reruns.
                this.InjectionNumber++;
            }

            // Queued is set before the injection is read, using the index just chosen.
            this.Controller.UpdateInjectionStatus(this.InjectionNumber, InjectionStatus.Queued);

            // Throws if the index is past the end of the injection list; the loop condition keeps
            // it below InjectionCount.
            var currentInjection = this.Controller.Experiment.Injections[this.InjectionNumber];

            this.Logger.LogInformation($"Common workflow: Run Injection ID: {currentInjection.Id}");
            this.Logger.LogInformation($"Common workflow: Raw File Name: {currentInjection.RawFileNameWithoutExtension}");
            this.Logger.LogInformation($"Common workflow: Injection type: {currentInjection.Type}");

            // The outcome carries the injection number, which the workflow copies back to
            // CurrentInjection.
            return ExecutionResult.Outcome(this.InjectionNumber);
        }
    }
}
