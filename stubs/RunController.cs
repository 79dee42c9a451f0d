// Stand-in: the service's run controller and the instrument it drives, for one experiment.
namespace Stubs
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;

    using Brimerel.Xcalibur.Common.Models;
    using Brimerel.Xcalibur.Common.Models.Experiment;
    using Brimerel.Xcalibur.Common.Models.Experiment.Events;
    using Brimerel.Xcalibur.Common.Models.Workflow;
    using Brimerel.Xcalibur.Service.Contracts.Workflow;

    /// <summary>
    /// The run of one experiment. Every call is printed and kept in <see cref="Lines" />. A
    /// notification or a stop is raised once a step listens, after a short pause, so that the
    /// step is waiting by then; a notification still pending when a stop comes is dropped. The stop
    /// for an action's error is raised at once, to the step that reports it.
    /// </summary>
    public class RunController : IWorkflowRunController
    {
        /// <summary>The injection states in which an injection is active.</summary>
        private static readonly InjectionStatus[] ActiveStates =
        {
            InjectionStatus.Queued, InjectionStatus.Running, InjectionStatus.PreAcquiring,
            InjectionStatus.Acquiring, InjectionStatus.PostAcquiring, InjectionStatus.PostAcquisitionProcessing,
        };

        /// <summary>How long a notification or stop waits for a step to listen.</summary>
        private static readonly TimeSpan ListenTimeout = TimeSpan.FromMinutes(1);

        /// <summary>Guards the lines.</summary>
        private readonly object _lock = new object();

        /// <summary>Makes the check for a stop and the raising of a notification one step.</summary>
        private readonly object _raiseLock = new object();

        /// <summary>The lines kept so far.</summary>
        private readonly List<string> _lines = new List<string>();

        /// <summary>The number of stops so far.</summary>
        private int _stops;

        /// <summary>Whether the raw file of the rerun injection is to be renamed.</summary>
        private bool _needUpdateFileName;

        /// <summary>The index of the injection the workflow works on.</summary>
        private int _currentInjection;

        /// <summary>
        ///     Initializes a new instance of the <see cref="RunController" /> class.
        /// </summary>
        /// <param name="experiment">The experiment that runs.</param>
        public RunController(Experiment experiment)
        {
            this.Experiment = experiment;
        }

        /// <inheritdoc />
        public event EventHandler StopInjectionRequested;

        /// <inheritdoc />
        public event EventHandler StopWorkflowRequested;

        /// <inheritdoc />
        public event EventHandler<string> NotificationFired;

        /// <inheritdoc />
        public IExperiment Experiment { get; }

        /// <inheritdoc />
        public WorkflowRunStatus Status { get; private set; }

        /// <inheritdoc />
        public bool WorkflowTerminationRequested { get; private set; }

        /// <inheritdoc />
        public bool IsStartingUp { get; set; }

        /// <inheritdoc />
        public bool IsShuttingDown { get; set; }

        /// <inheritdoc />
        public bool InjectionStopRequested { get; set; }

        /// <inheritdoc />
        public bool IsOverlapError { get; set; }

        /// <inheritdoc />
        public bool? IsAcquiringDuringOverlapError { get; set; }

        /// <inheritdoc />
        public WorkflowTiming InjectionErrorTiming { get; set; }

        /// <summary>
        /// Gets the lines kept so far, in order.
        /// </summary>
        public IReadOnlyList<string> Lines
        {
            get
            {
                lock (this._lock)
                {
                    return this._lines.ToList();
                }
            }
        }

        /// <summary>
        /// Waits until the line is kept.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <param name="timeout">How long to wait at most.</param>
        /// <returns>True once the line is kept; false after the timeout.</returns>
        public bool WaitForLine(string line, TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            lock (this._lock)
            {
                while (!this._lines.Contains(line))
                {
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        return false;
                    }

                    Monitor.Wait(this._lock, left);
                }

                return true;
            }
        }

        /// <inheritdoc />
        public void SetNeedUpdateFileName()
        {
            this._needUpdateFileName = true;
            this.Record("SetNeedUpdateFileName");
        }

        /// <inheritdoc />
        public void UpdateInjectionStatus(int injectionIndex, InjectionStatus status)
        {
            ((Injection)this.Experiment.Injections[injectionIndex]).Status = status;
            this._currentInjection = injectionIndex;
            this.Record($"Injection {injectionIndex}: {status}");
        }

        /// <inheritdoc />
        public void DoAcquisitionPrep(ExperimentWorkflowContextBase context)
        {
            var injection = (Injection)this.Experiment.Injections[context.CurrentInjection];
            if (this._needUpdateFileName)
            {
                var sequence = Regex.Match(injection.RawFileNameWithoutExtension, @"^(.*)_(\d+)$");
                injection.RawFileNameWithoutExtension = sequence.Success
                    ? $"{sequence.Groups[1].Value}_{int.Parse(sequence.Groups[2].Value) + 1}"
                    : injection.RawFileNameWithoutExtension + "_1";
                this._needUpdateFileName = false;
            }

            this.Record($"DoAcquisitionPrep: injection {context.CurrentInjection}, raw file {injection.RawFileNameWithoutExtension}");
        }

        /// <inheritdoc />
        public void StartAcquisition()
        {
            this.Record($"StartAcquisition: injection {this._currentInjection}");
            this.Report("SampleAcquire", "SampleComplete");
        }

        /// <inheritdoc />
        public bool CheckIsInjectionInActiveState()
        {
            return this.Experiment.Injections.Any(injection => ActiveStates.Contains(injection.Status));
        }

        /// <inheritdoc />
        public void Error(string injectionId, WorkflowTiming timing, string status, string message)
        {
            this.Record($"Error: {injectionId} | {timing} | {status} | {message}");
            this.InjectionErrorTiming = timing;
            this.CountStop();
            this.StopInjectionRequested?.Invoke(this, new InjectionErrorEventArgs { ErrorSource = timing });
        }

        /// <inheritdoc />
        public void Complete()
        {
            this.Status = WorkflowRunStatus.RunCompleted;
            this.Record("Complete");
        }

        /// <inheritdoc />
        public void CompleteStopped()
        {
            this.Status = WorkflowRunStatus.Stopped;
            this.Record("CompleteStopped");
        }

        /// <inheritdoc />
        public void Terminate(InjectionStatus status)
        {
            this.WorkflowTerminationRequested = true;
            foreach (Injection injection in this.Experiment.Injections)
            {
                if (injection.Status == InjectionStatus.ToBeAcquired || injection.Status == InjectionStatus.Queued)
                {
                    injection.Status = status;
                }
            }

            this.Record($"Terminate: {status}");
        }

        /// <inheritdoc />
        public void Pause()
        {
            this.Status = WorkflowRunStatus.Paused;
            this.Record("Pause");
        }

        /// <summary>
        /// The client's command to stop the current injection.
        /// </summary>
        /// <param name="args">The stop's data; an <see cref="InjectionErrorEventArgs" /> stops it with an error.</param>
        public void StopInjection(EventArgs args = null)
        {
            this.Record("StopInjection");
            this.CountStop();
            this.RaiseLater(() => this.StopInjectionRequested, () => this.StopInjectionRequested?.Invoke(this, args ?? EventArgs.Empty));
        }

        /// <summary>
        /// The client's command to stop the whole workflow. Once a step listens, the termination is
        /// requested, the active injections are aborted and StopWorkflowRequested is raised.
        /// </summary>
        public void StopWorkflow()
        {
            this.Record("StopWorkflow");
            this.CountStop();
            this.RaiseLater(
                () => this.StopWorkflowRequested,
                () =>
                {
                    this.WorkflowTerminationRequested = true;
                    foreach (Injection injection in this.Experiment.Injections.Where(injection => ActiveStates.Contains(injection.Status)))
                    {
                        injection.Status = InjectionStatus.Aborted;
                    }

                    this.StopWorkflowRequested?.Invoke(this, EventArgs.Empty);
                });
        }

        /// <summary>
        /// The client's command to resume a stopped run.
        /// </summary>
        public void Resume()
        {
            this.Status = WorkflowRunStatus.Running;
            this.Record("Resume");
            this.RaiseLater(() => this.NotificationFired, () => this.Notify(RunHostEvents.WorkflowResumed));
        }

        /// <summary>
        /// The instrument reports a notification now: raises NotificationFired on the calling thread.
        /// </summary>
        /// <param name="name">The notification's name.</param>
        public void Notify(string name)
        {
            this.Record($"Notification: {name}");
            this.NotificationFired?.Invoke(this, name);
        }

        /// <summary>
        /// Prints a line and keeps it.
        /// </summary>
        /// <param name="line">The line.</param>
        internal void Record(string line)
        {
            lock (this._lock)
            {
                this._lines.Add(line);
                Monitor.PulseAll(this._lock);
            }

            Console.WriteLine(line);
        }

        /// <summary>
        /// The instrument reports the notifications in order; a stop drops those still pending.
        /// </summary>
        /// <param name="names">The notifications' names.</param>
        internal void Report(params string[] names)
        {
            var stops = this._stops;
            Task.Factory.StartNew(
                () =>
                {
                    foreach (var name in names)
                    {
                        if (!this.RaiseWhenListened(() => this.NotificationFired, () => this.Notify(name), stops))
                        {
                            this.Record($"Dropped: {name}");
                            return;
                        }
                    }
                },
                TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Counts a stop, so that the notifications still pending are dropped.
        /// </summary>
        private void CountStop()
        {
            lock (this._raiseLock)
            {
                this._stops++;
            }
        }

        /// <summary>
        /// Raises an event on another thread once a step listens.
        /// </summary>
        /// <param name="listeners">Reads the event's handlers.</param>
        /// <param name="raise">Raises the event.</param>
        private void RaiseLater(Func<Delegate> listeners, Action raise)
        {
            Task.Factory.StartNew(() => this.RaiseWhenListened(listeners, raise, null), TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Waits for a step to listen, pauses, and raises the event if a step still listens.
        /// </summary>
        /// <param name="listeners">Reads the event's handlers.</param>
        /// <param name="raise">Raises the event.</param>
        /// <param name="stops">The number of stops when the event was reported; null where a stop does not drop it.</param>
        /// <returns>True once raised; false when dropped or no step listened in time.</returns>
        private bool RaiseWhenListened(Func<Delegate> listeners, Action raise, int? stops)
        {
            var deadline = DateTime.UtcNow + ListenTimeout;
            while (DateTime.UtcNow < deadline && (!stops.HasValue || stops == this._stops))
            {
                if (listeners() == null)
                {
                    Thread.Sleep(20);
                    continue;
                }

                Thread.Sleep(200);
                lock (this._raiseLock)
                {
                    if (stops.HasValue && stops != this._stops)
                    {
                        return false;
                    }

                    if (listeners() != null)
                    {
                        raise();
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
