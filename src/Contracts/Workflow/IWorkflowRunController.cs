namespace Brimerel.Xcalibur.Service.Contracts.Workflow
{
    using System;

    using Brimerel.Xcalibur.Common.Models;
    using Brimerel.Xcalibur.Common.Models.Experiment;
    using Brimerel.Xcalibur.Common.Models.Workflow;

    /// <summary>
    /// Controls the run of one experiment on the instrument.
    /// </summary>
    public interface IWorkflowRunController
    {
        /// <summary>
        /// Raised to stop the current injection; an <see cref="Brimerel.Xcalibur.Common.Models.Experiment.Events.InjectionErrorEventArgs" /> marks an error.
        /// </summary>
        event EventHandler StopInjectionRequested;

        /// <summary>
        /// Raised to stop the whole workflow.
        /// </summary>
        event EventHandler StopWorkflowRequested;

        /// <summary>
        /// Raised with the name of each notification, such as one of <see cref="RunHostEvents" />.
        /// </summary>
        event EventHandler<string> NotificationFired;

        /// <summary>
        /// Gets the experiment that runs.
        /// </summary>
        IExperiment Experiment { get; }

        /// <summary>
        /// Gets the state of the run.
        /// </summary>
        WorkflowRunStatus Status { get; }

        /// <summary>
        /// Gets a value indicating whether the workflow is to end.
        /// </summary>
        bool WorkflowTerminationRequested { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the startup method runs.
        /// </summary>
        bool IsStartingUp { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the shutdown method runs.
        /// </summary>
        bool IsShuttingDown { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the current injection is to stop.
        /// </summary>
        bool InjectionStopRequested { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether an overlap error happened.
        /// </summary>
        bool IsOverlapError { get; set; }

        /// <summary>
        /// Gets or sets whether the instrument acquired during the overlap error; null until known.
        /// </summary>
        bool? IsAcquiringDuringOverlapError { get; set; }

        /// <summary>
        /// Gets or sets when the injection's error happened.
        /// </summary>
        WorkflowTiming InjectionErrorTiming { get; set; }

        /// <summary>
        /// Asks for the raw file of the rerun injection to be renamed.
        /// </summary>
        void SetNeedUpdateFileName();

        /// <summary>
        /// Sets the status of an injection.
        /// </summary>
        /// <param name="injectionIndex">The injection's index.</param>
        /// <param name="status">The status.</param>
        void UpdateInjectionStatus(int injectionIndex, InjectionStatus status);

        /// <summary>
        /// Prepares the acquisition of the current injection.
        /// </summary>
        /// <param name="context">The workflow data.</param>
        void DoAcquisitionPrep(ExperimentWorkflowContextBase context);

        /// <summary>
        /// Starts the acquisition of the current injection.
        /// </summary>
        void StartAcquisition();

        /// <summary>
        /// Tells whether any injection is in an active state.
        /// </summary>
        /// <returns>True while an injection is active.</returns>
        bool CheckIsInjectionInActiveState();

        /// <summary>
        /// Reports an injection's error.
        /// </summary>
        /// <param name="injectionId">The injection's id.</param>
        /// <param name="timing">When the error happened.</param>
        /// <param name="status">The short status text.</param>
        /// <param name="message">The whole message.</param>
        void Error(string injectionId, WorkflowTiming timing, string status, string message);

        /// <summary>
        /// Marks the run complete.
        /// </summary>
        void Complete();

        /// <summary>
        /// Marks the run stopped.
        /// </summary>
        void CompleteStopped();

        /// <summary>
        /// Ends the run, giving the injections not yet run the status.
        /// </summary>
        /// <param name="status">The status.</param>
        void Terminate(InjectionStatus status);

        /// <summary>
        /// Pauses the run.
        /// </summary>
        void Pause();
    }
}
