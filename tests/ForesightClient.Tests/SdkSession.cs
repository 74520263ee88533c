using System;
using System.IO;
using System.Runtime.InteropServices;
using Syvirio.Lib.ForesightClient;
using Xunit;

namespace Syvirio.Tests
{
    /// <summary>
    /// A launch monitor set up as a caller does it: a configuration written into a new folder,
    /// then Initialize. Dispose shuts it down and drops the event callback.
    /// </summary>
    internal sealed class SdkSession : IDisposable
    {
        public readonly string m_ConfigDir;

        public SdkSession()
        {
            m_ConfigDir = NewConfigDir();
            Assert.Equal(ForesightSdk.FS_SUCCESS, ForesightSdk.InitConfigurationFile(m_ConfigDir));
            Assert.Equal(ForesightSdk.FS_SUCCESS, ForesightSdk.Initialize(m_ConfigDir, 0));
        }

        public static string NewConfigDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ForesightTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// The golfer's swing, played through the stand-in's own export
        [DllImport("ForesightAccessDLL.dll")]
        public static extern int FS_StandInSwing(ref ForesightSdk.BallFlightStart launch, ref ForesightSdk.HeadMeasurementData club);

        public void Dispose()
        {
            ForesightSdk.SetEventCallback(null);
            ForesightSdk.ShutDown();
            Directory.Delete(m_ConfigDir, true);
        }
    }
}
