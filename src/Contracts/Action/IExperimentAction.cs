namespace Brimerel.Xcalibur.Service.Contracts.Action
{
    using Brimerel.Xcalibur.Service.Contracts.Workflow;

    /// <summary>
    /// An action that works with the run controller.
    /// </summary>
    public interface IExperimentAction
    {
        /// <summary>
        /// Hands the action the run controller.
        /// </summary>
        /// <param name="controller">The <see cref="IWorkflowRunController" /> interface.</param>
        void SetController(IWorkflowRunController controller);
    }
}
