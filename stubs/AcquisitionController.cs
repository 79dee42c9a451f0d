// Stand-in: the instrument's acquisition queue, which runs the startup and shutdown methods.
namespace Stubs
{
    using Brimerel.Xcalibur.Service.Contracts.Acquisition;
    using Brimerel.Xcalibur.Service.Contracts.Workflow;

    /// <summary>
    /// The acquisition queue: resumed during a startup or shutdown, it runs that instrument method.
    /// </summary>
    public class AcquisitionController : IAcquisitionController
    {
        /// <summary>
        ///     The controller of the run.
        /// </summary>
        private readonly RunController _controller;

        /// <summary>
        ///     Initializes a new instance of the <see cref="AcquisitionController" /> class.
        /// </summary>
        /// <param name="controller">The run's controller.</param>
        public AcquisitionController(RunController controller)
        {
            this._controller = controller;
        }

        /// <inheritdoc />
        public void Resume(bool isUserRequest)
        {
            this._controller.Record("Acquisition queue resumed");
            if (this._controller.IsStartingUp || this._controller.IsShuttingDown)
            {
                this._controller.Report(RunHostEvents.RunInstrumentMethodStart, RunHostEvents.RunInstrumentMethodComplete);
            }
        }

        /// <inheritdoc />
        public void Pause()
        {
            this._controller.Record("Acquisition queue paused");
        }
    }
}
