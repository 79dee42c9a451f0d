/*
 * Checks in one test that EventNotifier hands each raised name to EventRaised and raises
 * CancelRequested when its token is cancelled.
 */
namespace Brimerel.Xcalibur.Service.Workflow.Tests
{
    using System.Collections.Generic;
    using System.Threading;

    using Xunit;

    /// <summary>
    /// EventNotifier's job: relaying events and turning a cancelled token into CancelRequested.
    /// </summary>
    public class EventNotifierTests
    {
        [Fact]
        public void RaiseEventReachesEventRaisedAndCancellationRaisesCancelRequested()
        {
            var notifier = new EventNotifier();
            var raised = new List<string>();
            var cancels = 0;
            notifier.EventRaised += (sender, name) => raised.Add(name);
            notifier.CancelRequested += (sender, args) => cancels++;

            notifier.RaiseEvent("SampleAcquire");
            Assert.Equal(new[] { "SampleAcquire" }, raised);

            using var source = new CancellationTokenSource();
            notifier.SetCancellationToken(source.Token);
            // Setting a live token raises nothing until Cancel is called.
            Assert.Equal(0, cancels);
            source.Cancel();
            Assert.Equal(1, cancels);

            // A token made already cancelled raises CancelRequested during SetCancellationToken
            // itself, so the count reaches 2 with no Cancel call.
            notifier.SetCancellationToken(new CancellationToken(true));
            Assert.Equal(2, cancels);
        }
    }
}
