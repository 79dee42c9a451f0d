namespace Brimerel.Xcalibur.Service.Workflow.Common.Steps
{
    using System;
    using System.Threading;

    using Brimerel.Xcalibur.Common.Models.Action;
    using Brimerel.Xcalibur.Common.Models.Experiment;
    using Brimerel.Xcalibur.Common.Models.Workflow;
    using Brimerel.Xcalibur.Service.Contracts;
    using Brimerel.Xcalibur.Service.Contracts.Action;
    using Brimerel.Xcalibur.Service.Contracts.Workflow;

    using Autofac.Features.OwnedInstances;

    using WorkflowCore.Interface;
    using WorkflowCore.Models;

    /// <summary>
    /// A workflow step to DoAcquisition.
    /// </summary>
    public class DoAcquisition : InjectionActionStepBase
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="DoAcquisition" /> class.
        /// </summary>
        /// <param name="factory">The <see cref="IActionFactory" /> interface.</param>
        /// <param name="globalLogger">The <see cref="IGlobalLogger" /> interface.</param>
        /// <param name="runHost">The <see cref="IWorkflowRunHost" /> interface.</param>
        public DoAcquisition(IActionFactory factory, IWorkflowRunHost runHost, IGlobalLogger globalLogger)
            : base(factory, runHost, globalLogger)
        {
        }

        /// <summary>
        ///     The <c>Execute</c> method for <see cref="DoAcquisition" />.
        /// </summary>
        /// <param name="context">The <see cref="IStepExecutionContext" /> interface.</param>
        /// <returns>The <see cref="ExecutionResult" /> interface.</returns>
        public override ExecutionResult Execute(IStepExecutionContext context)
        {
            // Logs the thread id to help trace which thread runs each step.
            Console.WriteLine($"Common workflow: [{Thread.CurrentThread.ManagedThreadId}] Do Acquisition called");

            // Acquisition preparation must happen before the base class runs the action.
            this.Controller.DoAcquisitionPrep((ExperimentWorkflowContextBase)context.Workflow.Data);

            return base.Execute(context);
        }

        /// <summary>
        ///     Override for the <see cref="GetAction"/> method.
        /// </summary>
        /// <param name="injection">The <see cref="IInjection" /> injection created from the experiment file.</param>
        /// <returns>The <see cref="Owned{TService}" /> action interface.</returns>
        protected override Owned<ActionBase> GetAction(IInjection injection)
        {
            // The acquisition action is chosen by the injection's Action name; null means there is
            // no action to run.
            var action = this.Factory.GetAction(injection.Action);

            if (action != null)
            {
                // The tag labels the action as belonging to the acquisition phase.
                action.Value.Tag = "Acquiring";
            }

            return action;
        }
    }
}
