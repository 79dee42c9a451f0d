using System;
using Brimerel.Xcalibur.Service.Contracts;
using Brimerel.Xcalibur.Service.Contracts.Workflow;
using WorkflowCore.Interface;
using WorkflowCore.Models;

namespace Brimerel.Xcalibur.Service.Workflow.Common.Steps
{
    /// <summary>
    ///  Wait for startup or shutdown to resume.
    /// </summary>
    public class WaitStartupShutdownResume : WorkflowWaitStepBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WaitStartupShutdownResume" /> class.
        /// </summary>
        /// <param name="runHost">The run host.</param>
        /// <param name="logger">The logger.</param>
        public WaitStartupShutdownResume(IWorkflowRunHost runHost, IGlobalLogger logger)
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
            // A termination request skips the pause, so the workflow can move on and finish.
            if (Controller.WorkflowTerminationRequested)
            {
                CleanUp();
                return ExecutionResult.Next();
            }

            // This step only pauses for a stop request. It does not check for overlap errors or
            // the configured error action.
            if (Controller.InjectionStopRequested)
            {
                Console.WriteLine("Waiting for " + EventName);
                AutoResetEvent.WaitOne();
                // The stop flag is cleared only after a resume, so a later pass through this step
                // does not pause again for the same stop.
                Controller.InjectionStopRequested = false;
                IsResuming = true;
                Console.WriteLine("Workflow resumed");
            }

            CleanUp();
            return ExecutionResult.Next();
        }
    }
}
