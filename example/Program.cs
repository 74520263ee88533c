// Example of the two libraries:
//   sdk [speed elevation azimuth backspin sidespin]  the launch monitor SDK, with one swing played
//                                                    through the native stand-in
//   sim                                              the FS_SIM pipe client
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Syvirio.Lib.ForesightClient;
using Syvirio.Lib.ForesightClientListener;

namespace Syvirio.Examples
{
    /// <summary>
    /// Dispatches on its first argument to one of two demonstrations and turns each outcome into
    /// the process exit code.
    /// </summary>
    public class Program
    {
        // kept here so that the garbage collector leaves it while the SDK can call it
        private static ForesightSdk.FsEventCallback m_EventCallback;

        /// Plays a golfer's swing: an export of the native stand-in only, not of the real SDK
        [DllImport("ForesightAccessDLL.dll")]
        private static extern int FS_StandInSwing(ref ForesightSdk.BallFlightStart launch, ref ForesightSdk.HeadMeasurementData club);

        /// <summary>
        /// Returns 0 when the chosen demonstration succeeds, 1 when it fails, and 2 for a missing
        /// or unknown first argument. args.Length is checked first, so running with no arguments
        /// prints usage instead of throwing.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "sdk")
            {
                return RunSdk(args);
            }
            if (args.Length > 0 && args[0] == "sim")
            {
                return RunSim();
            }
            Console.WriteLine("usage: example sdk [speed elevation azimuth backspin sidespin] | example sim");
            return 2;
        }

        /// <summary>
        /// Reads args[index] as a number with the invariant culture, so a decimal point parses
        /// alike in every locale. An index past the end gives defaultValue, and non-numeric text
        /// throws from double.Parse. With args sdk 55, index 1 gives 55 and index 2 the default.
        /// </summary>
        private static double Arg(string[] args, int index, double defaultValue)
        {
            return args.Length > index ? double.Parse(args[index], CultureInfo.InvariantCulture) : defaultValue;
        }

        /// <summary>
        /// Walks the SDK through one session in the order it needs: write a configuration,
        /// Initialize, read version and status, register the callback, play the swing, replay it,
        /// then clear the callback and ShutDown. An Initialize failure returns 1 before anything is
        /// registered.
        /// </summary>
        private static int RunSdk(string[] args)
        {
            ForesightSdk.BallFlightStart launch = new ForesightSdk.BallFlightStart();
            // Index 0 holds the word sdk, so the five launch values are read from indexes 1 to 5.
            // The defaults are 60 m/s, 14 degrees elevation, straight azimuth, 3000 rpm backspin
            // and no sidespin.
            launch.BallSpeedMeterPerSec = Arg(args, 1, 60.0);
            launch.ElevationDeg = Arg(args, 2, 14.0);
            launch.AzimuthDeg = Arg(args, 3, 0.0);
            launch.BackSpinRpm = Arg(args, 4, 3000.0);
            launch.SideSpinRpm = Arg(args, 5, 0.0);

            ForesightSdk.HeadMeasurementData club = new ForesightSdk.HeadMeasurementData();
            club.Speed = 95.0;
            club.Loft = 12.0;

            string configDir = Path.Combine(Path.GetTempPath(), "ForesightExample");
            Directory.CreateDirectory(configDir);
            ForesightSdk.InitConfigurationFile(configDir);
            int result = ForesightSdk.Initialize(configDir, 0);
            if (result != ForesightSdk.FS_SUCCESS)
            {
                Console.WriteLine("Initialize failed: " + result);
                return 1;
            }

            string version = null;
            ForesightSdk.GetVersionString(ref version);
            Console.WriteLine("SDK version: " + version);

            ForesightSdk.LaunchMonitorStatus status = new ForesightSdk.LaunchMonitorStatus();
            // Asks for launch monitor 0; any StausFlags value other than LM_STATUS_CONNECTED is
            // printed as disconnected.
            ForesightSdk.GetLaunchMonitorStatus(0, ref status);
            Console.WriteLine("Launch monitor: serial {0}, firmware {1}, hardware {2}, {3}", status.SerialNum, status.FirmwareVers,
                status.HardwareVers, status.StausFlags == ForesightSdk.LM_STATUS_CONNECTED ? "connected" : "disconnected");

            // Registered before the swing so that the events the swing reports reach OnEvent.
            m_EventCallback = OnEvent;
            ForesightSdk.SetEventCallback(m_EventCallback);
            // result is reused, so from here on the exit code reflects the swing, not Initialize.
            result = FS_StandInSwing(ref launch, ref club);
            if (result != ForesightSdk.FS_SUCCESS)
            {
                Console.WriteLine("Swing refused: " + result);
            }
            else
            {
                ForesightSdk.ReplayPacket packet = ForesightSdk.GetReplayPacket();
                Console.WriteLine("Replay packet: " + packet);

                ForesightSdk.StartReplay(packet);
                // 2000 slots are offered; count receives how many the SDK filled, and the last
                // filled slot is read as the landing point.
                ForesightSdk.BallPosition[] positions = new ForesightSdk.BallPosition[2000];
                int count = 0;
                ForesightSdk.GetBallReplaySegment(0.001, 0.05f, positions, ref count);
                ForesightSdk.BallPosition landing = positions[count - 1];
                Console.WriteLine("Replayed ball lands at x={0:f2} m, y={1:f2} m after {2:f2} s", landing.X, landing.Y, landing.Time);
            }

            // Runs on both the success and the refused path, so the callback is removed before
            // ShutDown in either case.
            ForesightSdk.SetEventCallback(null);
            ForesightSdk.ShutDown();
            return result == ForesightSdk.FS_SUCCESS ? 0 : 1;
        }

