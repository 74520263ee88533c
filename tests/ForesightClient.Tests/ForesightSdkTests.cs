using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Syvirio.Lib.ForesightClient;
using Xunit;

namespace Syvirio.Tests
{
    public class ForesightSdkTests
    {
        /// <summary>
        /// Launch values that the assertions below repeat: 50 m/s, 20 degrees up, 2 degrees
        /// azimuth, 3000 rpm backspin and a sidespin of -400 rpm, so a lost sign would show.
        /// </summary>
        private static ForesightSdk.BallFlightStart Launch()
        {
            ForesightSdk.BallFlightStart launch = new ForesightSdk.BallFlightStart();
            launch.BallSpeedMeterPerSec = 50.0;
            launch.ElevationDeg = 20.0;
            launch.AzimuthDeg = 2.0;
            launch.BackSpinRpm = 3000.0;
            launch.SideSpinRpm = -400.0;
            return launch;
        }

        /// <summary>
        /// Fills every club field, most with different values, so a field read back into the wrong
        /// place in the GetLastHMTData comparison usually fails the test.
        /// </summary>
        private static ForesightSdk.HeadMeasurementData Club()
        {
            ForesightSdk.HeadMeasurementData club = new ForesightSdk.HeadMeasurementData();
            club.Speed = 90.0; club.VPath = -3.0; club.HPath = 1.5; club.FaceAngle = 0.5;
            club.Lie = 1.0; club.Loft = 10.0; club.HImpact = 2.0; club.VImpact = -1.0;
            club.FAxisDegrees = 3.0; club.EffectiveLoftDegrees = 11.0;
            club.StableTopXMm = 1.0; club.StableTopYMm = 2.0; club.StableMidXMm = 3.0; club.StableMidYMm = 4.0;
            club.StableBotXMm = 5.0; club.StableBotYMm = 6.0; club.StableHeelXMm = 7.0; club.StableHeelYMm = 8.0;
            club.ClosingRateDegSec = 1200.0; club.ClubSpeedAtImpactMPH = 89.0;
            return club;
        }

        private static int Swing()
        {
            ForesightSdk.BallFlightStart launch = Launch();
            ForesightSdk.HeadMeasurementData club = Club();
            return SdkSession.FS_StandInSwing(ref launch, ref club);
        }

        [Fact]
        public void GetVersionString_ReturnsTheSdkVersion()
        {
            string version = null;
            Assert.Equal(ForesightSdk.FS_SUCCESS, ForesightSdk.GetVersionString(ref version));
            Assert.False(string.IsNullOrEmpty(version));
        }

        /// <summary>
        /// Runs outside SdkSession because it checks each answer in turn. Initialize before a
        /// configuration exists fails, and writing the configuration twice succeeds both times.
        /// Initialize with a user name and password fails, a plain Initialize succeeds, a second
        /// one answers FS_INSTANCE_RUNNING, and only the first ShutDown succeeds.
        /// </summary>
        [Fact]
        public void InitializeAndShutDown_AnswerTheirFailureCodes()
        {
            string dir = SdkSession.NewConfigDir();

            Assert.Equal(ForesightSdk.FS_INITIALIZE_FAILED, ForesightSdk.Initialize(dir, 0));
            Assert.Equal(ForesightSdk.FS_SUCCESS, ForesightSdk.InitConfigurationFile(dir));
            Assert.Equal(ForesightSdk.FS_SUCCESS, ForesightSdk.InitConfigurationFile(dir));
            Assert.Equal(ForesightSdk.FS_INITIALIZE_FAILED, ForesightSdk.Initialize(dir, 0, "golfer", "secret"));
            Assert.Equal(ForesightSdk.FS_SUCCESS, ForesightSdk.Initialize(dir, 0));
            Assert.Equal(ForesightSdk.FS_INSTANCE_RUNNING, ForesightSdk.Initialize(dir, 0));
            Assert.Equal(ForesightSdk.FS_SUCCESS, ForesightSdk.ShutDown());
            Assert.Equal(ForesightSdk.FS_NOT_INITALIZED, ForesightSdk.ShutDown());
        }

