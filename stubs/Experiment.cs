// Stand-in: the experiment that the service loads; plain data.
namespace Stubs
{
    using System.Collections.Generic;

    using Brimerel.Xcalibur.Common.Models.Experiment;

    /// <summary>
    /// An experiment: a name and its injections.
    /// </summary>
    public class Experiment : IExperiment
    {
        /// <inheritdoc />
        public string ExperimentName { get; set; }

        /// <inheritdoc />
        public IList<IInjection> Injections { get; set; } = new List<IInjection>();
    }
}
