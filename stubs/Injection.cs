// Stand-in: an injection of the experiment that the service loads; plain data.
namespace Stubs
{
    using Brimerel.Xcalibur.Common.Models;
    using Brimerel.Xcalibur.Common.Models.Experiment;

    /// <summary>
    /// One injection of an experiment.
    /// </summary>
    public class Injection : IInjection
    {
        /// <inheritdoc />
        public string Id { get; set; }

        /// <inheritdoc />
        public InjectionStatus Status { get; set; }

        /// <inheritdoc />
        public string Action { get; set; }

        /// <inheritdoc />
        public string PreAction { get; set; }

        /// <inheritdoc />
        public string PostAction { get; set; }

        /// <inheritdoc />
        public string RawFileNameWithoutExtension { get; set; }

        /// <inheritdoc />
        public string Type { get; set; }

        /// <inheritdoc />
        public override string ToString() => $"Injection {this.Id}";
    }
}