        /// <summary>
        /// Inside the session, monitor 0 reports connected with a serial and firmware, while index
        /// 1 answers FS_NO_LAUNCH_MON. After Dispose the status call still succeeds but reports
        /// disconnected, and the HMT serial call fails with serial set to -1.
        /// </summary>
        [Fact]
        public void StatusAndHmtSerial_FollowTheConnection()
        {
            ForesightSdk.LaunchMonitorStatus status = new ForesightSdk.LaunchMonitorStatus();
            int serial = 0;

            using (new SdkSession())
            {
                Assert.Equal(ForesightSdk.FS_SUCCESS, ForesightSdk.GetLaunchMonitorStatus(0, ref status));
                Assert.Equal(ForesightSdk.LM_STATUS_CONNECTED, status.StausFlags);
                Assert.False(string.IsNullOrEmpty(status.SerialNum));
                Assert.False(string.IsNullOrEmpty(status.FirmwareVers));
                Assert.Equal(ForesightSdk.FS_NO_LAUNCH_MON, ForesightSdk.GetLaunchMonitorStatus(1, ref status));
                Assert.Equal(ForesightSdk.FS_SUCCESS, ForesightSdk.GetHMTSerialNumber(0, ref serial));
                Assert.True(serial > 0);
            }

            Assert.Equal(ForesightSdk.FS_SUCCESS, ForesightSdk.GetLaunchMonitorStatus(0, ref status));
            Assert.Equal(ForesightSdk.LM_STATUS_DISCONNECTED, status.StausFlags);
            Assert.Equal(ForesightSdk.FS_NOT_INITALIZED, ForesightSdk.GetHMTSerialNumber(0, ref serial));
            Assert.Equal(-1, serial);
        }

        [Fact]
        public void Swing_ReportsFourEventsThatParseBack()
        {
            List<ForesightSdk.SimulatorEventId> events = new List<ForesightSdk.SimulatorEventId>();
            ForesightSdk.ShotData shot = new ForesightSdk.ShotData();
            ForesightSdk.SpinData spin = new ForesightSdk.SpinData();
            ForesightSdk.ScreenImpactData impact = new ForesightSdk.ScreenImpactData();
            ForesightSdk.HeadMeasurementData hmt = new ForesightSdk.HeadMeasurementData();
            // Records every event id in arrival order and keeps the last parse of each kind, so
            // the assertions can run after the session has ended.
            ForesightSdk.FsEventCallback callback = (pEventInfo, pContext) =>
            {
                ForesightSdk.SimulatorEventId id = (ForesightSdk.SimulatorEventId)Marshal.ReadInt32(pEventInfo);
                events.Add(id);
                switch (id)
                {
                    case ForesightSdk.SimulatorEventId.ShotReceived: shot = ForesightSdk.ParseShotReceived(pEventInfo); break;
                    case ForesightSdk.SimulatorEventId.SpinReceived: spin = ForesightSdk.ParseSpinReceived(pEventInfo); break;
                    case ForesightSdk.SimulatorEventId.ScreenImpact: impact = ForesightSdk.ParseImpactReceived(pEventInfo); break;
                    case ForesightSdk.SimulatorEventId.HmtDataReceived: hmt = ForesightSdk.ParseHmtReceived(pEventInfo); break;
                }
                return 0;
            };

            using (new SdkSession())
            {
                Assert.Equal(ForesightSdk.FS_SUCCESS, ForesightSdk.SetEventCallback(callback));
                Assert.Equal(ForesightSdk.FS_SUCCESS, Swing());
            }

            // Exactly four events, in this order, for one swing.
            Assert.Equal(new[] { ForesightSdk.SimulatorEventId.ShotReceived, ForesightSdk.SimulatorEventId.SpinReceived,
                ForesightSdk.SimulatorEventId.ScreenImpact, ForesightSdk.SimulatorEventId.HmtDataReceived }, events);
            Assert.Equal(1, shot.ShotID);
            Assert.Equal(50.0, shot.SpeedMetersPerSecond);
            Assert.Equal(20.0, shot.ElevationDegrees);
            Assert.Equal(2.0, shot.AzimuthDegrees);
            Assert.Equal(3000.0, shot.BackSpinRpm);
            Assert.Equal(-400.0, shot.SideSpinRpm);
            // Total spin is asserted as the length of the back and side spin vector: sqrt(3000^2 +
            // 400^2) = sqrt(9160000), about 3026.549 rpm, to six decimals.
            Assert.Equal(Math.Sqrt(3000.0 * 3000.0 + 400.0 * 400.0), shot.TotalSpinRpm, 6);
            Assert.Equal(1, spin.ShotID);
            Assert.Equal(3000.0, spin.BackSpinRpm);
            Assert.Equal(-400.0, spin.SideSpinRpm);
            Assert.True(impact.ImpactScreen);
            Assert.Equal(1, impact.ShotID);
            // 7.0 to three decimals, the same X at which GetBallFlight ends when its last argument
            // is true.
            Assert.Equal(7.0, impact.XPosOnScreen, 3);
            Assert.True(impact.TimeToImpactMs > 0 && impact.ZPosOnScreen > 0);
            Assert.Equal(1, hmt.ShotID);
            Assert.Equal(90.0, hmt.Speed);
            Assert.Equal(8.0, hmt.StableHeelYMm);
            Assert.Equal(89.0, hmt.ClubSpeedAtImpactMPH);
            // Keeps the delegate reachable up to here, so it cannot be collected while the native
            // side may still hold it during the swing.
            GC.KeepAlive(callback);
        }

