/*
 * Opening step of the standard workflow: it resets the injection index in the workflow data before
 * the injection loop begins.
 */
using Microsoft.Extensions.Logging;
using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts;
using Brimerel.Xcalibur.Service.Contracts.Workflow;
using WorkflowCore.Interface;
using WorkflowCore.Models;

namespace Brimerel.Xcalibur.Service.Workflow.Standard.Steps
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class StartExperiment : StepBase
    {
        public StartExperiment(IGlobalLogger globalLogger) : base(globalLogger)
        {
        }

        public override ExecutionResult Execute(IStepExecutionContext context)
        {
            Logger.LogInformation("Standard workflow: Start Experiment called");
            var data = (ExperimentWorkflowContextBase)context.Workflow.Data;

            // RunInjection adds one before using the index, so -1 makes the first processed
            // injection number 0.
            data.CurrentInjection = -1; // for the first start/resume of the workflow

            return ExecutionResult.Next();
        }
    }
}