        /// <summary>
        /// The event id is the first 32-bit integer at pEventInfo, and it picks which parser reads
        /// the rest of the block. Ids with no case are skipped, and the handler returns 0 for every
        /// event.
        /// </summary>
        private static int OnEvent(IntPtr pEventInfo, IntPtr pContext)
        {
            switch ((ForesightSdk.SimulatorEventId)Marshal.ReadInt32(pEventInfo))
            {
                case ForesightSdk.SimulatorEventId.ShotReceived:
                    ForesightSdk.ShotData shot = ForesightSdk.ParseShotReceived(pEventInfo);
                    Console.WriteLine("Shot {0}: speed={1:f2} m/s, el={2:f2}, az={3:f2}, total spin={4:f0} rpm", shot.ShotID,
                        shot.SpeedMetersPerSecond, shot.ElevationDegrees, shot.AzimuthDegrees, shot.TotalSpinRpm);
                    break;

                case ForesightSdk.SimulatorEventId.SpinReceived:
                    ForesightSdk.SpinData spin = ForesightSdk.ParseSpinReceived(pEventInfo);
                    Console.WriteLine("Spin {0}: back={1:f0} rpm, side={2:f0} rpm", spin.ShotID, spin.BackSpinRpm, spin.SideSpinRpm);
                    break;

                case ForesightSdk.SimulatorEventId.ScreenImpact:
                    ForesightSdk.ScreenImpactData impact = ForesightSdk.ParseImpactReceived(pEventInfo);
                    Console.WriteLine(impact.ImpactScreen
                        ? string.Format("Screen impact {0}: y={1:f2} m, z={2:f2} m after {3:f1} ms", impact.ShotID, impact.YPosOnScreen,
                            impact.ZPosOnScreen, impact.TimeToImpactMs)
                        : string.Format("Screen impact {0}: the ball lands before the screen", impact.ShotID));
                    break;

                case ForesightSdk.SimulatorEventId.HmtDataReceived:
                    ForesightSdk.HeadMeasurementData hmt = ForesightSdk.ParseHmtReceived(pEventInfo);
                    Console.WriteLine("HMT {0}: club speed={1:f1}, loft={2:f1}", hmt.ShotID, hmt.Speed, hmt.Loft);
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Connects, prints whatever FS_SIM sends during three seconds, then sends one status
        /// message and one shot and disconnects; a failed connection returns 1.
        /// </summary>
        private static int RunSim()
        {
            ForesightClient client = new ForesightClient();
            if (!client.ConnectAndStartRead())
            {
                Console.WriteLine("Could not connect to FS_SIM: is it running?");
                return 1;
            }
            Console.WriteLine("Connected to FS_SIM");

            DateTime end = DateTime.Now.AddSeconds(3);
            // Polls rather than blocks: a null from GetNextEventData means nothing is waiting, so
            // the loop sleeps 50 ms before asking again.
            while (DateTime.Now < end)
            {
                ForesightData data = client.GetNextEventData();
                if (data != null)
                {
                    Console.WriteLine("{0} (shot {1}): {2}", data.EventID, data.ShotID, data);
                }
                else
                {
                    Thread.Sleep(50);
                }
            }

            client.SendIsConnectedMessage();
            // Only ShotID, speed, elevation and backspin are set; the remaining shot fields go out
            // as zero.
            ShotData shot = new ShotData();
            shot.ShotID = 1;
            shot.SpeedMetersPerSecond = 60.0;
            shot.ElevationDegrees = 14.0;
            shot.BackSpinRpm = 3000.0;
            client.SendShotMessage(ref shot);
            Console.WriteLine("Sent the launch monitor status and one shot");

            client.Disconnect();
            return 0;
        }
    }
}
