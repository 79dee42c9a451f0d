namespace Brimerel.Xcalibur.Service.Workflow.Generic.Steps
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    using Brimerel.Xcalibur.Common.Models.Action;
    using Brimerel.Xcalibur.Common.Models.Workflow;
    using Brimerel.Xcalibur.Service.Contracts;
    using Brimerel.Xcalibur.Service.Contracts.Action;

    using Microsoft.Extensions.Logging;

    using WorkflowCore.Interface;
    using WorkflowCore.Models;

    /// <summary>
    /// A Generic step to handle the worknflow control and to call ActionRunner for action workflow steps.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class GenericStep : ActionStepBase
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="GenericStep" /> class.
        /// </summary>
        /// <param name="factory">The <see cref="IActionFactory" /> interface.</param>
        /// <param name="logger">The <see cref="IGlobalLogger" /> interface.</param>
        public GenericStep(IActionFactory factory, IGlobalLogger logger) : base(factory, logger)
        {
        }

        /// <summary>
        /// Gets or sets the ItemIndex value.
        /// </summary>
        public int ItemIndex { get; set; }

        /// <summary>
        ///     The <c>Execute</c> method for the <see cref="GenericStep" />.
        /// </summary>
        /// <param name="context">The <see cref="IStepExecutionContext" /> interface.</param>
        /// <returns>The <see cref="ExecutionResult" />.</returns>
        public override ExecutionResult Execute(IStepExecutionContext context)
        {
            // The index is incremented before the item is read, but the item is taken from
            // CurrentIndex, so the item read is still the one at the pre-increment value.
            ItemIndex++;

            var genericContext = (GenericContext)context.Workflow.Data;
            // Throws if CurrentIndex is out of range; the While condition guarantees it is below
            // Items.Count.
            var currentItem = genericContext.Items[genericContext.CurrentIndex];

            if (currentItem is IActionable actionable)
            {
                // The factory may return null for an unknown name, in which case the item is
                // skipped silently.
                var action = Factory.GetAction(actionable.ActionName);

                action?.Value.Run(actionable, genericContext);
                // The action is owned by this step, so it is disposed right after running to
                // release its lifetime scope.
                action?.Dispose();
            }
            else
            {
                Console.WriteLine($"Processed {currentItem}, no acion");
            }

            // The outcome carries the next index; for example, processing item 2 returns 3.
            return ExecutionResult.Outcome(ItemIndex);
        }
    }
}
