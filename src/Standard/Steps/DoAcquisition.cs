using System;
using Brimerel.Xcalibur.Common.Models;
using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts;
using Brimerel.Xcalibur.Service.Contracts.Action;
using Brimerel.Xcalibur.Service.Contracts.Workflow;
using WorkflowCore.Interface;
using WorkflowCore.Models;

namespace Brimerel.Xcalibur.Service.Workflow.Standard.Steps
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class DoAcquisition : ActionStepBase
    {
        protected IWorkflowRunController Controller { get; }

        public int InjectionNumber { get; set; }

        public override ExecutionResult Execute(IStepExecutionContext context)
        {
            var data = (StandardContext)context.Workflow.Data;

            // The last injection pauses the workflow so the loop does not hurry into EndExperiment
            // while acquisition is still running.
            Console.WriteLine($"Processed {InjectionNumber}");

            //If this is the last injection, pause the workflow
            //Otherwise the workflow will quickly progress into
            //EndExperiment and get stuck in a loop while the current
            //injection finishes acq
            if (InjectionNumber == data.InjectionCount - 1)
            {
                Controller.Pause();
            }

            Controller.UpdateInjectionStatus(data.CurrentInjection, InjectionStatus.Acquiring);

            return ExecutionResult.Next();
        }

        public DoAcquisition(IWorkflowRunHost runHost, IActionFactory factory, IGlobalLogger logger) : base(factory, logger)
        {
            Controller = runHost.Controller;
        }
    }
}
