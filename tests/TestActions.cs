/*
 * Three test actions built on ActionBase give the workflow tests fixed behaviors to drive. One
 * fails with a multi-line exception, one blocks until its trigger cancels it or Runs.Timeout
 * passes, and one raises the overlap flag on a run controller it was given. Each passes its own
 * name to the base constructor and overrides Execute.
 */
namespace Brimerel.Xcalibur.Service.Workflow.Tests
{
    using System;

    using Brimerel.Xcalibur.Common.Models.Action;
    using Brimerel.Xcalibur.Common.Models.Workflow;
    using Brimerel.Xcalibur.Service.Contracts.Action;
    using Brimerel.Xcalibur.Service.Contracts.Workflow;

    using Microsoft.Extensions.Logging;

    /// <summary>
    /// An action that fails with a two-line message.
    /// </summary>
    public class ThrowingAction : ActionBase
    {
        public const string Message = "Pump fault\nPressure over limit";

        public ThrowingAction(ILoggerFactory loggerFactory) : base(loggerFactory, "Throwing")
        {
        }

        protected override void Execute(object actionTarget, WorkflowContextBase context, CancellationTrigger cancellationTrigger = null)
        {
            // The stored text uses "\n", so it is swapped for Environment.NewLine to give the
            // exception message the platform's line breaks.
            throw new InvalidOperationException(Message.Replace("\n", Environment.NewLine));
        }
    }

    /// <summary>
    /// An action that runs until its trigger cancels it.
    /// </summary>
    public class WaitingAction : ActionBase
    {
        public WaitingAction(ILoggerFactory loggerFactory) : base(loggerFactory, "Waiting")
        {
        }

        protected override void Execute(object actionTarget, WorkflowContextBase context, CancellationTrigger cancellationTrigger = null)
        {
            // WaitOne returns once the token is cancelled or Runs.Timeout elapses. The next call
            // throws OperationCanceledException only in the cancelled case, so a timeout lets the
            // action return normally.
            cancellationTrigger.Token.WaitHandle.WaitOne(Runs.Timeout);
            cancellationTrigger.Token.ThrowIfCancellationRequested();
        }
    }

    /// <summary>
    /// An acquisition action during which the instrument reports an overlap error.
    /// </summary>
    public class OverlapAction : ActionBase, IExperimentAction
    {
        private IWorkflowRunController _controller;

        public OverlapAction(ILoggerFactory loggerFactory) : base(loggerFactory, "Overlap")
        {
        }

        /// <summary>
        /// This must be called before Execute runs, because Execute writes straight through the
        /// stored controller.
        /// </summary>
        public void SetController(IWorkflowRunController controller)
        {
            this._controller = controller;
        }

        protected override void Execute(object actionTarget, WorkflowContextBase context, CancellationTrigger cancellationTrigger = null)
        {
            this._controller.IsOverlapError = true;
        }
    }
}
