/*
 * Pre-acquisition step: it marks the current injection PreAcquiring, runs the injection's
 * pre-action through InjectionActionStepBase, and starts acquisition on the controller unless that
 * action reported an error or a stop request arrived.
 */
using System.Threading;
using Autofac.Features.OwnedInstances;
using Microsoft.Extensions.Logging;
using Brimerel.Xcalibur.Common.Models;
using Brimerel.Xcalibur.Common.Models.Action;
using Brimerel.Xcalibur.Common.Models.Experiment;
using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts;
using Brimerel.Xcalibur.Service.Contracts.Action;
using Brimerel.Xcalibur.Service.Contracts.Workflow;
using WorkflowCore.Interface;
using WorkflowCore.Models;

namespace Brimerel.Xcalibur.Service.Workflow.Standard.Steps
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class PreAcquisition : InjectionActionStepBase
    {
        public PreAcquisition(IActionFactory factory, IWorkflowRunHost runHost, IGlobalLogger globalLogger) : base(factory, runHost, globalLogger)
        {
        }

        public override ExecutionResult Execute(IStepExecutionContext context)
        {
            Logger.LogInformation($"Standard workflow: [{Thread.CurrentThread.ManagedThreadId}] Pre Acquisition called");

            var contextData = (ExperimentWorkflowContextBase)context.Workflow.Data;
            Controller.UpdateInjectionStatus(contextData.CurrentInjection, InjectionStatus.PreAcquiring);

            // Called from InjectionActionStepBase.Run after its skip checks, so a skipped
            // injection never reaches the status update or StartAcquisition.
            var stepResult = base.Execute(context);
            // If the factory returns no pre-action, nothing runs and acquisition still starts.
            if (!HasError && !IsStopped)
            {
                Controller.StartAcquisition();
            }

            return stepResult;
        }

        protected override Owned<ActionBase> GetAction(IInjection injection)
        {
            var result = Factory.GetAction(injection.PreAction);

            if (result != null)
            {
                // ActionError maps this tag to WorkflowTiming.PreAcquiring when it reports an
                // error.
                result.Value.Tag = "PreAcquiring";
            }

            return result;
        }
    }
}
