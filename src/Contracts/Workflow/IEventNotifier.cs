namespace Brimerel.Xcalibur.Service.Contracts.Workflow
{
    using System;
    using System.Threading;

    /// <summary>
    /// Relays workflow events and cancel requests.
    /// </summary>
    public interface IEventNotifier
    {
        /// <summary>
        /// Raised when the token given to SetCancellationToken is cancelled.
        /// </summary>
        event EventHandler CancelRequested;

        /// <summary>
        /// Raised with the name of each event that RaiseEvent is given.
        /// </summary>
        event EventHandler<string> EventRaised;

        /// <summary>
        /// Raises EventRaised with the event's name.
        /// </summary>
        /// <param name="eventName">The event's name.</param>
        void RaiseEvent(string eventName);

        /// <summary>
        /// Sets the token whose cancellation raises CancelRequested.
        /// </summary>
        /// <param name="token">The token.</param>
        void SetCancellationToken(CancellationToken token);
    }
}
