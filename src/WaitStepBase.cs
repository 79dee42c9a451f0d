/*
 * Steps that block the workflow thread until a named controller notification or a stop request
 * arrives. The constructor creates an unsignalled AutoResetEvent and subscribes to the
 * controller's stop-injection, stop-workflow and notification events, and each handler sets the
 * event to release the wait. Run applies the same skip checks as the injection action steps, then
 * Execute waits, and the workflow thread closes the event with CleanUp once the wait ends.
 * Handlers release the wait through SetEvent, which takes the same lock as CleanUp.
 */
using System;
using System.Threading;
using Microsoft.Extensions.Logging;
using Brimerel.Xcalibur.Common.Models;
using Brimerel.Xcalibur.Common.Models.Experiment.Events;
using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts;
using Brimerel.Xcalibur.Service.Contracts.Workflow;
using WorkflowCore.Interface;
using WorkflowCore.Models;

namespace Brimerel.Xcalibur.Service.Workflow
{
    public abstract class WaitStepBase<TC> : StepBase where TC : ExperimentWorkflowContextBase
    {
        // ReSharper disable once MemberCanBePrivate.Global
        protected TC _contextData;
        protected AutoResetEvent AutoResetEvent { get; set; }
        protected IWorkflowRunController Controller { get; }

        public string EventName { get; protected set; }

        private readonly object _lock = new object();
        /// <summary>
        /// Set once Run has passed its termination check; until then a stop-injection request only
        /// sets the controller flag and changes no injection status.
        /// </summary>
        private bool _isInRun;

        public WaitStepBase(IWorkflowRunHost runHost, IGlobalLogger logger) : base(logger)
        {
            AutoResetEvent = new AutoResetEvent(false);
            Controller = runHost.Controller;
            Controller.StopInjectionRequested += ControllerStopInjectionRequested;
            Controller.StopWorkflowRequested += ControllerStopWorkflowRequested;
            Controller.NotificationFired += ControllerNotificationFired;
        }

        public override ExecutionResult Run(IStepExecutionContext context)
        {
            if (Controller.WorkflowTerminationRequested)
            {
                CleanUp();
                return ExecutionResult.Next();
            }

            _contextData = (TC)context.Workflow.Data;
            _isInRun = true;

            var currentInjection = Controller.Experiment.Injections[_contextData.CurrentInjection];
            if (currentInjection == null || currentInjection.Status == InjectionStatus.Aborted ||
                currentInjection.Status == InjectionStatus.Skipped)
            {
                CleanUp();
                return ExecutionResult.Next();
            }

            // A stop requested before this step started skips the wait entirely.
            if (CheckInjectionStopped(context))
            {
                CleanUp();
                return ExecutionResult.Next();
            }

            if (Controller.IsOverlapError && Controller.IsAcquiringDuringOverlapError.HasValue)
            {
                Logger.LogInformation("Skipped WaitStepBase");
                CleanUp();
                return ExecutionResult.Next();
            }

            //OK to actually run the step now
            var result = Execute(context);
            // Runs after the wait has ended, so closing the event here cannot release or disturb a
            // waiter.
            CleanUp();

            return result;
        }

        public override ExecutionResult Execute(IStepExecutionContext context)
        {
            Logger.LogInformation($"{GetType().Name} waiting for {EventName}");

            // A stop already requested returns at once instead of waiting; WaitOne has no timeout,
            // so otherwise only SetEvent from a handler releases the thread.
            if (!Controller.InjectionStopRequested)
            {
                AutoResetEvent.WaitOne();
            }

            return ExecutionResult.Next();
        }

        /// <summary>
        /// CleanUp can run from both the workflow thread and controller event threads. The event
        /// threads pass false, so only the workflow thread closes the event, once its wait is over;
        /// the lock and the null check make the event close only once.
        /// </summary>
        protected void CleanUp(bool closeEvent = true)
        {
            lock (_lock)
            {
                Controller.StopInjectionRequested -= ControllerStopInjectionRequested;
                Controller.StopWorkflowRequested -= ControllerStopWorkflowRequested;
                Controller.NotificationFired -= ControllerNotificationFired;

                //Only free AutoResetEvent here - must be in lock protection
                if (closeEvent && AutoResetEvent != null)
                {
                    AutoResetEvent.Close();
                    AutoResetEvent = null;
                }
            }
        }

        private void ControllerNotificationFired(object sender, string e)
        {
            // string.Equals compares ordinally and case-sensitively, so only the exact EventName
            // releases the wait; other notifications are ignored.
            if (string.Equals(e, EventName))
            {
                Logger.LogInformation($"Event {EventName} received");
                // The event stays open, so a signal that comes before the wait is kept for it.
                SetEvent();

                CleanUp(false);
            }
        }

        private void ControllerStopInjectionRequested(object sender, EventArgs eventArgs)
        {
            HandleStopInjectionRequested(eventArgs);
        }

        private void ControllerStopWorkflowRequested(object sender, EventArgs e)
        {
            // The run is completed on the controller first, then the wait is released and the
            // handlers are detached without closing the event.
            Controller.Complete();
            SetEvent();

            CleanUp(false);
        }

        protected bool CheckInjectionStopped(IStepExecutionContext context)
        {
            return Controller.InjectionStopRequested;
        }

        /// <summary>
        /// Signals the event, unless the workflow thread has already closed it.
        /// </summary>
        protected void SetEvent()
        {
            lock (_lock)
            {
                AutoResetEvent?.Set();
            }
        }

        protected virtual void HandleStopInjectionRequested(EventArgs eventArgs)
        {
            // The flag is set even before Run starts, so Run's own check will skip the wait.
            Controller.InjectionStopRequested = true;

            if (_isInRun)
            {
                //Stopped due to error
                if (eventArgs is InjectionErrorEventArgs args)
                {
                    // The error's source is recorded in InjectionErrorTiming along with the Error
                    // status; derived error types match this check too.
                    Controller.UpdateInjectionStatus(_contextData.CurrentInjection, InjectionStatus.Error);
                    Controller.InjectionErrorTiming = args.ErrorSource;
                }
                else
                {
                    Controller.UpdateInjectionStatus(_contextData.CurrentInjection, InjectionStatus.Cancelled);
                }
                
                SetEvent();
                CleanUp(false);
            }
        }
    }

    /// <summary>
    /// Variant for the plain experiment context: a stop-injection request only sets the flag and
    /// releases the wait without touching injection status, and Run keeps only the termination
    /// check, skipping the injection and overlap checks.
    /// </summary>
    public abstract class WorkflowWaitStepBase : WaitStepBase<ExperimentWorkflowContextBase>
    {
        public WorkflowWaitStepBase(IWorkflowRunHost runHost, IGlobalLogger logger) : base(runHost, logger)
        {
        }

        protected override void HandleStopInjectionRequested(EventArgs eventArgs)
        {
            Controller.InjectionStopRequested = true;
            SetEvent();

            CleanUp(false);
        }

        public override ExecutionResult Run(IStepExecutionContext context)
        {
            if (Controller.WorkflowTerminationRequested)
            {
                CleanUp();
                return ExecutionResult.Next();
            }

            // Without the base Run's checks, the wait runs even for a skipped or aborted
            // injection, unless a stop has already set the flag checked in Execute.
            _contextData = (ExperimentWorkflowContextBase)context.Workflow.Data;

            var result = Execute(context);
            CleanUp();

            return result;
        }
    }
}
