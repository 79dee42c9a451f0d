/*
 * Final step of the standard workflow: it logs, blocks the workflow thread until the controller
 * reports no injection in an active state, then asks the run host to exit this workflow.
 */
using System.Threading;
using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts;
using Brimerel.Xcalibur.Service.Contracts.Workflow;
using Microsoft.Extensions.Logging;
using WorkflowCore.Interface;
using WorkflowCore.Models;

namespace Brimerel.Xcalibur.Service.Workflow.Standard.Steps
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class EndExperiment : StepBody
    {
        private readonly IWorkflowRunHost _runHost;
        private readonly ILogger _logger;

        public EndExperiment(IWorkflowRunHost runHost, IGlobalLogger logger)
        {
            _runHost = runHost;
            _logger = logger.GetLogger();
        }

        public override ExecutionResult Run(IStepExecutionContext context)
        {
            _logger.LogInformation($"Standard Workflow, EndExperiment called : " +
                                   $"Experiment Name = {_runHost.Controller.Experiment.ExperimentName}, Workflow Id = {context.Workflow.Id}");

            // Wait for all injections to complete
            while (_runHost.Controller?.CheckIsInjectionInActiveState() ?? false)
            {
                // Polls every 10 seconds; a null controller ends the loop, since the
                // null-coalescing fallback is false.
                Thread.Sleep(10000);
            }

            // Runs only after the wait, so the workflow is not exited while an injection is still
            // active.
            _runHost.ExitWorkflow(context.Workflow.Id);

            return ExecutionResult.Next();
        }
    }
}
