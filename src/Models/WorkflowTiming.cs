namespace Brimerel.Xcalibur.Common.Models
{
    /// <summary>
    /// When in the run of an injection something, such as an error, happened.
    /// </summary>
    public enum WorkflowTiming
    {
        /// <summary>No timing.</summary>
        None,

        /// <summary>The timing is not known.</summary>
        Unknown,

        /// <summary>Before the injection started.</summary>
        Early,

        /// <summary>As the injection started.</summary>
        Start,

        /// <summary>During the pre-acquisition action.</summary>
        PreAcquiring,

        /// <summary>During the acquisition.</summary>
        Acquiring,

        /// <summary>During the post-acquisition action.</summary>
        PostAcquiring,
    }
}