        [Fact]
        public void BallFlight_FliesToTheGroundAndDriftsWithTheWind()
        {
            ForesightSdk.BallFlightStart launch = Launch();
            ForesightSdk.BallPosition[] positions = new ForesightSdk.BallPosition[1000];
            int count = 0;
            // Expected speed along X at launch: 50 * cos(20 deg) * cos(2 deg), about 50 * 0.9397 *
            // 0.9994 = 46.96 m/s. So positions[1].X should be that speed times positions[1].Time.
            double vx = 50.0 * Math.Cos(20.0 * Math.PI / 180.0) * Math.Cos(2.0 * Math.PI / 180.0);

            Assert.Equal(ForesightSdk.FS_SUCCESS, ForesightSdk.GetBallFlight(launch, 0.0f, 0.1f, positions, ref count));
            // Fewer than the 1000 slots shows the flight ended before the buffer filled, and the
            // last point's Z is then asserted to be 0 to three decimals.
            Assert.True(count > 10 && count < positions.Length);
            Assert.Equal(vx * positions[1].Time, positions[1].X, 3);
            Assert.Equal(0.0, positions[count - 1].Z, 3);
            Assert.Equal(1, positions[1].InUse);

            // Same launch with a smaller second argument and the trailing flag set; the last X is
            // asserted to be 7.0.
            ForesightSdk.GetBallFlight(launch, 0.0f, 0.01f, positions, ref count, true);
            Assert.Equal(7.0, positions[count - 1].X, 3);

            using (new SdkSession())
            {
                try
                {
                    // StartBallFlight throws outside a session, so the segment checks run inside
                    // one; GetBallFlightSegment with 1.0 and 0.0f returns exactly one position.
                    ForesightSdk.StartBallFlight(launch);
                    ForesightSdk.GetBallFlightSegment(1.0, 0.0f, positions, ref count);
                    Assert.Equal(1, count);
                    float calmY = positions[0].Y;

                    // With SetBallFlightEnvironment(5.0f, 90.0f, ...) the same single point must
                    // sit 5.0 further along Y than in the calm run.
                    Assert.Equal(ForesightSdk.FS_SUCCESS, ForesightSdk.SetBallFlightEnvironment(5.0f, 90.0f, 29.92f));
                    ForesightSdk.StartBallFlight(launch);
                    ForesightSdk.GetBallFlightSegment(1.0, 0.0f, positions, ref count);
                    Assert.Equal(calmY + 5.0, positions[0].Y, 3);
                }
                finally
                {
                    // Puts the environment back to calm even when an assertion fails, because the
                    // setting lives in the native library and would carry over into later tests.
                    ForesightSdk.SetBallFlightEnvironment(0.0f, 0.0f, 29.92f);
                }
            }
        }

