namespace Brimerel.Xcalibur.Common.Models.Experiment
{
    using System.Collections.Generic;

    /// <summary>
    /// An experiment: the injections that a workflow runs.
    /// </summary>
    public interface IExperiment
    {
        /// <summary>
        /// Gets the experiment's name.
        /// </summary>
        string ExperimentName { get; }

        /// <summary>
        /// Gets the injections, in the order they run.
        /// </summary>
        IList<IInjection> Injections { get; }
    }
}
