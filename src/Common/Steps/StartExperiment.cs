using Microsoft.Extensions.Logging;
using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts;
using WorkflowCore.Interface;
using WorkflowCore.Models;

namespace Brimerel.Xcalibur.Service.Workflow.Common.Steps
{
    /// <summary>
    /// Start Experiment step.
    /// </summary>
    public class StartExperiment : StepBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StartExperiment" /> class.
        /// </summary>
        /// <param name="globalLogger">The global logger.</param>
        public StartExperiment(IGlobalLogger globalLogger)
            : base(globalLogger)
        {
        }

        /// <inheritdoc />
        public override ExecutionResult Execute(IStepExecutionContext context)
        {
            Logger.LogInformation("Common workflow: Start Experiment called");
            var wfData = (ExperimentWorkflowContextBase)context.Workflow.Data;
            // -1 means no injection has started yet for this experiment. The cast throws if the
            // workflow data is not an ExperimentWorkflowContextBase, so this step only suits
            // experiment workflows.
            wfData.CurrentInjection = -1;
            return ExecutionResult.Next();
        }
    }
}
