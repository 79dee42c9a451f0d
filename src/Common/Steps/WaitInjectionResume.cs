/*
 * Runs as a workflow step that, after an injection stop request or overlap error, either
 * terminates the workflow or blocks until a resume signal. Run reads the shared Controller flags
 * in order: termination first, then stop or overlap, weighed against the experiment's
 * ActionOnError. Every path ends with CleanUp and moves on to the next step.
 */
using System;
using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts;
using Brimerel.Xcalibur.Service.Contracts.Workflow;
using Brimerel.Xcalibur.Service.Workflow.Common.Tools;
using WorkflowCore.Interface;
using WorkflowCore.Models;
using CommonCoreTypes = Brimerel.Xcalibur.Common.Models;

namespace Brimerel.Xcalibur.Service.Workflow.Common.Steps
{
    /// <summary>
    ///  Wait for an injection to be resumed.
    /// </summary>
    public class WaitInjectionResume : WaitStepBase<CommonContext>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WaitInjectionResume" /> class.
        /// </summary>
        /// <param name="runHost">The run host.</param>
        /// <param name="logger">The logger.</param>
        public WaitInjectionResume(IWorkflowRunHost runHost, IGlobalLogger logger)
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
            // Checked first, so a workflow already being terminated never blocks here.
            if (Controller.WorkflowTerminationRequested)
            {
                CleanUp();
                return ExecutionResult.Next();
            }

            // The as-cast yields null for other data types; with null data the terminate test
            // fails and the step waits instead.
            var wfData = context.Workflow.Data as ExperimentWorkflowContextBase;
            if (Controller.InjectionStopRequested || Controller.IsOverlapError)
            {
                // The && binds tighter than the ||, so this terminates when ActionOnError is
                // Break, or when it is Stop with an overlap error. It also terminates when it is
                // Stop, the run is completed and the error timing is None, Early or Start. For
                // example, Stop with no overlap and a status other than RunCompleted waits.
                if (wfData != null && (wfData.ActionOnError == ErrorActionTypes.Stop &&
                    Controller.Status == CommonCoreTypes.WorkflowRunStatus.RunCompleted &&
                    (Controller.InjectionErrorTiming == CommonCoreTypes.WorkflowTiming.None ||
                     Controller.InjectionErrorTiming == CommonCoreTypes.WorkflowTiming.Early ||
                     Controller.InjectionErrorTiming == CommonCoreTypes.WorkflowTiming.Start) ||
                     wfData.ActionOnError == ErrorActionTypes.Break ||
                     (wfData.ActionOnError == ErrorActionTypes.Stop && Controller.IsOverlapError)))
                {
                    Controller.Terminate(CommonCoreTypes.InjectionStatus.Terminated);
                }
                else
                {
                    WaitForWorkflowResumed();
                }
            }

            CleanUp();
            return ExecutionResult.Next();
        }

        private void WaitForWorkflowResumed()
        {
            Console.WriteLine("Waiting for " + EventName);
            // Reports the stop as complete before blocking, so the controller sees the stopped
            // state while this thread waits.
            Controller.CompleteStopped();
            // Blocks with no timeout until AutoResetEvent is signalled.
            AutoResetEvent.WaitOne();
            IsResuming = true;
            Console.WriteLine("Workflow resumed");
        }
    }
}
