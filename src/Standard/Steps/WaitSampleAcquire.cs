/*
 * Wait step that blocks the workflow until the controller fires a notification named
 * SampleAcquire, or until a stop releases it; all of the waiting logic comes from WaitStepBase.
 */
using Microsoft.Extensions.Logging;
using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts;
using Brimerel.Xcalibur.Service.Contracts.Workflow;

namespace Brimerel.Xcalibur.Service.Workflow.Standard.Steps
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class WaitSampleAcquire : WaitStepBase<StandardContext>
    {
        public WaitSampleAcquire(IWorkflowRunHost runHost, IGlobalLogger logger) : base(runHost, logger)
        {
            EventName = "SampleAcquire";
            Logger.LogInformation("Standard workflow: WaitSampleAcquire created.");
        }
    }
}
