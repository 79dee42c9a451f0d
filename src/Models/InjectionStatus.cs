namespace Brimerel.Xcalibur.Common.Models
{
    /// <summary>
    /// The state of one injection of an experiment.
    /// </summary>
    public enum InjectionStatus
    {
        /// <summary>Not run yet: the status of a new injection.</summary>
        ToBeAcquired,

        /// <summary>Queued to run next.</summary>
        Queued,

        /// <summary>Running.</summary>
        Running,

        /// <summary>Its pre-acquisition action runs.</summary>
        PreAcquiring,

        /// <summary>The instrument acquires it.</summary>
        Acquiring,

        /// <summary>Its post-acquisition action runs.</summary>
        PostAcquiring,

        /// <summary>Work queued by its post-acquisition action still runs.</summary>
        PostAcquisitionProcessing,

        /// <summary>Done.</summary>
        Complete,

        /// <summary>Stopped by a request.</summary>
        Cancelled,

        /// <summary>Stopped by an error.</summary>
        Error,

        /// <summary>Ended by a stop of the whole workflow.</summary>
        Aborted,

        /// <summary>Passed over.</summary>
        Skipped,

        /// <summary>Not run because the run was terminated.</summary>
        Terminated,
    }
}
