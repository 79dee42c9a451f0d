namespace Brimerel.Xcalibur.Service.Workflow.Generic.Actions
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    using Brimerel.Xcalibur.Common.Models;
    using Brimerel.Xcalibur.Common.Models.Action;
    using Brimerel.Xcalibur.Common.Models.Workflow;

    using Microsoft.Extensions.Logging;

    /// <summary>
    /// An example of an Action step.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class Action2 : ActionBase
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="Action2" /> class.
        /// </summary>
        /// <param name="loggerFactory">The <see cref="ILoggerFactory" /> interface.</param>
        public Action2(ILoggerFactory loggerFactory) : base(loggerFactory, "Action2")
        {
        }

        /// <summary>
        ///     The execute method.
        /// </summary>
        /// <param name="actionTarget">An item from the Generic items collection.</param>
        /// <param name="context">The WorkflowContextBase interface.</param>
        /// <param name="cancellationTrigger">The cancellation trigger.</param>
        protected override void Execute(object actionTarget, WorkflowContextBase context, CancellationTrigger cancellationTrigger = null)
        {
            // Items that carry an action name print it, any other object is printed alone.
            if (actionTarget is IActionable workflowItem)
            {
                // Writes to the console, not to the logger supplied to the base class.
                Console.WriteLine($"Item = {actionTarget}, ActionName = {workflowItem.ActionName}");
            }
            else
            {
                Console.WriteLine($"Item = {actionTarget}");
            }
        }
    }
}
