/*
 * Tests MsgListener<T>. Messages passed to AddSendMsg reach every handler on the static SendMsg
 * event for their type. A message with IsReSend set keeps being sent until AddReceiveMsg
 * acknowledges its Id, or until it is dropped. Handlers push message content into static queues,
 * which the tests poll with timeouts.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using EldaRo.Messages;
using Xunit;

namespace EldaRo.Tests
{
    public class PlainMessage : Message
    {
        public PlainMessage(string msg) : base(msg) { }
    }

    public class TrackedMessage : Message
    {
        public TrackedMessage(string msg) : base(msg)
        {
            // Marks the message for resending until it is acknowledged.
            IsReSend = true;
        }
    }

    /// <summary>
    /// The handlers are static per message type, so each case uses its own type. Each listener
    /// keeps three thread-pool threads busy, so the pool is given room for them, and the cases
    /// run alone, as their timing depends on those threads.
    /// </summary>
    [CollectionDefinition("Timed", DisableParallelization = true)]
    public class TimedCollection
    {
    }

    [Collection("Timed")]
    public class MessageTests
    {
        private static readonly ConcurrentQueue<string> Plain = new ConcurrentQueue<string>();
        private static readonly ConcurrentQueue<string> Tracked = new ConcurrentQueue<string>();

        static MessageTests()
        {
            // Gives the pool enough threads that the listeners' busy threads do not delay
            // delivery.
            ThreadPool.SetMinThreads(32, 32);
            // Both handlers must run for one message, and the "second " prefix tells their entries
            // apart.
            MsgListener<PlainMessage>.SendMsg += m => Plain.Enqueue(m.Content);
            MsgListener<PlainMessage>.SendMsg += m => Plain.Enqueue("second " + m.Content);
            MsgListener<TrackedMessage>.SendMsg += m => Tracked.Enqueue(m.Content);
        }

        /// <summary>
        /// Returns false on timeout, so a missing delivery fails the assertion instead of hanging.
        /// </summary>
        private static bool WaitFor(System.Func<bool> condition, int milliseconds)
        {
            return SpinWait.SpinUntil(condition, milliseconds);
        }

        [Fact]
        public void A_queued_message_reaches_the_handler_once()
        {
            var listener = new MsgListener<PlainMessage>(1, 3);

            listener.AddSendMsg(new PlainMessage("hello"));

            Assert.True(WaitFor(() => Plain.Contains("hello") && Plain.Contains("second hello"), 5000));
            // The extra wait shows that a plain message is not sent again.
            Thread.Sleep(1500);
            Assert.Equal(1, Plain.Count(c => c == "hello"));
        }

        [Fact]
        public void A_tracked_message_is_resent_until_acknowledged_or_dropped()
        {
            var listener = new MsgListener<TrackedMessage>(1, 2);
            var acknowledged = new TrackedMessage("acknowledged");
            listener.AddSendMsg(acknowledged);
            listener.AddSendMsg(new TrackedMessage("dropped"));

            Assert.True(WaitFor(() => Tracked.Contains("acknowledged"), 5000));
            listener.AddReceiveMsg(acknowledged.Id);
            Thread.Sleep(1500);
            // The count is taken after the acknowledgement has had time to land. The later wait
            // checks that it does not grow.
            var sentBeforeAcknowledged = Tracked.Count(c => c == "acknowledged");
            Thread.Sleep(3000);

            // Depending on timing, one or two sends happen before the acknowledgement.
            Assert.InRange(sentBeforeAcknowledged, 1, 2);
            Assert.Equal(sentBeforeAcknowledged, Tracked.Count(c => c == "acknowledged"));
            // The unacknowledged message is sent exactly three times and then no more.
            Assert.Equal(3, Tracked.Count(c => c == "dropped"));
        }
    }
}
