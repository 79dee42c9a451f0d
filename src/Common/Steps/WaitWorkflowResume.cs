using System;
using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts;
using Brimerel.Xcalibur.Service.Contracts.Workflow;
using WorkflowCore.Interface;
using WorkflowCore.Models;

namespace Brimerel.Xcalibur.Service.Workflow.Common.Steps
{
    /// <summary>
    ///  Wait for the workflow to be resumed.
    /// </summary>
    public class WaitWorkflowResume : WaitStepBase<CommonContext>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WaitWorkflowResume" /> class.
        /// </summary>
        /// <param name="runHost">The run host.</param>
        /// <param name="logger">The logger.</param>
        public WaitWorkflowResume(IWorkflowRunHost runHost, IGlobalLogger logger)
            : base(runHost, logger)
        {
            EventName = RunHostEvents.WorkflowResumed;
            IsResuming = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the workflow is resuming
        /// </summary>
        public bool IsResuming { get; set; }

        /// <inheritdoc />
        public override ExecutionResult Run(IStepExecutionContext context)
        {
            // Termination wins over a pending stop, so the step moves on without blocking.
            if (Controller.WorkflowTerminationRequested)
            {
                CleanUp();
                return ExecutionResult.Next();
            }

            // Unlike the startup/shutdown resume step, this one leaves InjectionStopRequested set
            // after resuming. Any reset must happen somewhere else.
            if (Controller.InjectionStopRequested)
            {
                Console.WriteLine("Waiting for " + EventName);
                // Blocks until the resume event signals. There is no timeout, so the thread waits
                // as long as the event is never raised.
                AutoResetEvent.WaitOne();
                IsResuming = true;
                Console.WriteLine("Workflow resumed");
            }

            CleanUp();
            return ExecutionResult.Next();
        }
    }
}
