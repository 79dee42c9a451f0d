namespace Brimerel.Xcalibur.Common.Models.Workflow
{
    /// <summary>
    /// The data of the Standard workflow.
    /// </summary>
    public class StandardContext : ExperimentWorkflowContextBase
    {
    }
}
