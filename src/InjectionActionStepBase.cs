/*
 * Base for steps that run one injection's action on the workflow thread while listening for stop
 * requests from the run controller. The constructor subscribes to the controller's stop-injection
 * and stop-workflow events, and every exit from Run calls Cleanup to detach them. After its skip
 * checks, Run calls Execute, which gets an action from the subclass's GetAction, runs it with the
 * injection, the workflow data and a shared cancellation trigger, and then disposes it. Action
 * errors are logged, flagged in HasError and reported to the controller, while stop requests
 * cancel the trigger.
 */
using System;
using Brimerel.Xcalibur.Common.Models;
using Brimerel.Xcalibur.Common.Models.Action;
using Brimerel.Xcalibur.Common.Models.Experiment;
using Brimerel.Xcalibur.Common.Models.Experiment.Events;
using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts;
using Brimerel.Xcalibur.Service.Contracts.Action;
using Brimerel.Xcalibur.Service.Contracts.Workflow;
using Autofac.Features.OwnedInstances;
using Microsoft.Extensions.Logging;
using WorkflowCore.Interface;
using WorkflowCore.Models;

namespace Brimerel.Xcalibur.Service.Workflow
{
    public abstract class InjectionActionStepBase : ActionStepBase
    {
        /// <summary>
        /// Assigned in Run; Execute, ActionError and the stop-injection handler read
        /// CurrentInjection from it.
        /// </summary>
        private ExperimentWorkflowContextBase _contextData;

        protected abstract Owned<ActionBase> GetAction(IInjection injection);
        protected IWorkflowRunController Controller { get; }
        protected bool IsStopped { get; set; }

        /// <summary>
        /// Passed to the running action; the stop handlers cancel it to ask that action to end.
        /// </summary>
        private CancellationTrigger _cancellationTrigger = new CancellationTrigger();

        public InjectionActionStepBase(IActionFactory factory, IWorkflowRunHost runHost, IGlobalLogger logger) : base(factory, logger)
        {
            Controller = runHost.Controller;
            Controller.StopInjectionRequested += ControllerStopInjectionRequested;
            Controller.StopWorkflowRequested += ControllerStopWorkflowRequested;
        }

        public override ExecutionResult Run(IStepExecutionContext context)
        {
            // Each early return below skips the action but still returns Next, so the workflow
            // moves on to the following step.
            if (Controller.WorkflowTerminationRequested)
            {
                Cleanup();
                return ExecutionResult.Next();
            }

            _contextData = (ExperimentWorkflowContextBase)context.Workflow.Data;
            
            var currentInjection = Controller.Experiment.Injections[_contextData.CurrentInjection];

            if (currentInjection == null || currentInjection.Status == InjectionStatus.Aborted ||
                currentInjection.Status == InjectionStatus.Skipped)
            {
                Cleanup();
                return ExecutionResult.Next();
            }

            if (CheckInjectionStopped(context))
            {
                Cleanup();
                return ExecutionResult.Next();
            }

            // Skips only when an overlap error is flagged and the acquiring-during-overlap value
            // has been set, whatever that value is.
            if (Controller.IsOverlapError && Controller.IsAcquiringDuringOverlapError.HasValue)
            {
                Logger.LogInformation("Skipped InjectionAction");
                Cleanup();
                return ExecutionResult.Next();
            }

            // The finally makes Cleanup run even when Execute throws, so the controller handlers
            // never outlive this step's run.
            try
            {
                return Execute(context);
            }
            finally
            {
                Cleanup();
            }
        }

        /// <summary>
        /// Hook called just before the action runs, with the same trigger the action receives; the
        /// default does nothing.
        /// </summary>
        protected virtual void SetUserError(CancellationTrigger cancellationTrigger, ExperimentWorkflowContextBase context)
        {
        }

