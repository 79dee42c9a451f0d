namespace Brimerel.Xcalibur.Service.Workflow.Generic.Steps
{
    using System.Diagnostics.CodeAnalysis;

    using WorkflowCore.Interface;
    using WorkflowCore.Models;

    /// <summary>
    /// A startup step to determine the starting step for the Generic workflow.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class StartExperiment : StepBody
    {
        /// <summary>
        ///     The StartExperiment <c>Run</c> method.
        /// </summary>
        /// <param name="context">The <see cref="IStepExecutionContext" /> interface.</param>
        /// <returns>The <see cref="ExecutionResult" />.</returns>
        public override ExecutionResult Run(IStepExecutionContext context)
        {
            // Does no work; it only gives the workflow a first step to attach the error handling
            // and loop to.
            return ExecutionResult.Next();
        }
    }
}
