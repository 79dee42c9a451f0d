namespace Brimerel.Xcalibur.Service.Workflow.Standard.Steps
{
    using System.Diagnostics.CodeAnalysis;

    using Brimerel.Xcalibur.Common.Models;
    using Brimerel.Xcalibur.Common.Models.Workflow;
    using Brimerel.Xcalibur.Service.Contracts;
    using Brimerel.Xcalibur.Service.Contracts.Workflow;

    using Microsoft.Extensions.Logging;

    using WorkflowCore.Interface;
    using WorkflowCore.Models;

    /// <summary>
    /// A workflow step that waits for the injection to be complete. "Sample Complete" event will be raised by Acquisition service when the injection has finished 
    /// being acquired.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class WaitSampleComplete : WaitStepBase<StandardContext>
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="WaitSampleComplete" /> class.
        /// </summary>
        /// <param name="runHost">The <see cref="IWorkflowRunHost" /> interface.</param>
        /// <param name="logger">The <see cref="IGlobalLogger" /> interface.</param>
        public WaitSampleComplete(IWorkflowRunHost runHost, IGlobalLogger logger)
            : base(runHost, logger)
        {
            // The base wait ends only when the controller fires a notification with this name;
            // the name must match what the acquisition side raises.
            this.EventName = "SampleComplete";

            this.Logger.LogInformation("Standard workflow: WaitSampleComplete created.");
        }

        /// <summary>
        ///     Execute called when an event has been received.
        /// </summary>
        /// <param name="context">The <see cref="IStepExecutionContext" /> interface.</param>
        /// <returns>The <see cref="ExecutionResult" /> interface.</returns>
        public override ExecutionResult Execute(IStepExecutionContext context)
        {
            // The base call runs first so the wait handling is done before the status is changed.
            var result = base.Execute(context);
            var standardContext = (StandardContext)context.Workflow.Data;

            // Marks the injection complete as soon as the event arrives, independent of any
            // post-acquisition status set later.
            this.Controller.UpdateInjectionStatus(standardContext.CurrentInjection, InjectionStatus.Complete);

            return result;
        }
    }
}
