using System;
using System.Collections.Generic;
using System.Collections;

namespace Syvirio.Lib.ForesightClientListener
{
    /// <summary>
    /// Callers wait here in order; every access goes through SyncRoot so enqueue and dequeue never
    /// interleave.
    /// </summary>
    public class ReceiveMsgWaitQueue : System.Collections.Queue
    {

        public ReceiveMsgWaitQueue()
        {
        }
        public void AddToQueue(SimChannelMessageRcv SimRxMsg)
        {
            // Enqueue works on some base class method.
            Object obj = base.SyncRoot;
            System.Threading.Monitor.Enter(obj);
            try
            {
                this.Enqueue(SimRxMsg);
            }
            finally
            {
                System.Threading.Monitor.Exit(obj);
            }
        }

        public SimChannelMessageRcv PullFromQueue()
        {
            // Null means nobody is waiting.
            SimChannelMessageRcv MsgReturnedFromQueue = null;
            Object obj = base.SyncRoot;

            System.Threading.Monitor.Enter(obj);
            try
            {
                // Count is checked under the same lock, so an empty queue gives null instead of
                // throwing.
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
            finally
            {
                System.Threading.Monitor.Exit(obj);
            }
            return MsgReturnedFromQueue;
        }
    }
}
