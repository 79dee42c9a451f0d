namespace Brimerel.Xcalibur.Service.Workflow.Common.Steps
{
    using System.Diagnostics.CodeAnalysis;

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
    /// A workflow step to PostAcquisition.
    /// </summary>
    public class PostAcquisition : InjectionActionStepBase
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="PostAcquisition" /> class.
        /// </summary>
        /// <param name="factory">The <see cref="IActionFactory" /> interface.</param>
        /// <param name="globalLogger">The <see cref="IGlobalLogger" /> interface.</param>
        /// <param name="runHost">The <see cref="IWorkflowRunHost" /> interface.</param>
        public PostAcquisition(IActionFactory factory, IWorkflowRunHost runHost, IGlobalLogger globalLogger)
            : base(factory, runHost, globalLogger)
        {
        }

        /// <summary>
        ///     The <c>Execute</c> method for <see cref="PostAcquisition" />.
        /// </summary>
        /// <param name="context">The <see cref="IStepExecutionContext" /> interface.</param>
        /// <returns>The <see cref="ExecutionResult" /> interface.</returns>
        public override ExecutionResult Execute(IStepExecutionContext context)
        {
            // Logs the start of the post-acquisition step.
            this.Logger.LogInformation($"Common workflow: Post Acquisition called");

            var workflowContext = (ExperimentWorkflowContextBase)context.Workflow.Data;
            var currentInjection = workflowContext.CurrentInjection;

            // The status is set before the action runs so clients see post-acquiring while it
            // works.
            this.Controller.UpdateInjectionStatus(currentInjection, InjectionStatus.PostAcquiring);

            // The flag is cleared before the action so only an action from this run can set it.
            workflowContext.PostActionProcessingIsQueued = false;

            var result = base.Execute(context);

            // This would be true if the DoPost task was started.
            if (workflowContext.PostActionProcessingIsQueued)
            {
                // A queued post task means processing continues after this step returns.
                this.Controller.UpdateInjectionStatus(currentInjection, InjectionStatus.PostAcquisitionProcessing);
            }

            // Complete is set only when the action succeeded, was not stopped and left no queued
            // work; otherwise the status stays as set above.
            if (!this.HasError && !this.IsStopped && !workflowContext.PostActionProcessingIsQueued)
            {
                this.Controller.UpdateInjectionStatus(currentInjection, InjectionStatus.Complete);
            }

            return result;
        }

        /// <summary>
        ///     The <c>Run</c> method for <see cref="PostAcquisition" />.
        /// </summary>
        /// <param name="context">The <see cref="IStepExecutionContext" /> interface.</param>
        /// <returns>The <see cref="ExecutionResult" /> interface.</returns>
        public override ExecutionResult Run(IStepExecutionContext context)
        {
            // On an overlap error the injection was not acquired, so the post action is skipped
            // entirely.
            if (this.Controller.IsOverlapError)
            {
                this.Logger.LogInformation($"Skipped Post Acquisition");

                var workflowContext = (ExperimentWorkflowContextBase)context.Workflow.Data;
                var currentInjection = workflowContext.CurrentInjection;

                // The injection wasn't acquired. Set the status back so the Client will reset the injection.
                this.Controller.UpdateInjectionStatus(currentInjection, InjectionStatus.ToBeAcquired);

                // Cleanup runs here because base.Run, which would normally handle it, is skipped.
                this.Cleanup();

                return ExecutionResult.Next();
            }

            return base.Run(context);
        }

        /// <summary>
        ///     Override for the <see cref="GetAction"/> method.
        /// </summary>
        /// <param name="injection">The <see cref="IInjection" /> injection created from the experiment file.</param>
        /// <returns>The <see cref="Owned{TService}" /> action interface.</returns>
        protected override Owned<ActionBase> GetAction(IInjection injection)
        {
            // The post action is chosen by the injection's PostAction name; null means there is no
            // action to run.
            var action = this.Factory.GetAction(injection.PostAction);

            if (action != null)
            {
                // The tag labels the action as belonging to the post-acquisition phase.
                action.Value.Tag = "PostAcquiring";
            }

            return action;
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
            if (context.PostAcquisitionUserErrorDelay > 0)
            {
                var timeoutPeriod = context.PostAcquisitionUserErrorDelay;
                cancellationTrigger.RaiseUserError(timeoutPeriod);
            }
        }
    }
}
