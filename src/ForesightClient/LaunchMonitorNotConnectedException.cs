using System;

namespace Syvirio.Lib.ForesightClient
{
    #region Exception Classes
    /// <summary>
    /// Expection for when a launch monitor isn't connected
    /// </summary>
    [Serializable]
    public class LaunchMonitorNotConnectedException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public LaunchMonitorNotConnectedException() : base("Launch Monitor not connected") { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message"></param>
        public LaunchMonitorNotConnectedException(string message) : base(message) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public LaunchMonitorNotConnectedException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected LaunchMonitorNotConnectedException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
    #endregion
}
