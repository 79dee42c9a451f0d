/*
 * First step of each loop pass: it picks the injection to process, marks it Running and logs its
 * details. It receives CurrentInjection as InjectionNumber, and the workflow copies
 * InjectionNumber back into CurrentInjection afterwards.
 */
using Microsoft.Extensions.Logging;
using Brimerel.Xcalibur.Common.Models;
using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts;
using Brimerel.Xcalibur.Service.Contracts.Action;
using Brimerel.Xcalibur.Service.Contracts.Workflow;
using WorkflowCore.Models;

namespace Brimerel.Xcalibur.Service.Workflow.Standard.Steps
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class RunInjection : StepBase
    {
        protected IWorkflowRunController Controller { get; }

        public int InjectionNumber { get; set; }

        public RunInjection(IWorkflowRunHost runHost,IGlobalLogger globalLogger) : base(globalLogger)
        {
            Controller = runHost.Controller;
            // Each construction clears the controller's start-up and shut-down flags.
            Controller.IsStartingUp = false;
            Controller.IsShuttingDown = false;
        }

        public override ExecutionResult Execute(WorkflowCore.Interface.IStepExecutionContext context)
        {
            var data = (ExperimentWorkflowContextBase)context.Workflow.Data;

            if (Controller.WorkflowTerminationRequested)
            {
                // Marking the data terminated makes steps that keep StepBase.Run, such as
                // DoAcquisition, skip their work through CheckTerminated.
                data.IsTerminated = true;
                return ExecutionResult.Next();
            }

            // Leaving InjectionNumber unchanged repeats the stopped injection on this pass, and
            // clearing the flag lets the following pass advance again.
            if (Controller.InjectionStopRequested)
            {
                // preserve current injection in the context data if stop requested, so the workflow can resume from the current injection
                Controller.InjectionStopRequested = false;

                Controller.SetNeedUpdateFileName();
            }
            else
            {
                // Starting from the -1 set by StartExperiment, the first pass moves to injection
                // 0.
                InjectionNumber = InjectionNumber + 1; // just go to next injection step
            }

            Controller.UpdateInjectionStatus(InjectionNumber, InjectionStatus.Running);

            var injection = Controller.Experiment.Injections[InjectionNumber];

            Logger.LogInformation($"Standard workflow: Run Injection ID: {injection.Id}");
            Logger.LogInformation($"Standard workflow: Raw File Name: {injection.RawFileNameWithoutExtension}");
            Logger.LogInformation($"Standard workflow: Injection type: {injection.Type}");

            // Returns the injection number as the step's outcome value.
            return ExecutionResult.Outcome(InjectionNumber);
        }
    }
}
