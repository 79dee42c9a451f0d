namespace Brimerel.Xcalibur.Service.Workflow.Generic
{
    using System.Diagnostics.CodeAnalysis;

    using Brimerel.Xcalibur.Common.Models.Workflow;
    using Brimerel.Xcalibur.Service.Workflow.Generic.Steps;

    using WorkflowCore.Interface;
    using WorkflowCore.Models;

    /// <summary>
    /// A workflow to perform generic work. Calls GenericStep to determie the next action to perform.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class GenericWorkflow : IWorkflow<GenericContext>
    {
        /// <summary>
        ///     Gets the Id value.
        /// </summary>
        public string Id => "GenericWorkflow";

        /// <summary>
        ///     Gets the Version value.
        /// </summary>
        public int Version => 1;

        /// <summary>
        ///     Sets up the workflow.
        /// </summary>
        /// <param name="builder">The <see cref="IWorkflowBuilder{TData}" /> interface.</param>
        public void Build(IWorkflowBuilder<GenericContext> builder)
        {
            // Errors suspend the workflow rather than terminate it, so a failed item leaves the
            // instance resumable.
            builder
                .StartWith<StartExperiment>()
                .OnError(WorkflowErrorHandling.Suspend)
                .While(data => data.CurrentIndex < data.Items.Count)
                .Do(x => x
                    .StartWith<GenericStep>()
                    .Input(step => step.ItemIndex, data => data.CurrentIndex)
                    .Output(data => data.CurrentIndex, step => step.ItemIndex));
        }
    }
}
