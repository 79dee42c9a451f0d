/*
 * Base for the workflow's steps: Run skips the step when the workflow data is a
 * WorkflowContextBase with IsTerminated set, and otherwise calls the subclass's Execute.
 */
using Microsoft.Extensions.Logging;
using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts;
using WorkflowCore.Interface;
using WorkflowCore.Models;

namespace Brimerel.Xcalibur.Service.Workflow
{
    public abstract class StepBase : StepBody
    {
        public abstract ExecutionResult Execute(IStepExecutionContext context);

        protected ILogger Logger { get; }

        public StepBase(IGlobalLogger logger)
        {
            Logger = logger.GetLogger();
        }

        public override ExecutionResult Run(IStepExecutionContext context)
        {
            if (CheckTerminated(context))
            {
                // A skipped step still returns Next, so the workflow moves on rather than stopping
                // here.
                return ExecutionResult.Next();
            }

            return Execute(context);
        }

        protected bool CheckTerminated(IStepExecutionContext context)
        {
            // Data of any other type is never treated as terminated, so the step runs.
            if (context.Workflow.Data is WorkflowContextBase workflowContext)
            {
                return workflowContext.IsTerminated;
            }

            return false;
        }
    }
}
