using Fennovan.JalsaVel.DocumentDescription;
using Xunit;

namespace Fennovan.JalsaVel.Tests
{
    /// <summary>
    /// The queue of cloud positions already offered, kept in a book's private data, so the same
    /// position is not offered twice.
    /// </summary>
    public class CloudSyncTimestampTests
    {
        [Fact]
        public void SeenPositionSurvivesTheRecordAndTheOldestIsForgottenAfterFiveMore()
        {
            var queue = new TimestampQueue(null);
            queue.EnqueueTimestamp(1000);

            var reloaded = new TimestampQueue(queue.ToString());
            Assert.True(reloaded.IsTimestrampPresent(1000));

            for (long t = 2000; t <= 6000; t += 1000)
            {
                reloaded.EnqueueTimestamp(t);
            }
            Assert.False(reloaded.IsTimestrampPresent(1000));
            Assert.True(reloaded.IsTimestrampPresent(6000));
        }

        [Fact]
        public void MalformedStoredQueueIsRejected()
        {
            Assert.Throws<System.ArgumentException>(() => new TimestampQueue("1|2|3"));
            Assert.Throws<System.ArgumentException>(() => new TimestampQueue("1|x/0"));
        }
    }
}
