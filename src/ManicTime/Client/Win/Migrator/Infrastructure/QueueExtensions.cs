/*
 * Lazily dequeues up to count items from a Queue or a ConcurrentQueue. Items leave the queue only
 * as the caller enumerates, so a partly read result removes only what was read.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Infrastructure
{
    public static class QueueExtensions
    {
        // https://stackoverflow.com/questions/10039531/such-thing-as-an-enumerable-queue
        public static IEnumerable<T> DequeueRange<T>(this Queue<T> queue, int count)
        {
            // A count of zero or less yields nothing; with count 5 and 3 items queued, three items
            // are yielded and the loop ends early.
            for (int i = 0; i < count; i++)
            {
                // stop enumeration if queue is empty
                if (queue.Count <= 0)
                {
                    break;
                }
                yield return queue.Dequeue();
            }
        }

        public static IEnumerable<T> DequeueRange<T>(this ConcurrentQueue<T> queue, int count)
        {
            for (int i = 0; i < count; i++)
            {
                // stop enumeration if queue is empty
                if (queue.TryDequeue(out T newQueueItem))
                {
                    yield return newQueueItem;
                }
                else
                {
                    yield break;
                }
            }
        }
    }
}
