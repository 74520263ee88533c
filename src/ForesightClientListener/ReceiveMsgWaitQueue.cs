/*
 * Holds received simulator messages in first-in, first-out order. Both adding and removing take
 * the queue's SyncRoot lock, so producer and consumer threads can share one instance.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Syvirio.Lib.ForesightClientListener
{
    public class ReceiveMsgWaitQueue : System.Collections.Queue
    {

        public ReceiveMsgWaitQueue()
        {
        }
        public void AddToQueue(SimChannelMessageRcv SimRxMsg)
        {
            // Enqueue works on some base class method.
            lock (SyncRoot)
            {
                this.Enqueue(SimRxMsg);
            }
        }

        public SimChannelMessageRcv PullFromQueue()
        {
            SimChannelMessageRcv MsgReturnedFromQueue = null;

            lock (SyncRoot)
            {
                // Count is checked inside the same lock as Dequeue, so an empty queue returns null
                // instead of throwing.
                if (Count > 0)
                {
                    try
                    {
                        MsgReturnedFromQueue = (SimChannelMessageRcv)Dequeue();
                    }
                    catch (Exception)
                    {
                        // do nothing
                    }
                }
            }
            return MsgReturnedFromQueue;
        }
    }
}
