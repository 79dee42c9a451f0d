namespace Brimerel.Xcalibur.Service.Contracts.Workflow
{
    /// <summary>
    /// The names of the notifications that the run controller fires.
    /// </summary>
    public static class RunHostEvents
    {
        /// <summary>An instrument method, such as a startup or shutdown method, started.</summary>
        public const string RunInstrumentMethodStart = "RunInstrumentMethodStart";

        /// <summary>An instrument method, such as a startup or shutdown method, completed.</summary>
        public const string RunInstrumentMethodComplete = "RunInstrumentMethodComplete";

        /// <summary>The workflow was resumed after a stop.</summary>
        public const string WorkflowResumed = "WorkflowResumed";
    }
}