        [Fact]
        public void Replay_ReturnsTheLastShotAndItsFlight()
        {
            ForesightSdk.BallPosition[] positions = new ForesightSdk.BallPosition[1000];
            int count = 0;

            using (new SdkSession())
            {
                // Before any swing in the session there is no shot to replay, and GetReplayPacket
                // throws.
                Assert.Throws<Exception>(() => ForesightSdk.GetReplayPacket());
                Assert.Equal(ForesightSdk.FS_SUCCESS, Swing());

                ForesightSdk.ReplayPacket packet = ForesightSdk.GetReplayPacket();
                Assert.Equal(50.0, packet.BallSpeedMeterPerSec);
                Assert.Equal(20.0, packet.ElevationDeg);
                Assert.Equal(3000.0, packet.BackSpinAtLaunchRpm);
                Assert.Equal(-400.0, packet.SideSpinInFlightRpm);
                Assert.True(packet.IsFlightSpinAvailable);

                ForesightSdk.StartReplay(packet);
                ForesightSdk.GetBallReplaySegment(0.001, 0.05f, positions, ref count);
                // The landing is read out before positions is refilled by the fresh GetBallFlight
                // call, whose last X it must match to three decimals.
                ForesightSdk.BallPosition replayLanding = positions[count - 1];
                ForesightSdk.GetBallFlight(Launch(), 0.0f, 0.05f, positions, ref count);
                Assert.Equal(positions[count - 1].X, replayLanding.X, 3);
                Assert.Equal(0.0, replayLanding.Z, 3);

                ForesightSdk.HeadMeasurementData club = Club();
                // The HMT fields passed to the swing must come back in order and unchanged, with
                // ShotID 1 and LMIndex 0 asserted alongside.
                ForesightSdk.HeadMeasurementData hmt = ForesightSdk.GetLastHMTData();
                Assert.Equal(new[] { club.Speed, club.VPath, club.HPath, club.FaceAngle, club.Lie, club.Loft, club.HImpact,
                        club.VImpact, club.FAxisDegrees, club.EffectiveLoftDegrees, club.StableTopXMm, club.StableTopYMm,
                        club.StableMidXMm, club.StableMidYMm, club.StableBotXMm, club.StableBotYMm, club.StableHeelXMm,
                        club.StableHeelYMm },
                    new[] { hmt.Speed, hmt.VPath, hmt.HPath, hmt.FaceAngle, hmt.Lie, hmt.Loft, hmt.HImpact,
                        hmt.VImpact, hmt.FAxisDegrees, hmt.EffectiveLoftDegrees, hmt.StableTopXMm, hmt.StableTopYMm,
                        hmt.StableMidXMm, hmt.StableMidYMm, hmt.StableBotXMm, hmt.StableBotYMm, hmt.StableHeelXMm,
                        hmt.StableHeelYMm });
                Assert.Equal(1, hmt.ShotID);
                Assert.Equal(0, hmt.LMIndex);
            }
        }

        /// <summary>
        /// One swing lowers shots_remaining by exactly one. Sending back the request code unchanged
        /// must be refused and must leave the counter where it was.
        /// </summary>
        [Fact]
        public void ShotCounter_CountsDownAndRefusesRecharge()
        {
            ForesightSdk.QueryShotCounterData counter = new ForesightSdk.QueryShotCounterData();
            ForesightSdk.RechargeableShotCountData code = new ForesightSdk.RechargeableShotCountData();

            using (new SdkSession())
            {
                Assert.Equal(ForesightSdk.FS_SUCCESS, ForesightSdk.GetShotCounter(0, ref counter));
                int before = counter.shots_remaining;
                Assert.Equal(ForesightSdk.FS_SUCCESS, Swing());
                ForesightSdk.GetShotCounter(0, ref counter);
                Assert.Equal(before - 1, counter.shots_remaining);

                Assert.Equal(ForesightSdk.FS_SUCCESS, ForesightSdk.GetRechargeRequestCode(0, ref code));
                Assert.False(string.IsNullOrEmpty(code.CountData));
                Assert.NotEqual(ForesightSdk.FS_SUCCESS, ForesightSdk.RechargeShot(0, code));
                ForesightSdk.GetShotCounter(0, ref counter);
                Assert.Equal(before - 1, counter.shots_remaining);
            }
        }

        [Fact]
        public void ThrowIfError_TurnsFailureCodesIntoExceptions()
        {
            ForesightSdk.BallPosition[] positions = new ForesightSdk.BallPosition[10];
            int count = 0;

            // Without a session, StartBallFlight throws LaunchMonitorNotConnectedException rather
            // than a plain Exception.
            Assert.Throws<LaunchMonitorNotConnectedException>(() => ForesightSdk.StartBallFlight(Launch()));

            using (new SdkSession())
            {
                // Inside a session, 0.0 as the first argument fails with Invalid argument. Asking
                // for a replay segment with no replay started fails with the generic flight path
                // error. Assert.Throws<Exception> requires exactly the base Exception type.
                Exception invalid = Assert.Throws<Exception>(() => ForesightSdk.GetBallFlightSegment(0.0, 0.1f, positions, ref count));
                Assert.Equal("Invalid argument", invalid.Message);
                Exception noFlight = Assert.Throws<Exception>(() => ForesightSdk.GetBallReplaySegment(0.01, 0.1f, positions, ref count));
                Assert.Equal("Generic error obtaining ball flight path", noFlight.Message);
            }
        }
    }
}
