namespace Brimerel.Xcalibur.Common.Models.Experiment
{
    /// <summary>
    /// One injection of an experiment.
    /// </summary>
    public interface IInjection
    {
        /// <summary>
        /// Gets the injection's id.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Gets the injection's status.
        /// </summary>
        InjectionStatus Status { get; }

        /// <summary>
        /// Gets the name of the acquisition action.
        /// </summary>
        string Action { get; }

        /// <summary>
        /// Gets the name of the pre-acquisition action.
        /// </summary>
        string PreAction { get; }

        /// <summary>
        /// Gets the name of the post-acquisition action.
        /// </summary>
        string PostAction { get; }

        /// <summary>
        /// Gets the name of the raw file, without its extension.
        /// </summary>
        string RawFileNameWithoutExtension { get; }

        /// <summary>
        /// Gets the injection's type.
        /// </summary>
        string Type { get; }
    }
}
