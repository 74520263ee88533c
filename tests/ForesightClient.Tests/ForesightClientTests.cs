/*
 * Tests ForesightClient against a live FsSimStandIn process, plus the message parser, pipe reader
 * and wait primitives on their own. The connection tests open an FsSimStandIn in a using block and
 * call ConnectAndStartRead before anything else. They then poll events or send messages, and check
 * the process output with WaitForLine. Disconnect comes last, and the using block disposes the
 * process. The remaining tests build MessageBuilder, PipeReader, ReceiveMsgWaitQueue and
 * SimChannelMessageRcv directly and need no process.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Syvirio.Lib.ForesightClientListener;
using Xunit;

namespace Syvirio.Tests
{
    public class ForesightClientTests
    {
        /// <summary>
        /// Polls GetNextEventData until it has the expected count or ten seconds pass, so a missing
        /// event returns a short list that the caller's count assertion catches, instead of hanging
        /// the run.
        /// </summary>
        private static List<ForesightData> ReadEvents(ForesightClient client, int expected)
        {
            List<ForesightData> events = new List<ForesightData>();
            DateTime end = DateTime.Now.AddSeconds(10);
            while (events.Count < expected && DateTime.Now < end)
            {
                ForesightData data = client.GetNextEventData();
                if (data != null)
                {
                    events.Add(data);
                }
                else
                {
                    // A null result means nothing is queued yet; the short sleep keeps the loop
                    // from spinning while the reader thread catches up.
                    Thread.Sleep(20);
                }
            }
            return events;
        }

        [Fact]
        public void ConnectAndDisconnect_WithTheSimulator()
        {
            using (FsSimStandIn sim = new FsSimStandIn())
            {
                ForesightClient client = new ForesightClient();
                Assert.True(client.ConnectAndStartRead());
                Assert.True(sim.WaitForLine("client connected"));
                // The process is expected to exit within ten seconds once the client disconnects,
                // so a disconnect that leaves the connection open fails here.
                Assert.True(client.Disconnect());
                Assert.True(sim.HasExited(10000));
            }
        }

        [Fact]
        public void ConnectAndStartRead_AfterDisconnectConnectsAgain()
        {
            // The same client is reused across two FsSimStandIn instances, so a disconnect must
            // leave it ready for a fresh ConnectAndStartRead.
            ForesightClient client = new ForesightClient();
            using (FsSimStandIn sim = new FsSimStandIn())
            {
                Assert.True(client.ConnectAndStartRead());
                Assert.True(client.Disconnect());
                Assert.True(sim.HasExited(10000));
            }
            using (FsSimStandIn sim = new FsSimStandIn())
            {
                Assert.True(client.ConnectAndStartRead());
                Assert.True(sim.WaitForLine("client connected"));
                Assert.True(client.Disconnect());
            }
        }

        [Fact]
        public void ConnectAndStartRead_IsFalseWithNoSimulator()
        {
            // No FsSimStandIn is started here, so there is nothing to connect to and the call must
            // report false rather than throw.
            Assert.False(new ForesightClient().ConnectAndStartRead());
        }

        [Fact]
        public void GetNextEventData_ReturnsEachMessageTheSimulatorSends()
        {
            using (FsSimStandIn sim = new FsSimStandIn())
            {
                ForesightClient client = new ForesightClient();
                Assert.True(client.ConnectAndStartRead());
                List<ForesightData> events = ReadEvents(client, 4);
                // Waiting for the process to log its last send, then pausing 200 ms, gives any
                // extra message time to arrive. The null that follows therefore proves exactly
                // four events were produced.
                Assert.True(sim.WaitForLine("sent MSGID=206"));
                Thread.Sleep(200);
                Assert.Null(client.GetNextEventData());
                // Disconnect runs before the value checks, so a failed assertion below still
                // leaves the client disconnected.
                client.Disconnect();

                Assert.Equal(4, events.Count);
                // Events must come back in the order the process sent them; each index is cast to
                // its expected type, and a mismatch fails the test.
                ShotData shot = Assert.IsType<ShotData>(events[0]);
                Assert.Equal(1, shot.ShotID);
                Assert.Equal(60.5, shot.SpeedMetersPerSecond);
                Assert.Equal(14.2, shot.ElevationDegrees);
                Assert.Equal(-1.5, shot.AzimuthDegrees);
                Assert.Equal(-450.0, shot.SideSpinRpm);
                Assert.Equal(12.0, shot.MsSinceContact);
                ScreenImpactData impact = Assert.IsType<ScreenImpactData>(events[1]);
                Assert.True(impact.ImpactScreen);
                Assert.Equal(1.81, impact.ZPosOnScreen);
                Assert.Equal(119.6, impact.TimeToImpactMs);
                SpinData spin = Assert.IsType<SpinData>(events[2]);
                Assert.Equal(3185.0, spin.BackSpinRpm);
                Assert.Equal(SimulatorEventId.SpinReceived, spin.EventID);
                HeadMeasurementData hmt = Assert.IsType<HeadMeasurementData>(events[3]);
                Assert.Equal(95.4, hmt.Speed);
                Assert.Equal(1.6, hmt.StableHeelYMm);
                Assert.Equal(94.8, hmt.ClubSpeedAtImpactMPH);
            }
        }

        [Fact]
        public void SendMessages_ReachTheSimulator()
        {
            using (FsSimStandIn sim = new FsSimStandIn())
            {
                ForesightClient client = new ForesightClient();
                Assert.True(client.ConnectAndStartRead());

                ShotData shot = new ShotData();
                shot.ShotID = 5;
                shot.SpeedMetersPerSecond = 61.25;
                shot.BackSpinRpm = 300.0;
                shot.SideSpinRpm = 400.0;
                // The shot is passed by ref because sending fills in TotalSpinRpm. With back spin
                // 300 and side spin 400 the expected total is 500, the square root of 300 squared
                // plus 400 squared, not the 700 a plain sum would give.
                Assert.True(client.SendShotMessage(ref shot));
                Assert.Equal(500.0, shot.TotalSpinRpm);
                Assert.True(sim.WaitForLine("MSGID=100"));
                // The process logs the received value with two decimals, so 500 must appear as
                // 500.00.
                Assert.True(sim.WaitForLine("TOTALSPIN_SPIN=500.00"));
                Assert.True(sim.WaitForLine("SPEED=61.25"));

                Assert.True(client.SendSpinMessage(ref shot));
                Assert.True(sim.WaitForLine("MSGID=101"));

                HeadMeasurementData hmt = new HeadMeasurementData();
                hmt.ShotID = 7;
                hmt.StableHeelYMm = 2.5;
                // The head measurement is passed by value, unlike the shot, and only ShotID and
                // StableHeelYMm are set; the process must still log both.
                Assert.True(client.SendHMTMessage(hmt));
                Assert.True(sim.WaitForLine("MSGID=107"));
                Assert.True(sim.WaitForLine("SHOT_ID=7"));
                Assert.True(sim.WaitForLine("SHEEL_Y=2.5"));

                Assert.True(client.SendIsConnectedMessage());
                Assert.True(sim.WaitForLine("MSGID=102"));
                Assert.True(sim.WaitForLine("LM_CONNECTED=YES"));
                client.Disconnect();
            }
        }

        [Fact]
        public void ReceiveAndSend_UseADecimalPointUnderACommaCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // German culture writes decimals with a comma, so this checks that both parsing and
            // formatting ignore the current culture and keep a decimal point on the wire.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (FsSimStandIn sim = new FsSimStandIn())
                {
                    ForesightClient client = new ForesightClient();
                    Assert.True(client.ConnectAndStartRead());
                    ShotData shot = Assert.IsType<ShotData>(ReadEvents(client, 1)[0]);
                    Assert.Equal(60.5, shot.SpeedMetersPerSecond);

                    shot.MsSinceContact = 12.5;
                    Assert.True(client.SendShotMessage(ref shot));
                    // Speed is expected with two decimals and MsSinceContact as 12.5, so each
                    // field keeps its own format under the comma culture.
                    Assert.True(sim.WaitForLine("SPEED=60.50"));
                    Assert.True(sim.WaitForLine("MSEC_SINCE_CONTACT=12.5"));
                    HeadMeasurementData hmt = new HeadMeasurementData();
                    hmt.StableHeelYMm = 2.5;
                    Assert.True(client.SendHMTMessage(hmt));
                    Assert.True(sim.WaitForLine("SHEEL_Y=2.5"));
                    client.Disconnect();
                }
            }
            finally
            {
                // Restoring the culture in finally keeps a failure here from changing number
                // handling in other tests on the same thread.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ParseHeadMeasurementData_WithoutOptionalFieldsGivesNotAvailable()
        {
            // The text has no keys for Lie, StableHeelYMm or ClubSpeedAtImpactMPH, so those fields
            // must come back as Parser.NOT_AVAILABLE while the present ones parse normally.
            MessageBuilder message = new MessageBuilder(
                "MSGID=206\nSHOT_ID=3\nLM_INDEX=0\nCLUBSPEED_MPH=90\nFACE_T_DEG=1\nHPATH_DEG=2\nVPATH_DEG=3\n".ToCharArray());

            HeadMeasurementData hmt = Parser.ParseHeadMeasurementData(message);

            Assert.Equal(3, hmt.ShotID);
            Assert.Equal(90.0, hmt.Speed);
            Assert.Equal(Parser.NOT_AVAILABLE, hmt.Lie);
            Assert.Equal(Parser.NOT_AVAILABLE, hmt.StableHeelYMm);
            Assert.Equal(Parser.NOT_AVAILABLE, hmt.ClubSpeedAtImpactMPH);
        }

        [Fact]
        public void MessageBuilder_TrimsSpacesAroundNamesAndValues()
        {
            // Spaces and tabs around names and values are trimmed. The last pair has no trailing
            // newline and must not be returned, so only newline-terminated lines count.
            MessageBuilder message = new MessageBuilder(" MSGID = 205 \n  SHOT_ID\t=  4 \nNO_NEWLINE=1".ToCharArray());

            Assert.Equal("205", message.GetMessageID());
            Assert.Equal("4", message.GetMessageValue("SHOT_ID"));
            Assert.Null(message.GetMessageValue("NO_NEWLINE"));
        }

        [Fact]
        public void MessageBuilder_KeepsNonAsciiValues()
        {
            // Non-ASCII characters in a value must come back unchanged from the character array.
            MessageBuilder message = new MessageBuilder("MSGID=102\nLM_SERIALNUM=Größe-µ\n".ToCharArray());

            Assert.Equal("Größe-µ", message.GetMessageValue("LM_SERIALNUM"));
        }

        [Fact]
        public void PipeReader_EndsAtEndOfStreamAndReportsAReadError()
        {
            // Runs twice: an empty stream must end the reader normally, and a null reader must end
            // it with a NullReferenceException reported through the completion event.
            foreach (StreamReader source in new StreamReader[] { new StreamReader(new MemoryStream()), null })
            {
                PipeReader reader = new PipeReader();
                reader.m_PipeReader = source;
                ManualResetEventSlim completed = new ManualResetEventSlim();
                Exception error = null;
                // The handler captures the error and signals the event, so the test can wait on a
                // bounded timeout instead of polling the reader.
                reader.RunWorkerCompleted += (sender, e) => { error = e.Error; completed.Set(); };
                reader.StartReaderThread();
                bool ended = completed.Wait(5000);
                // StopReaderThread is called even after the reader finished on its own, so
                // stopping an already-ended reader must be harmless.
                reader.StopReaderThread();

                Assert.True(ended);
                Assert.Equal(source == null, error is NullReferenceException);
            }
        }

        [Fact]
        public void ReceiveMsgWaitQueue_GivesWaitersBackInOrder()
        {
            ReceiveMsgWaitQueue queue = new ReceiveMsgWaitQueue();
            SimChannelMessageRcv first = new SimChannelMessageRcv();
            SimChannelMessageRcv second = new SimChannelMessageRcv();

            queue.AddToQueue(first);
            queue.AddToQueue(second);

            // The queue hands waiters back first in, first out, and returns null once it is empty
            // rather than blocking.
            Assert.Same(first, queue.PullFromQueue());
            Assert.Same(second, queue.PullFromQueue());
            Assert.Null(queue.PullFromQueue());
        }

        [Fact]
        public void WaitForSimMessage_WaitsForItsOwnSignal()
        {
            SimChannelMessageRcv waiter = new SimChannelMessageRcv();

            // An unsignaled waiter times out and returns false. One Set satisfies exactly one
            // wait, so the third call times out again.
            Assert.False(waiter.WaitForSimMessage(100));
            waiter.m_WaitEvnt.Set();
            Assert.True(waiter.WaitForSimMessage(100));
            Assert.False(waiter.WaitForSimMessage(100));
        }
    }
}
