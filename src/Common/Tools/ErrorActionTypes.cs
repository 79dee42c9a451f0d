namespace Brimerel.Xcalibur.Service.Workflow.Common.Tools
{
    /// <summary>
    /// What a run does after an injection stops with an error.
    /// </summary>
    public enum ErrorActionTypes
    {
        /// <summary>Stop and wait to be resumed.</summary>
        Stop,

        /// <summary>End the run.</summary>
        Break,
    }
}
