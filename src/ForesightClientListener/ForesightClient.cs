/*
 * Connects to a local or remote simulator server over two named pipes, one read and one written.
 * Received messages arrive on a background reader and are queued as typed event objects, and the
 * class sends shot, spin, club-head and connection messages back. ConnectAndStartRead opens both
 * pipes and starts a PipeReader, whose ProgressChanged handler parses each received MessageBuilder
 * with Parser and enqueues the result. Callers then poll GetNextEventData to drain that queue.
 * Connect and disconnect share a busy flag under a static lock, so an overlapping call returns at
 * once instead of running twice, and Disconnect builds fresh pipes so the same instance can
 * connect again.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Security.Principal;
using System.IO;
using System.IO.Pipes;

namespace Syvirio.Lib.ForesightClientListener
{
    public class ForesightClient
    {
         // private data used for reporting connection state
        private bool isConnected;

        /// <summary>
        /// Text reader over clientRxPipe, handed to the PipeReader on each connect; Initialize
        /// replaces it after every Disconnect.
        /// </summary>
        private StreamReader pipeReader;
        /// <summary>
        /// Text writer over clientTxPipe used by SendMessage; Connect turns on AutoFlush so each
        /// Write reaches the pipe at once.
        /// </summary>
        private StreamWriter pipeWriter;

        /// <summary>
        /// Reader object created on each successful connect; it is null before the first connect
        /// and after Disconnect, and that null check is what the busy path of ConnectAndStartRead
        /// reports.
        /// </summary>
        private PipeReader m_PipeReaderThrd;
        /// <summary>
        /// Holds parsed events, or null for unrecognised message IDs, between the ProgressChanged
        /// handler and GetNextEventData; every Enqueue and Dequeue takes its SyncRoot.
        /// </summary>
        private ReceiveMsgWaitQueue m_RcvMsgQue = new ReceiveMsgWaitQueue();

        /// <summary>
        /// True while a ConnectAndStartRead or Disconnect is running; the other call sees it and
        /// returns early instead of waiting.
        /// </summary>
        private bool m_ConnectionTickRunning;       // used for state checking to allow running GC 
        /// <summary>
        /// The lock object is static, so all instances share it, while the busy flag it guards
        /// belongs to each instance.
        /// </summary>
        private static string m_ConTickLock = "Lock";   // used for state checking to allow GC 

        /// <summary>
        /// Counts Connect calls since the last one that connected both pipes; reset to 0 on
        /// success.
        /// </summary>
        private int m_ConnCnt = 0;

        /// <summary>
        /// The client's receive pipe opens the server's pipe named TX and its send pipe opens the
        /// server's RX, so each name is seen from the server side.
        /// </summary>
        private const string RX_PIPE_NAME = "FS_SIM_SERVER_PIPE_TX";
        private const string TX_PIPE_NAME = "FS_SIM_SERVER_PIPE_RX";

        private NamedPipeClientStream clientRxPipe = null;
        private NamedPipeClientStream clientTxPipe = null;

        /// <summary>
        /// Kept so Disconnect can rebuild the pipes against the same server.
        /// </summary>
        private string m_ServerName;


        // default constructor
        public ForesightClient()
        {
            // "." addresses the local machine in NamedPipeClientStream.
            Initialize(".");
        }

        // constructor for specifying server name
        public ForesightClient(string serverName)
        {
            Initialize(serverName);
        }

        /// <summary>
        /// Creates unconnected pipe objects and wraps them in the reader and writer; called by both
        /// constructors and again by Disconnect, because the old streams are closed by then.
        /// </summary>
        private void Initialize(string serverName)
        {
            // initialize the pipes and stream
            m_ServerName = serverName;
            // Impersonation level lets the server act with the client's identity; both pipes are
            // opened InOut although this class only reads the rx pipe and only writes the tx pipe.
            clientRxPipe = new NamedPipeClientStream(serverName, RX_PIPE_NAME, PipeDirection.InOut, PipeOptions.None, TokenImpersonationLevel.Impersonation);
            clientTxPipe = new NamedPipeClientStream(serverName, TX_PIPE_NAME, PipeDirection.InOut, PipeOptions.None, TokenImpersonationLevel.Impersonation);
            pipeReader = new System.IO.StreamReader(clientRxPipe);
            pipeWriter = new System.IO.StreamWriter(clientTxPipe);
        }
       
        /// <summary>
        /// Returns true when both pipes are connected after the call. If already connected, it
        /// returns true without starting another reader. If another connect or disconnect is in
        /// progress, it returns at once with whether a reader object exists, which says nothing
        /// about the pipes. Otherwise it tries each pipe for up to 200 ms and, on success, starts a
        /// fresh PipeReader wired to this instance's handler.
        /// </summary>
        public bool ConnectAndStartRead()
        {
            // Starts as the current state so an already-connected instance returns true without
            // entering the connect branch.
            bool con = isConnected;

            // check a lock variable so when we are in the process of connecting, we don't get a garbage 
            // collect that disposes of the system before we are done
            // we set this to true before we are done, so would have to reset this when found true
            // or else nothing could connect
            lock (m_ConTickLock)
            {
                if (m_ConnectionTickRunning)
                {
                    return m_PipeReaderThrd != null;
                }
                else
                {
                    // record that we are in the process so GC doesn't happen
                    m_ConnectionTickRunning = true;
                }
            }

            // now we resume into normal processing
            if (!isConnected)
            {
                // Connect sets isConnected itself; con only carries its result back to the caller.
                con = Connect(200);

                // connecting to pipe succeeded
                if (isConnected)
                {
                    // instantiate a pipe reader thread but reinit vars each time
                    m_PipeReaderThrd = new PipeReader();
                    // The new reader gets the current pipeReader, which Disconnect replaces, so
                    // each connection reads from its own stream.
                    m_PipeReaderThrd.m_PipeReader = pipeReader;
                    // Every received message reaches PipeReaderThrd_ProgressChanged through this
                    // event; each connect subscribes a new reader object.
                    m_PipeReaderThrd.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.PipeReaderThrd_ProgressChanged);
                    m_PipeReaderThrd.StartReaderThread();

                    // Runs while the busy flag is still set, so a connect or disconnect made
                    // during this half second takes the early-return path.
                    System.Threading.Thread.Sleep(500);
                }
            }

            // Clearing the flag ends the busy period; until it runs, both ConnectAndStartRead and
            // Disconnect return early.
            lock (m_ConTickLock)
            {
                // set global to false so run state ends here
                // safe to play again
                m_ConnectionTickRunning = false;
            }
            return con;             // returns true if connected
        }


        /// <summary>
        /// Returns false without doing anything when a connect or disconnect is in progress.
        /// Otherwise it returns true after closing both pipes, stopping the reader and preparing
        /// new unconnected pipes. It also works when never connected, since the closes and the null
        /// check cover that case.
        /// </summary>
        public bool Disconnect()
        {
            // check a lock variable so when we are in the process of disconnecting, we don't get a garbage 
            // collect that disposes of the system before we are done
            // we set this to true before we are done, so would have to reset this
            lock (m_ConTickLock)
            {
                if (m_ConnectionTickRunning)
                {
                    return false;
                }
                else
                {
                    // record that we are in the process so GC doesn't happen
                    m_ConnectionTickRunning = true;
                }
            }

            // The stream wrappers are closed only when their pipe connected; the pipe itself is
            // closed either way.
            if (clientRxPipe.IsConnected)
            {
                pipeReader.Close();
            }
            clientRxPipe.Close();

            if (clientTxPipe.IsConnected)
            {
                pipeWriter.Close();
            }
            clientTxPipe.Close();
            if (m_PipeReaderThrd != null)
            {
                // Stopped after the pipes are closed, and the reference is dropped so the next
                // connect creates a new reader.
                m_PipeReaderThrd.StopReaderThread();
                m_PipeReaderThrd = null;
            }

            // closed pipes can't connect again, so make new ones for the next ConnectAndStartRead
            isConnected = false;
            Initialize(m_ServerName);

            lock (m_ConTickLock)
            {
                // set global to false so run state ends here
                // safe to return to original state
                m_ConnectionTickRunning = false;
            }

            return true;
        }


        /// <summary>
        /// Returns the oldest queued event, or null when the queue is empty, without blocking, so
        /// callers poll. Null entries left by unrecognised messages are dequeued and skipped: a
        /// queue holding [null, shot] returns the shot in one call.
        /// </summary>
        public ForesightData GetNextEventData()
        {
            ForesightData evData = null;
            object data = null;
            bool loopOver = false;

            // loop while we have msgs in the queue
            while (loopOver == false)
            {
                if (m_RcvMsgQue.Count > 0)
                {
                    // the reader thread enqueues under the same lock
                    lock (m_RcvMsgQue.SyncRoot)
                    {
                        data = m_RcvMsgQue.Dequeue();
                    }

                    // The is test fails for null, so a null entry leaves loopOver false and the
                    // loop takes the next item.
                    if (data is ForesightData)
                    {
                        evData = ((ForesightData)data);
                        loopOver = true;
                    }
                }
                else
                {
                    loopOver = true;
                }
            }

            return evData;
        }



        // send back data to FS_SIM.

        public bool SendShotMessage(ref ShotData shotData)
        {
            // The caller's ShotData gets TotalSpinRpm recomputed from its side and back spin while
            // the message is built.
            return SendMessage(BuildShotMessage(ref shotData));
        }

        public bool SendSpinMessage(ref ShotData shotData)
        {
            // Sends the same fields as SendShotMessage under message ID 101 instead of 100.
            return SendMessage(BuildShotSpinMessage(ref shotData));
        }

        public bool SendHMTMessage(HeadMeasurementData hmtData)
        {
            return SendMessage(BuildHMTMessage(hmtData));
        }

        public bool SendIsConnectedMessage()
        {
            return SendMessage(BuildLMMessage("12345", "5.0.0.0", true));
        }



        /// <summary>
        /// Connects rx, then tx. The &amp;&amp; skips tx after a failed rx, and a pipe that
        /// connected earlier is skipped on the next try, so a half-connected pair finishes on a
        /// later call. Worst case waits about twice timeOutMs.
        /// </summary>
        private bool Connect(int timeOutMs)
        {
            m_ConnCnt++;

            if ( ConnectToPipe(clientRxPipe, timeOutMs) && ConnectToPipe(clientTxPipe, timeOutMs))
            {
                // Without AutoFlush a Write could stay buffered in the StreamWriter instead of
                // reaching the server.
                pipeWriter.AutoFlush = true;
                isConnected = true;
                m_ConnCnt = 0;
            }

            return isConnected;
        }

        /// <summary>
        /// Maps a connect timeout or IO error to false; other exceptions from Connect reach the
        /// caller.
        /// </summary>
        private bool ConnectToPipe(NamedPipeClientStream ClientPipe, int timeOutMs) 
        {
            bool connected = false;

            if (ClientPipe.IsConnected)
            {
                return true;
            }

            try
            {
                ClientPipe.Connect(timeOutMs);
                connected = true;
            }
            catch (TimeoutException)
            {
                connected = false;
            }
            catch (System.IO.IOException)
            {
                connected = false;
            }

            return connected;
        }

        /// <summary>
        /// Runs for every message the reader reports, and e.UserState must be a MessageBuilder or
        /// the cast throws. IDs 203 to 206 are parsed into their event types; any other ID,
        /// including a missing MSGID, enqueues null. An exception from Parser leaves the handler
        /// before anything is enqueued.
        /// </summary>
        private void PipeReaderThrd_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            MessageBuilder RxMsg = (MessageBuilder)e.UserState;

            object data = null;

            string msgId = RxMsg.GetMessageID();

            switch (msgId)
            {

                case MessageDefs.SMI_SHOT_DATA_MSG:
                    data = Parser.ParseShotMessage(RxMsg);
                    break;

                case MessageDefs.SMI_SHOT_IMPACT_DATA_MSG:
                    data = Parser.ParseImpactMessage(RxMsg);
                    break;

                case MessageDefs.SMI_SHOT_SPIN_MSG:
                    data = Parser.ParseSpinData(RxMsg);
                    break;

                case MessageDefs.SMI_HMT_DATA_MSG:
                    data = Parser.ParseHeadMeasurementData(RxMsg);
                    break;

                default:
                    break;
            }

            lock (m_RcvMsgQue.SyncRoot)
            {
                m_RcvMsgQue.Enqueue(data);
            }
        }


        /// <summary>
        /// Returns false only for an empty buffer; true means Write returned, with flushing left to
        /// the AutoFlush that Connect set.
        /// </summary>
        private bool SendMessage(char[] msgBuf)
        {
            if (msgBuf.Length == 0)
                return false;

            pipeWriter.Write(msgBuf);
            return true;
        }

        /// <summary>
        /// Writes MSGID, the shot ID and SIMSHOT=1, then the measured fields, each double with two
        /// decimals in invariant culture: 41.2567 m/s becomes SPEED=41.26. MsSinceContact uses the
        /// default invariant format instead.
        /// </summary>
        private char[] BuildShotRelatedMessage(ref ShotData shotData, string shotDataID)
        {
            MessageBuilder msgBld = new MessageBuilder(new MessagePair(MessageDefs.SMI_MSG_ID_TAG, shotDataID));
            msgBld.AddMessagePair(MessageDefs.SMF_SHOT_ID, shotData.ShotID.ToString());
            msgBld.AddMessagePair(MessageDefs.SMF_SIMULATOR_SHOT, "1");

            msgBld.AddMessagePair(MessageDefs.SMF_AZIMUTH_DEG, shotData.AzimuthDegrees.ToString("f2", CultureInfo.InvariantCulture));
            msgBld.AddMessagePair(MessageDefs.SMF_BACK_SPIN_RPM, shotData.BackSpinRpm.ToString("f2", CultureInfo.InvariantCulture));
            msgBld.AddMessagePair(MessageDefs.SMF_ELEVATION_DEG, shotData.ElevationDegrees.ToString("f2", CultureInfo.InvariantCulture));
            msgBld.AddMessagePair(MessageDefs.SMF_LM_INDEX, shotData.LMIndex.ToString());
            msgBld.AddMessagePair(MessageDefs.SMF_MSEC_SINCE_CONTACT, shotData.MsSinceContact.ToString(CultureInfo.InvariantCulture));
            msgBld.AddMessagePair(MessageDefs.SMF_SIDE_SPIN_RPM, shotData.SideSpinRpm.ToString("f2", CultureInfo.InvariantCulture));
            msgBld.AddMessagePair(MessageDefs.SMF_SPEED_METERS_SEC, shotData.SpeedMetersPerSecond.ToString("f2", CultureInfo.InvariantCulture));
            msgBld.AddMessagePair(MessageDefs.SMF_XSTART_METERS, shotData.XstartMeters.ToString("f2", CultureInfo.InvariantCulture));
            msgBld.AddMessagePair(MessageDefs.SMF_YSTART_METERS, shotData.YstartMeters.ToString("f2", CultureInfo.InvariantCulture));
            msgBld.AddMessagePair(MessageDefs.SMF_ZSTART_METERS, shotData.ZstartMeters.ToString("f2", CultureInfo.InvariantCulture));

            // Overwrites whatever TotalSpinRpm the caller set: side 600 and back 800 give
            // sqrt(360000 + 640000) = 1000, sent as TOTALSPIN_SPIN=1000.00.
            shotData.TotalSpinRpm = Math.Sqrt(Math.Pow(shotData.SideSpinRpm, 2) +
                                              Math.Pow(shotData.BackSpinRpm, 2));
            msgBld.AddMessagePair(MessageDefs.SMF_TOTAL_SPIN_RPM, shotData.TotalSpinRpm.ToString("f2", CultureInfo.InvariantCulture));

            return msgBld.BuildMessage();
        }


        private char[] BuildShotMessage(ref ShotData shotData)
        {
            return BuildShotRelatedMessage(ref shotData, MessageDefs.SMI_SHOT_DATA_ID);
        }


        private char[] BuildShotSpinMessage(ref ShotData shotData)
        {
            return BuildShotRelatedMessage(ref shotData, MessageDefs.SMI_SHOT_SPIN_DATA_ID);
        }


        /// <summary>
        /// Values use the default invariant format, not two decimals, so 95.125 is sent as 95.125,
        /// and HMT is always "2". Fields that Parser left at NOT_AVAILABLE go out as 16777215.
        /// </summary>
        private char[] BuildHMTMessage(HeadMeasurementData hmtData)
        {
            MessageBuilder msgBld = new MessageBuilder(new MessagePair(MessageDefs.SMI_MSG_ID_TAG, MessageDefs.SMI_HMT_DATA_ID));

            msgBld.AddMessagePair(MessageDefs.SMF_SHOT_ID, hmtData.ShotID.ToString());
            msgBld.AddMessagePair(MessageDefs.SMF_LM_INDEX, hmtData.LMIndex.ToString());
            msgBld.AddMessagePair(MessageDefs.SMF_HMT, "2");
            msgBld.AddMessagePair(MessageDefs.SMF_CLUBSPEED_MPH, hmtData.Speed.ToString(CultureInfo.InvariantCulture));
            msgBld.AddMessagePair(MessageDefs.SMF_HPATH_DEG, hmtData.HPath.ToString(CultureInfo.InvariantCulture));
            msgBld.AddMessagePair(MessageDefs.SMF_VPATH_DEG, hmtData.VPath.ToString(CultureInfo.InvariantCulture));
            msgBld.AddMessagePair(MessageDefs.SMF_FACE_DEG, hmtData.FaceAngle.ToString(CultureInfo.InvariantCulture));

            msgBld.AddMessagePair(MessageDefs.SMF_LIE_DEG, hmtData.Lie.ToString(CultureInfo.InvariantCulture));
            msgBld.AddMessagePair(MessageDefs.SMF_LOFT_DEG, hmtData.Loft.ToString(CultureInfo.InvariantCulture));
            msgBld.AddMessagePair(MessageDefs.SMF_HIMPACT_MM, hmtData.HImpact.ToString(CultureInfo.InvariantCulture));
            msgBld.AddMessagePair(MessageDefs.SMF_VIMPACT_MM, hmtData.VImpact.ToString(CultureInfo.InvariantCulture));
            msgBld.AddMessagePair(MessageDefs.SMF_F_AXIS_DEG, hmtData.FAxisDegrees.ToString(CultureInfo.InvariantCulture));
            msgBld.AddMessagePair(MessageDefs.SMF_EFFECTIVE_LOFT_DEG, hmtData.EffectiveLoftDegrees.ToString(CultureInfo.InvariantCulture));
            msgBld.AddMessagePair(MessageDefs.SMF_TOPTOE_X, hmtData.StableTopXMm.ToString(CultureInfo.InvariantCulture));
            msgBld.AddMessagePair(MessageDefs.SMF_TOPTOE_Y, hmtData.StableTopYMm.ToString(CultureInfo.InvariantCulture));
            msgBld.AddMessagePair(MessageDefs.SMF_MIDTOE_X, hmtData.StableMidXMm.ToString(CultureInfo.InvariantCulture));
            msgBld.AddMessagePair(MessageDefs.SMF_MIDTOE_Y, hmtData.StableMidYMm.ToString(CultureInfo.InvariantCulture));
            msgBld.AddMessagePair(MessageDefs.SMF_BOTTOE_X, hmtData.StableBotXMm.ToString(CultureInfo.InvariantCulture));
            msgBld.AddMessagePair(MessageDefs.SMF_BOTTOE_Y, hmtData.StableBotYMm.ToString(CultureInfo.InvariantCulture));
            msgBld.AddMessagePair(MessageDefs.SMF_HEEL_X, hmtData.StableHeelXMm.ToString(CultureInfo.InvariantCulture));
            msgBld.AddMessagePair(MessageDefs.SMF_HEEL_Y, hmtData.StableHeelYMm.ToString(CultureInfo.InvariantCulture));
            msgBld.AddMessagePair(MessageDefs.SMF_CLOSING_RATE_DEGSEC, hmtData.ClosingRateDegSec.ToString(CultureInfo.InvariantCulture));
            msgBld.AddMessagePair(MessageDefs.SMF_SPEED_IMPACT_MPH, hmtData.ClubSpeedAtImpactMPH.ToString(CultureInfo.InvariantCulture));


            return msgBld.BuildMessage();
        }

        private char[] BuildLMMessage(string LMSerialNum, string Version, bool bConnected)
        {
            MessageBuilder msgBld = new MessageBuilder(new MessagePair(MessageDefs.SMI_MSG_ID_TAG, MessageDefs.SMI_LM_EVENT_ID));

            // LM_ID is always "0"; pairs go out in the order they are added here.
            msgBld.AddMessagePair(MessageDefs.SMF_LM_CONNECTED, (bConnected ? "YES" : "NO"));
            msgBld.AddMessagePair(MessageDefs.SMF_LM_ID, "0");
            msgBld.AddMessagePair(MessageDefs.SMF_LM_VERS, Version);
            msgBld.AddMessagePair(MessageDefs.SMF_LM_SERIALNUM, LMSerialNum);

            return msgBld.BuildMessage();
        }
    }
}
