namespace Brimerel.Xcalibur.Common.Models.Experiment.Events
{
    using System;

    /// <summary>
    /// The data of a request to stop an injection because of an error.
    /// </summary>
    public class InjectionErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets when the error happened.
        /// </summary>
        public WorkflowTiming ErrorSource { get; set; }
    }
}
