/*
 * Priority-queue node that also records an insertion index, settable only from inside its
 * assembly.
 */
namespace Priority_Queue
{
    public class StablePriorityQueueNode : FastPriorityQueueNode
    {
        public long InsertionIndex { get; internal set; }
    }
}
