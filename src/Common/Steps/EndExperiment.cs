namespace Brimerel.Xcalibur.Service.Workflow.Common.Steps
{
    using System.Threading;

    using Brimerel.Xcalibur.Service.Contracts;
    using Brimerel.Xcalibur.Service.Contracts.Workflow;

    using Microsoft.Extensions.Logging;

    using WorkflowCore.Interface;
    using WorkflowCore.Models;

    /// <summary>
    /// A workflow step to end an experiment.
    /// </summary>
    public class EndExperiment : StepBody
    {
        /// <summary>
        ///     The reference to the run host.
        /// </summary>
        private readonly IWorkflowRunHost _runHost;

        /// <summary>
        ///     The reference to the <see cref="ILogger" /> interface.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        ///     Initializes a new instance of the <see cref="EndExperiment" /> class.
        /// </summary>
        /// <param name="runHost">The <see cref="IWorkflowRunHost" /> interface.</param>
        /// <param name="logger">The <see cref="IGlobalLogger" /> interface.</param>
        public EndExperiment(IWorkflowRunHost runHost, IGlobalLogger logger)
        {
            this._runHost = runHost;
            this._logger = logger.GetLogger();
        }

        /// <summary>
        ///     The <c>Run</c> method for <see cref="EndExperiment" />.
        /// </summary>
        /// <param name="context">The <see cref="IStepExecutionContext" /> interface.</param>
        /// <returns>The <see cref="ExecutionResult" /> interface.</returns>
        public override ExecutionResult Run(IStepExecutionContext context)
        {
            // Logs the experiment name with the workflow id so the end of each run can be matched
            // in the log.
            this._logger.LogInformation($"EndExperiment called : Experiment Name = {this._runHost.Controller.Experiment.ExperimentName}, Workflow Id = {context.Workflow.Id}");

            // Stop the workflow until the startup/shutdown has completed.
            while (this._runHost.Controller.CheckIsInjectionInActiveState())
            {
                // Polls every 10 seconds until no injection is in an active state; this blocks the
                // worker thread for the whole wait.
                Thread.Sleep(10000);
            }

            // The host is told to exit only after every injection has left its active state.
            this._runHost.ExitWorkflow(context.Workflow.Id);

            return ExecutionResult.Next();
        }
    }
}
