/*
 * Pairs a received message with an auto-reset event, so one thread can block until another signals
 * that the message arrived, up to a timeout.
 */
using System;
using System.Threading;

namespace Syvirio.Lib.ForesightClientListener
{
    public class SimChannelMessageRcv
    {
        public EventWaitHandle m_WaitEvnt;
        private bool m_WaitOK;
        public MessageBuilder m_RecievedMsg;

        public SimChannelMessageRcv()
        {
            // AutoReset means each signal releases one successful wait and then clears itself.
            m_WaitEvnt = new EventWaitHandle(false, EventResetMode.AutoReset);
        }
        public bool WaitForSimMessage(int TimeoutMS)
        {
            bool TimedOut = false;
            DateTime WaitStartTime = DateTime.Now;

            // Each call waits for its own signal; a signal consumed by an earlier call does not count.
            m_WaitOK = false;
            while (((m_WaitOK == false) ) && (TimedOut==false ))
            {
                try
                {
                    // Waits in 50 ms slices and checks elapsed time between them. With TimeoutMS
                    // of 120, it gives up after the third empty slice, at about 150 ms. A
                    // TimeoutMS of zero still waits one slice.
                    m_WaitOK = m_WaitEvnt.WaitOne(50, false);
                }
                catch (System.Exception)
                {
                    m_WaitOK = false;
                    break;
                }

                if (m_WaitOK == false)
                {
                    DateTime TimeNow = DateTime.Now;
                    double elapsedTime = (TimeNow - WaitStartTime).TotalMilliseconds;

                    if ( elapsedTime>= TimeoutMS)
                    {
                        TimedOut = true;
                    }
                }
            }

            if (TimedOut)
            {
                m_WaitOK = false;
            }
            return m_WaitOK;
        }

    }
}