        public override ExecutionResult Execute(IStepExecutionContext context)
        {
            var injection = Controller.Experiment.Injections[_contextData.CurrentInjection];

            if (injection != null)
            {
                Owned<ActionBase> owned = null;

                try
                {
                    // A null result means there is no action to run: no handler is attached,
                    // SetUserError still runs and the action's Run is skipped.
                    owned = GetAction(injection);
                    if (owned != null)
                    {
                        owned.Value.Error += ActionError;

                        if (owned.Value is IExperimentAction experimentAction)
                        {
                            experimentAction.SetController(Controller);
                        }
                    }

                    SetUserError(_cancellationTrigger, _contextData);

                    owned?.Value.Run(injection, _contextData, _cancellationTrigger);
                }
                finally
                {
                    if (owned != null)
                    {
                        owned.Value.Error -= ActionError;
                    }
                    owned?.Dispose();
                }
            }

            return ExecutionResult.Next();
        }

        private void ActionError(object sender, ActionErrorEventArgs e)
        {
            Logger.LogError(e.Exception, e.Message);

            HasError = true;

            var injection = Controller.Experiment.Injections[_contextData.CurrentInjection];
            var action = (ActionBase)sender;

            var timing = WorkflowTiming.Unknown;

            switch (action.Tag)
            {
                case "PreAcquiring":
                    timing = WorkflowTiming.PreAcquiring;
                    break;
                case "Acquiring":
                    timing = WorkflowTiming.Acquiring;
                    break;
                case "PostAcquiring":
                    timing = WorkflowTiming.PostAcquiring;
                    break;
            }

            var errorMessage = e.Message;
            if (string.IsNullOrWhiteSpace(errorMessage))
            {
                errorMessage = $"{timing} error";
            }

            // The status is the first line of the message, cut to 100 characters. A message with
            // no line break gives an empty status, so the fallback below applies. For example,
            // "Valve fault" + NewLine + "details" gives the status "Valve fault", while a one-line
            // "Valve fault" from a PreAcquiring action gives "PreAcquiring error".
            var status = string.Empty;
            try
            {
                var firstLineIndex = errorMessage.IndexOf(Environment.NewLine, StringComparison.Ordinal);
                if (firstLineIndex >= 0)
                {
                    status = errorMessage.Substring(0, firstLineIndex);
                }
            }
            catch (Exception)
            {
                status = string.Empty;
            }

            if (string.IsNullOrWhiteSpace(status))
            {
                status = $"{timing} error";
            }
            else
            {
                status = status.Length >= 100 ? status.Substring(0, 100) : status;
            }

            Controller.Error(injection.Id, timing, status, errorMessage);
        }

        private void ControllerStopInjectionRequested(object sender, EventArgs eventArgs)
        {
            IsStopped = true;
            // Wait steps and later injection steps read this flag to skip their work, and
            // RunInjection keeps the same injection number when it sees it.
            Controller.InjectionStopRequested = true;
            _cancellationTrigger.Cancel();

            // The exact type is compared, so only InjectionErrorEventArgs itself marks the
            // injection Error; any other args, including derived types, mark it Cancelled.
            if (eventArgs.GetType() == typeof(InjectionErrorEventArgs))
            {
                Controller.UpdateInjectionStatus(_contextData.CurrentInjection, InjectionStatus.Error);
            }
            else
            {
                Controller.UpdateInjectionStatus(_contextData.CurrentInjection, InjectionStatus.Cancelled);
            }
        }

        private void ControllerStopWorkflowRequested(object sender, EventArgs e)
        {
            IsStopped = true;
            _cancellationTrigger.Cancel();
            Controller.Complete();

            Cleanup();
        }

        protected virtual void Cleanup()
        {
            Controller.StopInjectionRequested -= ControllerStopInjectionRequested;
            Controller.StopWorkflowRequested -= ControllerStopWorkflowRequested;
        }

        protected bool CheckInjectionStopped(IStepExecutionContext context)
        {
            // The context argument is not used; the answer comes only from the controller's shared
            // flag.
            return Controller.InjectionStopRequested;
        }
    }
}
