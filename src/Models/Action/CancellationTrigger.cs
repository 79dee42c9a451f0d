namespace Brimerel.Xcalibur.Common.Models.Action
{
    using System.Threading;

    /// <summary>
    /// Cancels a running action: at once for a stop, or after a delay for a user error.
    /// </summary>
    public class CancellationTrigger
    {
        /// <summary>
        ///     The source of <see cref="Token" />.
        /// </summary>
        private readonly CancellationTokenSource _source = new CancellationTokenSource();

        /// <summary>
        /// Gets the token that the action watches.
        /// </summary>
        public CancellationToken Token => this._source.Token;

        /// <summary>
        /// Gets a value indicating whether the cancellation is a user error.
        /// </summary>
        public bool IsUserError { get; private set; }

        /// <summary>
        /// Cancels the action now, for a stop.
        /// </summary>
        public void Cancel()
        {
            this._source.Cancel();
        }

        /// <summary>
        /// Marks the cancellation as a user error and cancels the action after the timeout.
        /// </summary>
        /// <param name="timeoutPeriod">The delay in milliseconds.</param>
        public void RaiseUserError(int timeoutPeriod)
        {
            this.IsUserError = true;
            this._source.CancelAfter(timeoutPeriod);
        }
    }
}
