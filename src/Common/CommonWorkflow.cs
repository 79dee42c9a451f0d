/*
 * Runs an experiment as a workflow over the shared CommonContext. It starts the experiment,
 * optionally waits through a startup phase, repeats the per-injection branch while injections
 * remain or a resume is pending, optionally waits through a shutdown phase, and then ends the
 * experiment. The injection branch passes CurrentInjection into RunInjection and copies the
 * advanced number back. It clears IsResuming before each pass, and WaitInjectionResume sets it
 * again at the end of the pass.
 */
namespace Brimerel.Xcalibur.Service.Workflow.Common
{
    using System;

    using Brimerel.Xcalibur.Common.Models.Workflow;
    using Brimerel.Xcalibur.Service.Workflow.Common.Steps;

    using WorkflowCore.Interface;
    using WorkflowCore.Models;

    /// <summary>
    /// A workflow to run an experiment. 
    /// </summary>
    public class CommonWorkflow : IWorkflow<CommonContext>
    {
        /// <summary>
        ///     Gets the Id value.
        /// </summary>
        public string Id => "CommonWorkflow";

        /// <summary>
        ///     Gets the Version value.
        /// </summary>
        public int Version => 1;

        /// <summary>
        ///     Sets up the workflow.
        /// </summary>
        /// <param name="builder">The <see cref="IWorkflowBuilder{TData}" /> interface.</param>
        public void Build(IWorkflowBuilder<CommonContext> builder)
        {
            // Starts a new AcquireInjection workflow.
            var doAcquisitionAndWait = new Action<IWorkflowBuilder<CommonContext>>(branch => branch
                .StartWith<RunInjection>()
                .OnError(WorkflowErrorHandling.Terminate)
                .Input(step => step.InjectionNumber, data => data.CurrentInjection)
                .Output(data => data.CurrentInjection, step => step.InjectionNumber)
                .Output(data => data.IsResuming, step => false)
                .Then<PreAcquisition>()
                .OnError(WorkflowErrorHandling.Terminate)
                .Then<WaitSampleAcquire>()
                .Then<DoAcquisition>()
                .OnError(WorkflowErrorHandling.Terminate)
                .Then<WaitSampleComplete>()
                .Then<PostAcquisition>()
                .OnError(WorkflowErrorHandling.Terminate)
                .Then<WaitInjectionResume>()
                .Output(data => data.IsResuming, step => step.IsResuming)
                );

            // The inline first step only advances. EndExperiment then sleeps in 10-second
            // intervals while an injection is still active, and after that asks the run host to
            // exit this workflow.
            var endExperimentWait = new Action<IWorkflowBuilder<CommonContext>>(branch => branch
                .StartWith(context => ExecutionResult.Next())
                .Then<EndExperiment>()
                );

            // Both wait steps receive IsStartingUp = true so they treat this wait as the startup
            // phase.
            var waitStartupEndBranch = new Action<IWorkflowBuilder<CommonContext>>(branch => branch
                .StartWith(context => ExecutionResult.Next())
                .Then<WaitStartupShutdownBegin>()
                .Input(step => step.IsStartingUp, data => true)
                .Then<WaitStartupShutdownEnd>()
                .Input(step => step.IsStartingUp, data => true)
                .Then<WaitStartupShutdownResume>()
                );

            // Same as the startup branch except the wait steps receive IsShuttingDown = true.
            var waitShutdownEndBranch = new Action<IWorkflowBuilder<CommonContext>>(branch => branch
                .StartWith(context => ExecutionResult.Next())
                .Then<WaitStartupShutdownBegin>()
                .Input(step => step.IsShuttingDown, data => true)
                .Then<WaitStartupShutdownEnd>()
                .Input(step => step.IsShuttingDown, data => true)
                .Then<WaitStartupShutdownResume>()
                );

            // The loop test groups as (A && B) || IsResuming. With InjectionCount 3 and
            // CurrentInjection 1, 1 < 2 holds, so the branch runs again and RunInjection advances
            // to 2. Then 2 < 2 fails, and the loop ends unless IsResuming is set. The final If
            // always passes, so EndExperiment runs last.
            builder
                .StartWith<StartExperiment>()
                .OnError(WorkflowErrorHandling.Terminate)
                .If(data => data.HasStartupMethod)
                .Do(waitStartupEndBranch)
                .OnError(WorkflowErrorHandling.Terminate)
                .While(data => data.CurrentInjection < data.InjectionCount - 1 && !data.IsTerminated || data.IsResuming)
                .Do(doAcquisitionAndWait)
                .If(data => data.HasShutdownMethod)
                .Do(waitShutdownEndBranch)
                .OnError(WorkflowErrorHandling.Terminate)
                .If(data => true)
                .Do(endExperimentWait)
                .OnError(WorkflowErrorHandling.Terminate);
        }
    }
}
