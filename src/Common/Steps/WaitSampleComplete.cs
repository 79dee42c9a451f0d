using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts;
using Brimerel.Xcalibur.Service.Contracts.Workflow;

namespace Brimerel.Xcalibur.Service.Workflow.Common.Steps
{
    /// <summary>
    /// Wait for sample completion
    /// </summary>
    public class WaitSampleComplete : WaitStepBase<CommonContext>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WaitSampleComplete" /> class.
        /// </summary>
        /// <param name="runHost">The run host.</param>
        /// <param name="logger">The logger.</param>
        public WaitSampleComplete(
            IWorkflowRunHost runHost,
            IGlobalLogger logger)
            : base(runHost, logger)
        {
            // This event name is what the base wait step listens for. It must match the name the
            // run host raises, or the step will never complete.
            EventName = "SampleComplete";
        }
    }
}
