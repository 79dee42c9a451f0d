namespace Brimerel.Xcalibur.Service.Workflow.Common.Steps
{
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;

    using Brimerel.Xcalibur.Common.Models;
    using Brimerel.Xcalibur.Common.Models.Action;
    using Brimerel.Xcalibur.Common.Models.Experiment;
    using Brimerel.Xcalibur.Common.Models.Workflow;
    using Brimerel.Xcalibur.Service.Contracts;
    using Brimerel.Xcalibur.Service.Contracts.Action;
    using Brimerel.Xcalibur.Service.Contracts.Workflow;

    using Autofac.Features.OwnedInstances;

    using Microsoft.Extensions.Logging;

    using WorkflowCore.Interface;
    using WorkflowCore.Models;

    /// <summary>
    /// A workflow step to run a PreAcquisition action.
    /// </summary>
    public class PreAcquisition : InjectionActionStepBase
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="PreAcquisition" /> class.
        /// </summary>
        /// <param name="factory">The <see cref="IActionFactory" /> interface.</param>
        /// <param name="globalLogger">The <see cref="IGlobalLogger" /> interface.</param>
        /// <param name="runHost">The <see cref="IWorkflowRunHost" /> interface.</param>
        public PreAcquisition(IActionFactory factory, IWorkflowRunHost runHost, IGlobalLogger globalLogger)
            : base(factory, runHost, globalLogger)
        {
        }

        /// <summary>
        ///     The <c>Run</c> method for <see cref="PreAcquisition" />.
        /// </summary>
        /// <param name="context">The <see cref="IStepExecutionContext" /> interface.</param>
        /// <returns>The <see cref="ExecutionResult" /> interface.</returns>
        public override ExecutionResult Run(IStepExecutionContext context)
        {
            // If this is the injection when the overlap error occured, set flag to show that PreAcquisition is being called.
            if (this.Controller.IsOverlapError)
            {
                // The flag is set only once, on the first PreAcquisition after the overlap error;
                // a value already set is kept.
                if (!this.Controller.IsAcquiringDuringOverlapError.HasValue)
                {
                    this.Logger.LogInformation("PreAcquisition caught IsOverlapError");
                    this.Controller.IsAcquiringDuringOverlapError = false;
                }
            }

            // The base class runs the action after the overlap flag is recorded.
            return base.Run(context);
        }

        /// <summary>
        ///     The <c>Execute</c> method for <see cref="PreAcquisition" />.
        /// </summary>
        /// <param name="context">The <see cref="IStepExecutionContext" /> interface.</param>
        /// <returns>The <see cref="ExecutionResult" /> interface.</returns>
        public override ExecutionResult Execute(IStepExecutionContext context)
        {
            // Logs the thread id to help trace which thread runs each step.
            this.Logger.LogInformation($"Common workflow: [{Thread.CurrentThread.ManagedThreadId}] Pre Acquisition called");

            var workflowContext = (ExperimentWorkflowContextBase)context.Workflow.Data;

            // The status is set before the action runs so clients see pre-acquiring while it
            // works.
            this.Controller.UpdateInjectionStatus(workflowContext.CurrentInjection, InjectionStatus.PreAcquiring);

            var result = base.Execute(context);

            // Wait after action has power cycled the instrument.
            if (workflowContext.PreAcquisitionUserErrorDelay > 0)
            {
                // A fixed 5 second pause follows whenever a pre-acquisition user-error delay is
                // configured.
                Thread.Sleep(5000);
            }

            // Only start acquisition if action succeeded.
            if (!this.HasError && !this.IsStopped)
            {
                // Acquisition is started only after the pause above, so the instrument has settled
                // first.
                this.Controller.StartAcquisition();
            }

            return result;
        }

        /// <summary>
        ///     Override for the <see cref="SetUserError"/> method.
        /// </summary>
        /// <param name="cancellationTrigger">The <see cref="CancellationTrigger" /> token.</param>
        /// <param name="context">The common workflow context data for the workflow.</param>
        [ExcludeFromCodeCoverage]
        protected override void SetUserError(CancellationTrigger cancellationTrigger, ExperimentWorkflowContextBase context)
        {
            // A user error is raised only for a positive delay, which is passed as the timeout.
            if (context.PreAcquisitionUserErrorDelay > 0)
            {
                var timeoutPeriod = context.PreAcquisitionUserErrorDelay;
                cancellationTrigger.RaiseUserError(timeoutPeriod);
            }
        }

        /// <summary>
        ///     Override for the <see cref="GetAction"/> method.
        /// </summary>
        /// <param name="injection">The <see cref="IInjection" /> injection created from the experiment file.</param>
        /// <returns>The <see cref="Owned{TService}" /> action interface.</returns>
        protected override Owned<ActionBase> GetAction(IInjection injection)
        {
            // The pre action is chosen by the injection's PreAction name; null means there is no
            // action to run.
            var action = this.Factory.GetAction(injection.PreAction);

            if (action != null)
            {
                // The tag labels the action as belonging to the pre-acquisition phase.
                action.Value.Tag = "PreAcquiring";
            }

            return action;
        }
    }
}
