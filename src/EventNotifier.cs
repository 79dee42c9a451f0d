/*
 * Relays named events and cancellation to subscribers: RaiseEvent forwards a name through
 * EventRaised, and a token given to SetCancellationToken raises CancelRequested once it is
 * cancelled.
 */
using System;
using System.Threading;
using Brimerel.Xcalibur.Service.Contracts.Workflow;

namespace Brimerel.Xcalibur.Service.Workflow
{
    public class EventNotifier : IEventNotifier
    {
        private CancellationToken _cancellationToken;

        public event EventHandler CancelRequested;

        public event EventHandler<string> EventRaised;

        public void RaiseEvent(string eventName)
        {
            EventRaised?.Invoke(this, eventName);
        }

        public void SetCancellationToken(CancellationToken token)
        {
            _cancellationToken = token;
            // If the token is already cancelled, Register runs the callback at once on this
            // thread; otherwise it runs on the thread that cancels.
            token.Register(RaiseCancelRequested);
        }

        private void RaiseCancelRequested()
        {
            CancelRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
