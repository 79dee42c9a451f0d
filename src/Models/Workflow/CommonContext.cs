namespace Brimerel.Xcalibur.Common.Models.Workflow
{
    /// <summary>
    /// The data of the Common workflow.
    /// </summary>
    public class CommonContext : ExperimentWorkflowContextBase
    {
        /// <summary>
        /// Gets or sets a value indicating whether a startup method runs before the injections.
        /// </summary>
        public bool HasStartupMethod { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a shutdown method runs after the injections.
        /// </summary>
        public bool HasShutdownMethod { get; set; }
    }
}
