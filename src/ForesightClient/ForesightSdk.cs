using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace Syvirio.Lib.ForesightClient
{
    /// <summary>
    /// C# .Net wrapper for using the C++ ball flight simulator library 
    /// </summary>
    public class ForesightSdk
    {
        #region Structures
        /*
         * All strucs are marked with Pack = 1 to set alignment. This was
         * needed to conform to the structures in the C++ header file
         */

        public const int FS_SUCCESS = 0;
        /// <summary>
        /// FS_RESULT codes: 0 is success and every failure is negative. ThrowIfError maps most of
        /// them to exceptions.
        /// </summary>
        public const int FS_ERROR = -1;
        public const int FS_NOT_INITALIZED = -2;
        public const int FS_INITIALIZE_FAILED = -3;
        public const int FS_NOT_IMPLEMENTED = -4;
        public const int FS_NO_LAUNCH_MON = -5;
        public const int FS_INVALID_ARGUMENTS = -6;
        public const int FS_TIMED_OUT = -7;
        public const int FS_CALL_BUSY = -8;
        public const int FS_INSTANCE_RUNNING = -9;

        /// Launch monitor status flag: connected
        public const uint LM_STATUS_CONNECTED = 1;

        /// Launch monitor status flag: disconnected
        public const uint LM_STATUS_DISCONNECTED = 2;

        /// Value set when a measurement is not available
        public const double FS_NOT_AVAILABLE = 16777215.0;

        /// <summary>
        /// Parameters describing the condition immediately after club 
        /// contacts ball and club and ball begin to travel.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BallFlightStart
        {
            /// X ball center position (meters)
            public double XstartPosMeters;

            /// Y ball center position (meters)
            public double YstartPosMeters;

            /// Z ball center position (meters)
            public double ZstartPosMeters;

            /// Ball velocity speed (meters/sec)
            public double BallSpeedMeterPerSec;

            /// Trajectory elevation angle (degrees)
            public double ElevationDeg;

            /// Trajectory azimuth angle (degrees)
            public double AzimuthDeg;

            /// Ball back spin (rotation about Y axis) (rpm)
            public double BackSpinRpm;

            /// Ball sidespin (rotation about Z axis) (rpm)
            public double SideSpinRpm;

            /// returns a debug level string of the object
            public override string ToString()
            {
                // string.Format uses the current culture, so decimal separators in this debug text
                // vary by locale.
                return string.Format("({0},{1},{2}): speed={3}, el={4}, az={5}, bs={6}, ss={7}",
                    XstartPosMeters, YstartPosMeters, ZstartPosMeters,
                    BallSpeedMeterPerSec, ElevationDeg, AzimuthDeg,
                    BackSpinRpm, SideSpinRpm);
            }
        }

        /// <summary>
        /// Packet sent as a result of a shot event.
        /// Is the result of Replay Mode, so fliesover the ole communication and replays a shot.
        /// This is retreived by calling GetReplayPacket
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ReplayPacket
        {
            /// X ball center position (meters)
            public double XstartPosMeters;

            /// Y ball center position (meters)
            public double YstartPosMeters;

            /// Z ball center position (meters)
            public double ZstartPosMeters;

            /// Ball velocity speed (meters/sec)
            public double BallSpeedMeterPerSec;

            /// Trajectory elevation angle (degrees)
            public double ElevationDeg;

            /// Trajectory azimuth angle (degrees)
            public double AzimuthDeg;

            /// Ball back spin (rotation about Y axis) (rpm)
            public double BackSpinAtLaunchRpm;

            /// Ball sidespin (rotation about Z axis) (rpm)
            public double SideSpinAtLaunchRpm;

            /// Ball back spin (rotation about Y axis) that was received as spin refinement during the ball flight (rpm)
            public double BackSpinInFlightRpm;

            /// Ball sidespin (rotation about Z axis) was received as spin refinement during the ball flight (rpm)
            public double SideSpinInFlightRpm;

            /// The time that a spin refinement was receeived during the flight (only set if IsFlightSpinAvailable is true)
            public double TimeSpinReceivedSec;

            /// True if spin refinement values are available
            public bool IsFlightSpinAvailable;

            /// Returns a debug level string of the object
            public override string ToString()
            {
                // The flag text is chosen from IsFlightSpinAvailable. The in-flight spin and time
                // values only mean something when it is true.
                return string.Format("({0},{1},{2}): speed={3}, el={4}, az={5}, bs1={6}, ss1={7}, bs2={8}, ss2={9}, spinTime={10} - {11}",
                    XstartPosMeters, YstartPosMeters, ZstartPosMeters,
                    BallSpeedMeterPerSec, ElevationDeg, AzimuthDeg,
                    BackSpinAtLaunchRpm, SideSpinAtLaunchRpm,
                    BackSpinInFlightRpm, SideSpinInFlightRpm, 
                    TimeSpinReceivedSec, IsFlightSpinAvailable?"fligh spin valid":"flight spin not present");
            }
        }

        /// <summary>
        ///  Structure containig head measurement information captured by the LaunchMonitor.
        /// </summary>
        /// <remarks>
        /// This is used for relaying HMT information back to application. In this case 
        /// the data is read from the underlying SDK when the GetLastHMTData routine is called.
        /// </remarks>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct HeadMeasurementDataReplay
        {
            /// SPEED                   Club head speed (mph, unless Metric=True)
            public double Speed;

            /// V_PATH                  Club lie angle, club toe down is negative (degrees)
            public double VPath;          

            /// H_PATH                  Path of club head (deg).  Positive is towards toe of club
            public double HPath;

            /// FACE_ANGLE              Degrees club face open towards toe (relative to V_PATH).  Positive open to toe of club (degrees)
            public double FaceAngle;     

            /// LIE                     Lie of face.  Positive is toe down (degrees)
            public double Lie;

            /// LOFT                    Grip loft of club (degrees)
            public double Loft;

            /// H_IMPACT                Horizontal offset of ball contact from center (OFFSET) of club face.
            ///                         Negative is towards heel of club (inches unless Metric=True)
            public double HImpact; 

            /// V_IMPACT                Vertical offset of ball contact from center (BULGE) of club face.
            ///                         Negative is towards sole of club (Inches unless Metric=True)
            public double VImpact;  

            /// F_AXIS_DEGREES          F-Axis angle (angle of force line relative to centerline (line from heel to toe). degrees.
            public double FAxisDegrees;

            /// EFFECTIVE_LOFT_DEGREES  Effective loft of face (degrees)
            public double EffectiveLoftDegrees;

            /// STABLE_TOP_X_MM         The X location of the top edge center of the detection boundary on the club face (millimeters).
            public double StableTopXMm;

            /// STABLE_TOP_Y_MM         The Y location of the top edge center of the detection boundary on the club face (millimeters).
            public double StableTopYMm;

            /// STABLE_MID_X_MM         The X location of the middle edge center of the detection boundary on the club face (millimeters).
            public double StableMidXMm;

            /// STABLE_MID_Y_MM         The Y location of the middle edge center of the detection boundary on the club face (millimeters).
            public double StableMidYMm;

            /// STABLE_BOT_X_MM         The X location of the bottom edge center of the detection boundary on the club face (millimeters).
            public double StableBotXMm;

            /// STABLE_BOT_Y_MM         The Y location of the bottom edge center of the detection boundary on the club face (millimeters).
            public double StableBotYMm;

            /// STABLE_HEEL_X_MM        The X location of the heel edge center of the detection boundary on the club face (millimeters).
            public double StableHeelXMm;

            /// STABLE_HEEL_Y_MM        The Y location of the heel edge center of the detection boundary on the club face (millimeters).
            public double StableHeelYMm;

            /// SHOT_ID	                The shot id for which the head measurements belong to. This could be used to match with shot results.
            public int ShotID;

            /// The physical Launch Monitor that detected the event
            public int LMIndex;

        }

        /// <summary>
        /// Describes a ball placement state for golf mats
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BallPlacementState
        {
            /// Describes states that ball placement can be in
            public uint flags;

            /// Number of balls
            public int numBalls;

            /// The balls
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public BallStruct[] balls;
        }

        /// <summary>
        /// Describes a location on a device
        /// </summary>
        /// <remarks>
        /// Commonly, this point will normalize from 0.0 to 1.0
        /// to describe a portion on a device specific surface
        /// such as and LCD
        /// </remarks>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Point2D
        {
            /// The x coordinate
            public int x;

            /// The y coordinate
            public int y;
        }

        /// <summary>
        /// Describes a trapezoidal region on a device surface
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TrapezoidStruct
        {
            /// Upper left corner
            public Point2D topLeft;

            /// Top right corner
            public Point2D topRight;

            /// Lower left corder
            public Point2D bottomLeft;

            /// Bottom right corner
            public Point2D bottomRight;
        }

        /// <summary>
        /// Describes a ball placement on a device such as an LCD
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BallStruct
        {
            /// The location of the ball center on device
            public Point2D center;

            /// The diameter of the ball
            public int diameter;
        }

        /// <summary>
        /// C# representation of FsBallPlacementData_t
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BallPlacementData
        {
            /// Device pixels of the LCD (width)
            public int lcd_width;

            /// Device pixels of the LCD (height)
            public int lcd_height;

            /// FsTrapezoid_t left hander which is the out of bounds region for left handers
            public TrapezoidStruct leftHanderTrap;

            /// FsTrapezoid_t left hander which is the out of bounds region for right handers
            public TrapezoidStruct rightHanderTrap;
        }

        /// <summary>
        /// Structure containg the LaunchMonitorStatus
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LaunchMonitorStatus
        {
            /// LM firmware version.
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
            public string FirmwareVers;

            /// Serial number of LM
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 30)]
            public string SerialNum;

            /// Hardware version of LM
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 10)]
            public string HardwareVers;

            /// Status flags (LM_STATUS_CONNECTED, LM_STATUS_DISCONNECTED)
            public uint StausFlags;

            /// Launch monitor index. Used for systems that have more than one Launch Monitor connected.
            public int LMIndex;
        }

        /// <summary>
        /// Launch Monitor Event IDs that end up in EventCallback events
        /// </summary>
        public enum SimulatorEventId
        {
            /// Event not intialized/unkown
            Unknown = 0,

            /// Shot data received
            ShotReceived = 1,

            /// Shot impact screen received
            ScreenImpact = 2,

            /// Spin data received
            SpinReceived = 3,

            /// Launch monitor status changed
            LaunchMonitorStatusChanged = 4,

            /// HMT data received
            HmtDataReceived = 5,
        };

        /// <summary>
        /// Structure containg shot data relayed back from the underlying simulator
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ShotData
        {
            /// Simulator event ID
            public SimulatorEventId EventID;

            /// X Starting position (Meters)
            public double XstartMeters;

            /// Y Starting position (Meters)
            public double YstartMeters;

            /// Z Starting position (Meters)
            public double ZstartMeters;

            /// Azimuth Angle (Degrees)
            public double AzimuthDegrees;

            /// Elevation Angle (Degrees)
            public double ElevationDegrees;

            /// BallSpeed Meters/Second
            public double SpeedMetersPerSecond;

            /// Back spin RPM
            public double BackSpinRpm;

            /// Side spin RPM
            public double SideSpinRpm;

            /// Total spin RPM
            public double TotalSpinRpm;

            /// Time in seconds since ball contact was detected by the hit detect algorithm 
            public double SecondsSinceContact;

            /// Shot ID for the this shot. Start a 1 and increments by 1 with each shot.
            ///  
            /// This is different from a Sequence Number. Shot ID will only increment by 1, while sequence
            /// number is guaranteed to be unique for every shot received. Deleted shots and Swing throughs
            /// (shot decision = 1 detected club too slow)
            public int ShotID;

            /// The physical Launch Monitor that detected the event
            public int LMIndex;
        }

        /// <summary>
        /// Shot counter count data
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct RechargeableShotCountData
        {
            /// Shot count data
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string CountData;
        }

        /// <summary>
        /// Shot counter count data
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct QueryShotCounterData
        {
            /// Shot count state data
            public int shot_counter_state;

            /// Shots remaining
            public int shots_remaining;
        }

        /// <summary>
        /// Structure containg spin data relayed back from the underlying simulator
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SpinData
        {
            /// Simulator event IO
            public SimulatorEventId EventID;
                        
            /// Back (rotation about Y)  spin RPM
            public double BackSpinRpm;

            /// Side ( rotation about Z) spin RPM
            public double SideSpinRpm;

            /// Total spin RPM
            public double TotalSpinRpm;

            /// Shot ID for the this spin refinement. This indicates which shot (via ID) the spin refinement
            /// is for and can be matched to shot examined via GetLastShotData call to verify the ID's match.
            /// 
            /// If the Shot ID in the return spin data is &lt;= 0 then the spin data is not for a detected shot and 
            /// is not for a put event. 
            /// 
            /// This could possibly happen if a shot has already been given a spin update and new spin data has been
            /// calculated and passed through
            public int ShotID;

            /// The physical Launch Monitor that detected the event
            public int LMIndex;
        }

        /// <summary>
        /// Structure containing impact on screen data relayed back from the underlying simulator
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ScreenImpactData
        {
            /// Simulator event ID
            public SimulatorEventId EventID;

            /// True if the ball will impact the screen. False if indeterminate.
            public bool ImpactScreen;

            /// X Impact Position (Meters)
            public double XPosOnScreen;

            /// Y Impact Position (Meters)
            public double YPosOnScreen;

            /// Z Impact Position (Meters)
            public double ZPosOnScreen;

            /// Time in seconds from ball contact until ball impact would occur on the screen
            /// The time is only valid if ImpactScreen is true.
            /// 
            /// NOTE: the TimeToImpactMs is the time predicted from the data collecte on the ball launch.
            /// The underlying simulator relative to the actual time when the ball reached the ball imapct screen. 
            /// This time will continue to change during the ball flight until the ball actually reaches the 
            /// impact screen. For example, a better spin refinment could change the time at which the ball
            /// would travel 7 meters (to create an IMPACT_WALL event).
            /// 
            /// If an impact position is needed closer in time to when the ball actually impacts the screen, then
            /// use the GetBallFlightSegment followed by a GetBallPositionAtScreen, using the last ball position 
            /// received from the simulator.
            /// 
            /// NOTE: Some products don't send this value.  If the product doesn't send the value, it is
            /// set to FS_NOT_AVAILABLE 
            /// This value should only be read.  At this time writing to is not supported.
            public double TimeToImpactMs;

            /// Azimuth angle in degrees when the ball reaches the screen
            public double AzimuthDegreesAtScreen;

            /// Elevation angel in degress when the ball reaches the screen
            public double ElevationDegreesAtScreen;

            /// Speed in meters per second when the ball reaches the screen 
            public double SpeedMetersPerSecondAtScreen;

            /// Back spin rotation about Y axis at the time of screen impact
            public double BackSpinRpm;

            /// Side spin rotation about Z axis at the time of screen impact
            public double SideSpinRpm;

            /// Total spin at time of screen impact
            public double TotalSpinRpm;

            /// Shot ID for the this event. This indicates which shot (via ID) the screen impact event
            /// is for and can be matched to shot examined via GetLastShotData call to verify the ID's match.
            /// 
            /// If the Shot ID in the return spin data is &lt;= 0 then the spin data is not for a detected shot and 
            /// is not for a put event. 
            /// 
            /// This could possibly happen if a shot has already been given a spin update and new spin data has been
            /// calculated and passed through
            public int ShotID;

            /// The physical Launch Monitor that detected the event
            public int LMIndex;

            /// Time in ms since club contact detected until the ball would impact the screen. Use TimeToImpactMs instead.
            /// 
            /// NOTE: Some products don't send this value.  If the product doesn't send the value, it is
            /// set to FS_NOT_AVAILABLE 
            /// 
            /// This value should only be read.  At this time writing to is not supported.
            /// <remarks>
            /// This is exactly the same as TimeToImpactMs and is included for symmetry in accessing
            /// timing values among all data sent with impact.
            /// 
            /// WARNING: Should never need to use this and if you are depending on it, you likely are
            /// using this SDK incorrectly. Refer to remarks for TimeToImpactMs for more information on
            /// this issue.
            /// </remarks>
            public double TimeFromContactToScreenMs;
        }

        /// <summary>
        /// Structure containg head measurement information captured by the LaunchMonitor.
        /// </summary>
        /// <remarks>
        ///  replaces <see cref="HeadMeasurementDataReplay"/>
        /// </remarks>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct HeadMeasurementData
        {
            /// Simulator event ID
            public SimulatorEventId EventID;

            /// SPEED - Club head speed (mph)
            public double Speed;

            /// V_PATH - Club lie angle, club toe down is negative (degrees)
            public double VPath;

            /// H_PATH Path of club head (deg).  Positive is towards toe of club
             public double HPath;

            /// FACE_ANGLE Degrees club face open towards toe (relative to V_PATH).  Positive open to toe of club (degrees)
            public double FaceAngle;

            /// LIE - Lie of face.  Positive is toe down (degrees)
            public double Lie;

            /// LOFT - Grip loft of club (degrees)
            public double Loft;

            /// H_IMPACT - Horizontal offset of ball contact from center (OFFSET) of club face.
            ///            Negative is towards heel of club (inches)
            public double HImpact;

            /// V_IMPACT -  Vertical offset of ball contact from center (BULGE) of club face.
            ///            Negative is towards sole of club (Inches)
            public double VImpact;

            /// F_AXIS_DEGREES -  F-Axis angle (angle of force line relative to centerline (line from heel to toe). degrees. This value 
            ///            only has mixed support. Only the vision system suppports F_AXIS. OptiTrack does not 
            ///            support F_AXIS and will always see FS_NOT_AVAIABLE
            public double FAxisDegrees;

            /// EFFECTIVE_LOFT_DEGREES - Effective loft of face (degrees)
            public double EffectiveLoftDegrees;

            /// STABLE_TOP_X_MM - The X location of the top edge center of the detection boundary on the club face (millimeters).
            public double StableTopXMm;

            /// STABLE_TOP_Y_MM - The Y location of the top edge center of the detection boundary on the club face (millimeters).
            public double StableTopYMm;

            /// STABLE_MID_X_MM - The X location of the middle edge center of the detection boundary on the club face (millimeters).
            public double StableMidXMm;

            /// STABLE_MID_Y_MM - The Y location of the middle edge center of the detection boundary on the club face (millimeters).
            public double StableMidYMm;

            /// STABLE_BOT_X_MM - The X location of the bottom edge center of the detection boundary on the club face (millimeters).
            public double StableBotXMm;

            /// STABLE_BOT_Y_MM - The Y location of the bottom edge center of the detection boundary on the club face (millimeters).
            public double StableBotYMm;

            /// STABLE_HEEL_X_MM - The X location of the heel edge center of the detection boundary on the club face (millimeters).
            public double StableHeelXMm;

            /// STABLE_HEEL_Y_MM - The Y location of the heel edge center of the detection boundary on the club face (millimeters).
            public double StableHeelYMm;

            /// Club closing rate in deg/s
            public double ClosingRateDegSec;

            /// Club speed at ball impact in mph
            public double ClubSpeedAtImpactMPH;

            /// SHOT_ID - The shot id for which the head measurements belong to. This could be used to match with shot results.
            public int ShotID;

            /// The physical Launch Monitor that detected the event
            public int LMIndex;
        }

        /// <summary>
        /// Structure containing dynamic adjusmtnets to the detection planend and ball incidence.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SimulatorDynamicAdjustment
        {
            /// LM serial number
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
            public string LmSerialNum;

            /// New azimuth adjustment 
            public double NewAzimuthAdjust;

            /// New elvation adjustment (degrees)
            public double NewElevationAdjust;

            /// New rotate (around y) angle adjustmen
            public double NewRotateAdjust;
        } 

        /// <summary>
        /// Union of event arguments returned by the EventCallback
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        public struct SimulatorEventInfo
        {
            /// Simulator event ID
            [FieldOffset(0)]
            public SimulatorEventId EventID;

            /// Shot details if calling event is ShotReceived
            [FieldOffset(4)]
            public ShotData Shot;

            /// Spin details if calling event is SpinReceived
            [FieldOffset(4)]
            public SpinData ShotSpin;

            /// Screen Impact details if calling event is ScreenImpact
            [FieldOffset(4)]
            public ScreenImpactData ScreenImpact;
        }

        /// <summary>
        /// A ball position of a simulated ball flight
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BallPosition
        {
            /// <summary>
            /// Time in seconds for which the other values are valid
            /// </summary>
            /// <value>In seconds</value>
            /// <code>
            /// double timeInSeconds = FsBallPosition_t.Time;
            /// </code>
            public double Time;

            /// <summary>
            /// Current X position of ball (meters)
            /// </summary>
            public float X;

            /// <summary>
            /// Current Y position of ball (meters)
            /// </summary>
            public float Y;

            /// <summary>
            /// Current Z position of ball (meters)
            /// </summary>
            public float Z;

            /// <summary>
            /// Current velocity along X axis
            /// </summary>
            public float Vx;

            /// <summary>
            /// Current velocity along Y axix
            /// </summary>
            public float Vy;

            /// <summary>
            /// Current velocity along Z axis
            /// </summary>
            public float Vz;

            /// <summary>
            /// Current Spin (RPM)
            /// </summary>
            public float S;

            /// <summary>
            /// Valid Spin, 1 = TRUE, 0 = FALSE
            /// </summary>
            public ushort Spin;

            /// <summary>
            /// Ball in use, 1 = TRUE, 0 = FALSE
            /// </summary>
            public ushort InUse;
        }

        #endregion
        #region Function Declartions
        /// <summary>
        /// Retrieve the current SDK version 
        /// </summary>
        /// <param name="version">this will contain the current SDK version upon return</param>
        /// <returns>FS_RESULT code</returns>
        [DllImport(@"ForesightAccessDLL.dll", CharSet = CharSet.Unicode)]
        private static extern int FS_GetForesightVersion(StringBuilder version, int maxLength);

        /// <summary>
        /// Wrapper around the ForesightSDK method GetForesightVersion
        /// </summary>
        /// <param name="version">this will contain the current SDK version upon return</param>
        /// <returns>FS_RESULT code</returns>
        public static int GetVersionString(ref string version)
        {
            // The capacity of 250 and the maxLength passed below must stay equal. The native side
            // is told it may write up to that many characters.
            StringBuilder sb = new StringBuilder(250);
            // version is null unless the call succeeds, so callers can test either the return code
            // or the string.
            version = null;

            // CharSet.Unicode marshals the StringBuilder as a UTF-16 buffer.
            int retVal = FS_GetForesightVersion(sb, 250);
            if (retVal == FS_SUCCESS)
            {
                // The text is copied out only on FS_SUCCESS. On failure the buffer contents are
                // discarded.
                version = sb.ToString();
            }

            // The raw FS_RESULT is returned without throwing, unlike the flight wrappers.
            return retVal;
        }

        /// <summary>
        /// Initializes the Foresight Golf Simulator API
        /// </summary>
        /// <param name="configDirPath">
        /// Full path to a config directory containing a correct configuration file.
        /// </param>
        /// <param name="flags">
        /// Not used at this time. Use the default value of 0 unless specified at a later date
        /// </param>
        /// <returns>
        /// A FS_RESULT  return code indicating the success/failure of the attempt 
        /// to initialize the away. See  (NationalForesightAccessSDKUserGuide.pdf ) 
        /// for the FS_RESULT return codes
        /// </returns>
        /// <remarks>
        /// This routine must be called before any other Foresight SDK functions can be called. Routine sets up the interface and 
        /// connects to the launch monitor. Launch monitor attributes can be configured using the Configuration file located in 
        /// the directory referenced by the ConfigDirPath function parameter
        /// </remarks>
        [DllImport(@"ForesightAccessDLL.dll", CharSet = CharSet.Unicode)]
        private static extern int FS_Initialize(StringBuilder configDirPath, uint flags, StringBuilder username, StringBuilder password);

        /// <summary>
        /// Initializes the Foresight Golf Simulator API
        /// </summary>
        /// <param name="configDir">
        /// Full path to a config directory containing a correct configuration file.
        /// </param>
        /// <param name="flags">
        /// Not used at this time. Use the default value of 0 unless specified at a later date
        /// </param>
        /// <param name="username">
        /// Username to use for authentication
        /// </param>
        /// <param name="password">
        /// Password to use for authentication
        /// </param>
        /// <returns>
        /// A FS_RESULT  return code indicating the success/failure of the attempt 
        /// to initialize the away. See  (NationalForesightAccessSDKUserGuide.pdf ) 
        /// for the FS_RESULT return codes
        /// </returns>
        /// <remarks>
        /// This routine must be called before any other Foresight SDK functions can be called. Routine sets up the interface and 
        /// connects to the launch monitor. Launch monitor attributes can be configured using the Configuration file located in 
        /// the directory referenced by the ConfigDirPath function parameter
        /// </remarks>
        public static int Initialize(string configDir, uint flags, string username, string password)
        {
            // A null string gives an empty StringBuilder, so a null argument reaches native code
            // as an empty string.
            StringBuilder sb = new StringBuilder(configDir);
            StringBuilder sbUser = new StringBuilder(username);
            StringBuilder sbPw = new StringBuilder(password);

            // All three strings are passed as UTF-16 buffers because of CharSet.Unicode on the
            // import.
            return FS_Initialize(sb, flags, sbUser, sbPw);
        }

        /// <summary>
        /// Initializes the Foresight Golf Simulator API. Does not authenticate.
        /// </summary>
        /// <param name="configDir">
        /// Full path to a config directory containing a correct configuration file.
        /// </param>
        /// <param name="flags">
        /// Not used at this time. Use the default value of 0 unless specified at a later date
        /// </param>
        /// <returns>
        /// A FS_RESULT  return code indicating the success/failure of the attempt 
        /// to initialize the away. See  (NationalForesightAccessSDKUserGuide.pdf ) 
        /// for the FS_RESULT return codes
        /// </returns>
        /// <remarks>
        /// This routine must be called before any other Foresight SDK functions can be called. Routine sets up the interface and 
        /// connects to the launch monitor. Launch monitor attributes can be configured using the Configuration file located in 
        /// the directory referenced by the ConfigDirPath function parameter
        /// </remarks>
        public static int Initialize(string configDir, uint flags)
        {
            // Empty user name and password buffers are sent in place of credentials.
            return FS_Initialize(new StringBuilder(configDir), flags, new StringBuilder(""), new StringBuilder(""));
        }

        /// <summary>
        /// This function is collective with FS_Initialize. However, this routine can be called first to relieve the Golf Simulator
        /// application of the burden for building a custom configuration file.
        /// </summary>
        /// <param name="configDirPath">
        /// The path to the config file
        /// </param>
        /// <returns>Any FS_RESULT code. Success is FS_SUCCESS</returns>
        /// <remarks>
        /// This function constructs a valid config file and installs it into the
        /// specified configDirPath.  If another valid (same version) configuration file exists in the
        /// configDirPath, then no operation occurs.  This function uses the same mechanism
        /// that the foresight_ctrl.exe program uses to veify the existing configuration file and if
        /// not present loads the configuration from the compiled configuration data
        /// </remarks>
        [DllImport(@"ForesightAccessDLL.dll", CharSet = CharSet.Unicode)]
        private static extern int FS_InitConfiguration(StringBuilder configDirPath);

        /// <summary>
        /// Shuts down the interface to the underlying Launch Monitor.
        /// </summary>
        /// <param name="reserved"></param>
        /// <returns>
        /// A FS_RESULT  return code indicating the success/failure of the attempt 
        /// to initialize the away. See  (NationalForesightAccessSDKUserGuide.pdf ) 
        /// for the FS_RESULT return codes
        /// </returns>
        /// <remarks>
        /// The reserved parameter should always be set to 0
        /// </remarks>
        [DllImport(@"ForesightAccessDLL.dll")]
        private static extern int FS_Shutdown(uint reserved);

        /// <summary>
        /// Shutdown and unintializes the underlying Launch Monitor
        /// </summary>
        /// <returns>
        /// A FS_RESULT  return code indicating the success/failure of the attempt 
        /// to initialize the away. See  (NationalForesightAccessSDKUserGuide.pdf ) 
        /// for the FS_RESULT return codes
        /// </returns>
        public static int ShutDown()
        {
            // The reserved argument is always 0 here.
            return FS_Shutdown(0);
        }

        /// <summary>
        ///  Retrieves the HMT serial number.  
        /// </summary>
        /// <param name="lmIndex">
        /// Launch Monitor Index. Is 0 for systems with single Launch Monitor. For systems with
        /// more that one Launch Monitor, Specifies the Launch Monitor that data is returned for 
        /// </param>
        /// <param name="hmtSerialNumber">
        /// HMT serial number (0xFFFFFFFF if not available). If the API is not initialized,
        /// then 0xFFFFFFFF is returned.
        /// </param>
        /// <returns>
        /// Any FS_RESULT code. Success is FS_SUCCESS
        /// </returns>
        [DllImport(@"ForesightAccessDLL.dll")]
        private static extern int FS_GetHMTSerialNumber(int lmIndex, ref int hmtSerialNumber);

        /// <summary>
        ///  Retrieves the HMT serial number. 
        /// 
        /// Example:
        ///   <code>
        ///     string hmt;
        ///     int serial = 0;
        ///     ForesightSdk.GetHMTSerialNumber(0, ref serial);
        ///     if (serial > 0)
        ///     {
        ///        hmt = serial.ToString();
        ///     }
        ///   </code>
        /// </summary>
        /// <param name="lmIndex">
        /// Launch Monitor Index. Is 0 for systems with single Launch Monitor. For systems with
        /// more that one Launch Monitor, Specifies the Launch Monitor that data is returned for 
        /// </param>
        /// <param name="hmtSerialNumber">
        /// HMT serial number placed on success
        /// </param>
        /// <returns>
        /// Any FS_RESULT code. Success is FS_SUCCESS
        /// </returns>
        public static int GetHMTSerialNumber(int lmIndex, ref int hmtSerialNumber)
        {
            // The result code is passed through unchanged. hmtSerialNumber holds whatever the
            // native side wrote.
            return FS_GetHMTSerialNumber(lmIndex, ref hmtSerialNumber);
        }

        /// <summary>
        /// Routine to change the Foresight Configuration file.
        /// </summary>
        /// <param name="configFile">
        /// The path to the configuration file
        /// </param>
        /// <returns>
        /// A FS_RESULT  return code indicating the success/failure of the attempt 
        /// to initialize the away. See  (NationalForesightAccessSDKUserGuide.pdf ) 
        /// for the FS_RESULT return codes
        /// </returns>
        public static int InitConfigurationFile(string configFile)
        {
            // The path is passed as a UTF-16 buffer. The native code is returned without throwing.
            return FS_InitConfiguration(new StringBuilder(configFile));
        }

        /// <summary>
        /// EVENT HANDLING OVERVIEW
        /// 
        /// Event handling and notification is provided by 
	    /// the Foresight Access SDK 
        /// </summary>
        /// <remarks>The C++ header file refers to this as FsEventCallback_t, a pointer to a routine </remarks>
        public delegate int FsEventCallback(IntPtr pEventInfo, IntPtr pContext);

        /// <summary>
        /// Declaration of FS_SetEventCallback
        /// </summary> 
        /// <param name="eventCallack">
        /// Routinw to receieve notification
        /// </param>
        /// <param name="pContext">
        /// Context value passed to the SDK.
        /// </param>
        /// <returns>
        /// A FS_RESULT  return code indicating the success/failure of the attempt 
        /// to initialize the away. See  (NationalForesightAccessSDKUserGuide.pdf ) 
        /// for the FS_RESULT return codes
        /// </returns>
        [DllImport(@"ForesightAccessDLL.dll")]
        private static extern int FS_SetEventCallback(FsEventCallback eventCallack, IntPtr pContext);

        /// <summary>
        /// Sets a callback when an event occurs
        /// </summary>
        /// <param name="eventCallback">
        /// Routinw to receieve notification
        /// </param>
        /// <returns>
        /// A FS_RESULT  return code indicating the success/failure of the attempt 
        /// to initialize the away. See  (NationalForesightAccessSDKUserGuide.pdf ) 
        /// for the FS_RESULT return codes
        /// </returns>
        /// <remarks>
        /// In the C++ header the pContext is not documented, even
        /// though the current C++ function signature expects a value. A fixed
        /// placeholder value is sent.
        /// </remarks>
        public static int SetEventCallback(FsEventCallback eventCallback)
        {
            // The native side receives this pointer only as an opaque context value; this wrapper
            // never dereferences it. The native library keeps a pointer to the delegate, so the
            // caller must hold a reference to eventCallback for as long as callbacks can arrive.
            // Otherwise the garbage collector may collect it.
            IntPtr ignore = new IntPtr(23);
            return FS_SetEventCallback(eventCallback, ignore);
        }

        /// <summary>
        /// Declaration of FS_GetLaunchMonitorStatus
        /// </summary>
        /// <param name="launchMonitorIndex">
        /// Launch Monitor Index. Is 0 for systems with single Launch Monitor. For systems with
        /// more that one Launch Monitor, Specifies the Launch Monitor that data is returned 
        /// </param>
        /// <param name="launchMonitorStatus">
        /// Structure containing the Launch Monitor Status
        /// </param>
        /// <returns>
        /// A FS_RESULT  return code indicating the success/failure of the attempt 
        /// to initialize the away. See  (NationalForesightAccessSDKUserGuide.pdf ) 
        /// for the FS_RESULT return codes
        /// </returns>
        [DllImport(@"ForesightAccessDLL.dll")]
        private static extern int FS_GetLaunchMonitorStatus(int launchMonitorIndex, ref LaunchMonitorStatus launchMonitorStatus);

        /// <summary>
        /// Retrieves the Launch Monitor status.  Is used for determining the
        /// configuration of the Launch Monitor and whether it is connected or not.
        /// </summary>
        /// <param name="lmIndex">
        /// Launch Monitor Index. Is 0 for systems with single Launch Monitor. For systems with
        /// more that one Launch Monitor, Specifies the Launch Monitor that data is returned 
        /// </param>
        /// <param name="lmStatus">
        /// Structure containing the Launch Monitor Status
        /// </param>
        /// <returns>
        /// A FS_RESULT  return code indicating the success/failure of the attempt 
        /// to initialize the away. See  (NationalForesightAccessSDKUserGuide.pdf ) 
        /// for the FS_RESULT return codes
        /// </returns>
        /// <remarks>
        /// This should be called right after Initialize if it is desired to disply the firmware version,
        /// serial number or hardware version of the Launch Monitor.
        /// It should also be called periodically throughout the application if it is of interest to display
        /// whether the Launch Monitor is connected to the application.
        /// </remarks>
        public static int GetLaunchMonitorStatus(int lmIndex, ref LaunchMonitorStatus lmStatus)
        {
            // lmStatus is filled in place. Its strings are fixed-size character fields of 20, 30
            // and 10 characters under ByValTStr.
            return FS_GetLaunchMonitorStatus(lmIndex, ref lmStatus);
        }


        /// <summary>
        /// Declaration of FS_GetBallFlight
        /// </summary>
        /// <param name="LaunchConditions">
        /// Pointer to the initial conditions of ball flight. Coordinate system see SIMULATION PARAMETER MODEL.
        /// </param>
        /// <param name="StartingTime_seconds">
        /// From  0 (launch impact) through end of simulaiton time. Note that some launch conditions are so unusual
        /// that the ball velocity may never be zero (nearly undefined trajectories).
        /// </param>
        /// <param name="TimeInterval_seconds">
        /// Desired time interval between returned data for each ball position.  Can be less than integration time step which is currently 1 millisecond (0.001 sec)
        /// 
        /// If the TimeInterval_seconds is 0, and the ball flight is still on going, only one ball position is returned - the ball position corresponding to the StartingTime_seconds 
        /// passed in. If the TimeInterval_seconds is larger than one iteration time step, intermediate trajectory points that would be returned had TimeInterval_seconds 
        /// been sufficiently small are not returned.
        /// </param>
        /// <param name="FlightDatabuffer">
        /// A pointer to FlightDatabuffer array the size BufferCapacity, to be filled in by the function with the ball position data.
        /// </param>
        /// <param name="BufferCapacity">
        /// Capacity of the buffer pointed to by FlightDataBuffer.
        /// </param>
        /// <param name="NumberOfBallPositionsGenerated">
        /// Filled in by the function with the number of ball positions returned in FlightDatabuffer.
        /// </param>
        /// <param name="ClipAfterImpact">
        /// If False, the trajectory is simulated beyond ball contact of an artificial grid plane (to z == 0 to get the true landing point)
        /// </param>
        /// <returns>
        /// A FS_RESULT  return code indicating the success/failure of the attempt 
        /// to initialize the away. See  (NationalForesightAccessSDKUserGuide.pdf ) 
        /// for the FS_RESULT return codes
        /// </returns>
        /// <remarks>
        /// Returns position, velocity and spin arrays on the ball. All the same units as in BallFlightStart
        /// </remarks>
        [DllImport(@"ForesightAccessDLL.dll")]
        private static extern int FS_GetBallFlight(IntPtr LaunchConditions, double StartingTime_seconds, double TimeInterval_seconds,
            [In, Out] BallPosition[] FlightDatabuffer, int BufferCapacity, ref int NumberOfBallPositionsGenerated,
            bool ClipAfterImpact);

        /// <summary>
        /// Declaration of GetBallFlight
        /// </summary>
        /// <param name="in_LaunchConditions">
        /// Pointer to the initial conditions of ball flight. Coordinate system see SIMULATION PARAMETER MODEL.
        /// </param>
        /// <param name="in_StartingTime_seconds">
        /// From  0 (launch impact) through end of simulaiton time. Note that some launch conditions are so unusual
        /// that the ball velocity may never be zero (nearly undefined trajectories).
        /// </param>
        /// <param name="in_TimeInterval_seconds">
        /// Desired time interval between returned data for each ball position.  Can be less than integration time step which is currently 1 millisecond (0.001 sec)
        /// 
	    /// If the TimeInterval_seconds is 0, and the ball flight is still on going, only one ball position is returned - the ball position corresponding to the StartingTime_seconds 
	    /// passed in. If the TimeInterval_seconds is larger than one iteration time step, intermediate trajectory points that would be returned had TimeInterval_seconds 
	    /// been sufficiently small are not returned.
        /// </param>
        /// <param name="in_FlightDataBuffer">
        /// Filled in by the function with the ball position data.
        /// </param>
        /// <param name="in_NumberOfBallPositionsGenerated">
        /// Filled in by the function with the number of ball positions returned in FlightDatabuffer.
        /// </param>
        /// <param name="in_ClipAfterImpact">
        /// If False, the trajectory is simulated beyond ball contact of an artificial grid plane (to z == 0 to get the true landing point)
        /// </param>
        /// <returns>
        /// A FS_RESULT  return code indicating the success/failure of the attempt 
        /// to initialize the away. See  (NationalForesightAccessSDKUserGuide.pdf ) 
        /// for the FS_RESULT return codes
        /// </returns>
        public static int GetBallFlight(BallFlightStart in_LaunchConditions, float in_StartingTime_seconds,
            float in_TimeInterval_seconds, BallPosition[] in_FlightDataBuffer, 
            ref int in_NumberOfBallPositionsGenerated, bool in_ClipAfterImpact = false)
        {
            // With Pack = 1, BallFlightStart is eight doubles, so SizeOf gives 64 bytes. That
            // block holds a copy of the launch conditions that the native side reads through a raw
            // pointer.
            IntPtr ptrLaunchConditions = Marshal.AllocHGlobal(Marshal.SizeOf(in_LaunchConditions));
            // fDeleteOld is false because the freshly allocated block holds no earlier structure
            // to release.
            Marshal.StructureToPtr(in_LaunchConditions, ptrLaunchConditions, false);

            // Capacity comes from the array length, so the native side can fill at most that many
            // positions. The count it returns in in_NumberOfBallPositionsGenerated tells how many
            // entries are valid.
            int bufCapacity = in_FlightDataBuffer.Length;

            try
            {
                // The float start time and interval widen to the double parameters of the native
                // signature. For example, 0.1f arrives as 0.100000001490116.
                int retval = FS_GetBallFlight(
                                ptrLaunchConditions,
                                in_StartingTime_seconds,
                                in_TimeInterval_seconds,
                                in_FlightDataBuffer,
                                bufCapacity,
                                ref in_NumberOfBallPositionsGenerated,
                                in_ClipAfterImpact
                                );

                // ThrowIfError throws for most failure codes. FS_CALL_BUSY, FS_NOT_IMPLEMENTED and
                // any unlisted code return normally, so callers still need the returned value.
                ThrowIfError(retval);
                return retval;
            }
            finally
            {
                // The finally block frees the unmanaged copy on every path, including when
                // ThrowIfError throws.
                if (ptrLaunchConditions != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptrLaunchConditions);
                }
            }
        }

        /// <summary>
        /// Declaration of FS_GetBallFlightSegment.
        /// </summary>
        /// <param name="requestedStartTimeInSec">
        /// Starting time in seconds for the first point to be returned. Must be at least 0.001 seconds (1 ms).
        /// Refer to simulation duration remarks
        /// </param>
        /// <param name="timeIncrementInSec">
        /// Time in seconds between successive ball positions. If 0 is passed, then only 1 position is returned
        /// at time startTime. If >0 then multiple return positions are produced. The actual increment between
        /// calls may be slightly different to due to numeric integration time steps
        /// </param>
        /// <param name="outputArray">
        /// Return ball positions
        /// </param>
        /// <param name="nBallsRequested">
        /// Number of postions requested by the applicationt
        /// </param>
        /// <param name="pNumberBallPositionsReturned">
        /// Retruns the number of positions actualy  returned in the buffer
        /// </param>
        /// <remarks>References to BallPosition will be mapped to an FSBallPosition_t</remarks>
        [DllImport(@"ForesightAccessDLL.dll")]
        private static extern int FS_GetBallFlightSegment(double requestedStartTimeInSec,
                double timeIncrementInSec,
                [In, Out]BallPosition[] outputArray,
                int nBallsRequested,
                ref int pNumberBallPositionsReturned);

        /// <summary>
        /// This function returns ball flight data.
        /// </summary>
        /// <param name="startTime">
        /// Starting time in seconds for the first point to be returned. Must be at least 0.001 seconds (1 ms).
        /// Refer to simulation duration remarks
        /// </param>
        /// <param name="timeIncr">
        /// Time in seconds between successive ball positions. If 0 is passed, then only 1 position is returned
        /// at time startTime. If >0 then multiple return positions are produced. The actual increment between
        /// calls may be slightly different to due to numeric integration time steps
        /// </param>
        /// <param name="ballPositions">
        /// Returns ball postions
        /// </param>
        /// <param name="numReturnedPositions">
        /// Retruns the number of positions actualy  returned in the buffer
        /// </param>
        /// <returns>
        /// The return value is FS_SUCCESS on success, or any other value from the FS_RESULT type
        /// enumeration. Refer to the enumeration documentation on the individual values returned.
        /// </returns>
        public static int GetBallFlightSegment(double startTime, float timeIncr,
             BallPosition[] ballPositions, ref int numReturnedPositions)
        {
            // The array length is sent as the number of positions requested, so the array size
            // bounds the output. The timeIncr float widens to double on the call.
            int retVal = FS_GetBallFlightSegment(startTime, timeIncr, ballPositions, ballPositions.Length,
                ref numReturnedPositions);

            // Only the codes listed in ThrowIfError become exceptions. Any other value is returned
            // to the caller.
            ThrowIfError(retVal);
            return retVal;
        }

        /// <summary>
        /// Declaration of FS_StartBallFlight.
        /// </summary>
        /// <param name="ballFlightStart">
        /// Describes parameters of ball flight
        /// </param>
        /// <returns>
        /// The return value is FS_SUCCESS on success, or any other value from the FS_RESULT type
        /// enumeration. 
        /// </returns>
        /// <remarks>
        /// Is the read trajectory data mode that can be utilized after a shot has occured, but before the Simulator had
        /// started. By starting the read trajectory mode, the end of the
        /// ball flight in the absense of bounce, and also the carry are known for the ball.
        /// </remarks>
        [DllImport(@"ForesightAccessDLL.dll")]
        private static extern int FS_StartBallFlight(IntPtr ballFlightStart);


        /// <summary>
        /// This function starts the read trajectory mode using specified parameters of ball flight.
        /// </summary>
        /// <param name="initialBallStart">
        /// ball start positions to test
        /// </param>
        /// <returns>
        /// The return value is FS_SUCCESS on success, or any other value from the FS_RESULT type
        /// enumeration
        /// </returns>
        /// <remarks>
        /// Is the read trajectory data mode that can be utilized after a shot has occured, but before the Simulator has
        /// started. By starting the read trajectory mode, the end of the
        /// ball flight in the absense of bounce, and also the carry are known for the ball.
        /// </remarks>
        public static int StartBallFlight(BallFlightStart initialBallStart)
        {
            // The launch conditions are copied into a 64-byte unmanaged block, since the native
            // signature takes a pointer rather than a marshalled struct.
            IntPtr ptrInitialStart = Marshal.AllocHGlobal(Marshal.SizeOf(initialBallStart));
            Marshal.StructureToPtr(initialBallStart, ptrInitialStart, false);

            try
            {
                int retVal = FS_StartBallFlight(ptrInitialStart);
                // Busy and not-implemented codes are returned rather than thrown. See
                // ThrowIfError.
                ThrowIfError(retVal);
                return retVal;
            }
            finally
            {
                // The unmanaged block is freed whether FS_StartBallFlight fails, succeeds or
                // ThrowIfError throws.
                if (ptrInitialStart != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptrInitialStart);
                }
            }
        }

        /// <summary>
        /// Set the wind speed, direction and air pressure for ball flight. Will be the setting of All SDk clients
        /// that obtain their ball flight information from the SDK (Golf Simulato Interface)
        /// </summary>
        /// <param name="windSpeedInMetersPerSec">
        /// Wind speed component that is normal to the extended net and aligned with the launch line (meters per second).
        /// </param>
        /// <param name="windDirDeg">
        /// Angle in degrees that is the direction of the wind relative to the downrange axis.
        /// </param>
        /// <param name="airPressure">
        /// Pressure of air (inches of mercury)
        /// </param>
        /// <returns>
        /// The return value is FS_SUCCESS on success, or any other value from the FS_RESULT type
        /// enumeration. Refer to the enumeration documentation on the individual values returned.
        /// </returns>
        [DllImport(@"ForesightAccessDLL.dll")]
        private static extern int FS_SetBallFlightEnvironment(float windSpeedInMetersPerSec,
            float windDirDeg, float airPressure);

        /// <summary>
        /// Set the wind speed, direction and air pressure for ball flight. Will be the setting of All SDk clients
        /// that obtain their ball flight information from the SDK (Golf Simulato Interface)
        /// </summary>
        /// <param name="windSpeedInMetersPerSec">
        /// Wind speed component that is normal to the extended net and aligned with the launch line (meters per second).
        /// </param>
        /// <param name="windDirDeg">
        /// Angle in degrees that is the direction of the wind relative to the downrange axis.
        /// </param>
        /// <param name="airPressure">
        /// Pressure of air (inches of mercury)
        /// </param>
        /// <returns>
        /// The return value is FS_SUCCESS on success, or any other value from the FS_RESULT type
        /// enumeration. Refer to the enumeration documentation on the individual values returned.
        /// </returns>
        public static int SetBallFlightEnvironment(float windSpeedInMetersPerSec, float windDirDeg, float airPressure)
        {
            // The values pass straight through with no range checks in this wrapper. The return
            // code is not turned into an exception.
            return FS_SetBallFlightEnvironment(windSpeedInMetersPerSec, windDirDeg, airPressure);
        }

        /// <summary>
        /// Returns the head measurement and ball flight parameters associated with the most recent shot.
        /// </summary>
        /// <returns>
        /// Returns the instance of structure FsReplayPacket_t. This is a packet that contains the necessary information
        /// to reconstruct a shot. Specifically, the return members XStartMeters, YStartMeters, ZStartMeters, Ball speed in meters/sec, 
        /// Elevation angle (deg.), azimuth angle (deg.), BackSpin in RPM (RPM), SideSpin in RPM (RPM).
        /// 
        /// See   FS_GetBallFlight for how to use these parameters for use with ball flight outside of Simulator use
        /// </returns>
        /// <remarks>
        /// This function returns the head measurement and ball flight parameters associated with the 
        /// most recent shot. To replay a shot, call this function immediately upon receipt of a Launch Monitor event of type eFsShotReceived. 
        /// The data can then be stored off and passed to the function FS_GetBallFlight at a later time.
        /// 
        /// NOTE: This function returns contents of an underlying structure that no longer exists.
        /// It simulatesm structure by pulling the values from teh last shot recieved. 
        /// This is done to maintain a structure layout consistent with previous SDKs.
        /// 
        /// </remarks>
        [DllImport(@"ForesightAccessDLL.dll")]
        private static extern int FS_GetReplayPacket(ref ReplayPacket replayPacket);

        
        /// <summary>
        /// Returns the most recent HMT data
        /// </summary>
        /// <returns>
        /// Returns the instance of structure FSHeadMeasurementDataReplay_t
        /// </returns>
        /// <remarks>
        /// NOTE: This function returns contents of an underlying structure that no longer exists.
        /// It simulatesm structure by pulling the values from teh last shot recieved. 
        /// This is done to maintain a structure layout consistent with previous SDKs.
        /// </remarks>
        [DllImport(@"ForesightAccessDLL.dll")]
        private static extern int FS_GetLastHMTData(ref HeadMeasurementDataReplay hmtData);

        /// <summary>
        /// Sets up the simulator in a mode to immediately replay ball flight for a specified shot
        /// </summary>
        /// <param name="replayPacket">
        /// FsReplayPacket_t returned via GetReplayPacket.
        /// </param>
        /// <returns>
        /// The return value is FS_SUCCESS on success, or any other value from the FS_RESULT type
        /// enumeration. 
        /// </returns>
        /// <remarks>
        /// This function will set up the simulator in a mode to immediately replay ball flight for a specified shot, using the  
        /// the head measurement and ball parameters contained in the FsReplayPacket_t structure passed in.
        /// 
        /// This enables recall of shots at later times and to do trajectory deflections based on actual ball flight at shot impact.
        /// The functions SPGetCarry, SPGetBallPositionAtZ, SPGetBallPositionAtScreen, and SPDetermineShotOutcome may all be used afterwards 
        /// to obtain intermediate throughout the shot replay period.
        /// 
        /// NOTE: This function uses a structure no longer available. It simulates this data by pulling
        /// the data from the previous shot result. This is done to keep the SDK structure layout compatible
        /// with the structure layout of earlier SDKs
        /// </remarks>
        [DllImport(@"ForesightAccessDLL.dll")]
        private static extern int FS_StartReplay(ref ReplayPacket replayPacket);

        /// <summary>
        /// Returns the replay packet of the most recent shot
        /// </summary>
        /// <returns>
        /// ReplayPacket struct containing shot input parameters
        /// </returns>
        /// <remarks>
        /// NOTE: This function uses a structure no longer available. It simulates this data by pulling
        /// the data from the previous shot result. This is done to keep the SDK structure layout compatible
        /// with the structure layout of earlier SDKs
        /// </remarks>
        public static ReplayPacket GetReplayPacket()
        {
            // A zeroed packet is handed to native code to fill.
            ReplayPacket packet = new ReplayPacket();
            int retVal = FS_GetReplayPacket(ref packet);
            if (retVal != FS_SUCCESS)
            {
                // Any code other than FS_SUCCESS throws here, including busy and not-implemented,
                // unlike the ThrowIfError wrappers.
                throw new System.Exception(string.Format("Error trying to retrieve replay packet: {0}", retVal));
            }

            return packet;
        }

        /// <summary>
        /// Returns the head measurement and ball flight parameters associated with the most recent shot.
        /// </summary>
        /// <returns>
        /// Returns the instance of structure FsHeadMeasurementData_t
        /// </returns>
        /// <remarks>
        /// This function returns the head measurement associated with the most recent shot.
        /// 
        /// This is a common function that is called for all shots regardless of the type of shot that is 
        /// detected as identified in a shot event. . When this routine is called, data 
        /// for any shot satisfying this criteria will be returned.
        /// 
        /// To get the head measurements for a shot, call this function immediately upon receiptof 
        /// a FsHmtData_t event. When HMT data is  available the  The data 
        /// canSPGetLastShotData is guaranteed to be available before any HMT event is sent 
        /// via the event callback.
        /// 
        /// NOTE: This function returns contents of an underlying structure that no longer exists.
        /// It simulatesm structure by pulling the values from teh last shot recieved. 
        /// This is done to maintain a structure layout consistent with previous SDKs.
        /// 
        /// </remarks>
        public static HeadMeasurementData GetLastHMTData()
        {
            // The native call fills the older replay layout. That layout has no EventID,
            // ClosingRateDegSec or ClubSpeedAtImpactMPH.
            HeadMeasurementDataReplay data = new HeadMeasurementDataReplay();

            int retVal = FS_GetLastHMTData(ref data);
            if (retVal != FS_SUCCESS)
            {
                // Any non-success code throws, with the raw code in the message.
                throw new System.Exception(string.Format("Error trying to retrieve last HMT data: {0}", retVal));
            }

            // looks stupid but is to mimic the underlying data mixing shot with HMT data and also 
            // provide backwards compatibility
            var hmtData = new HeadMeasurementData();
            // Every field of the replay layout is copied. The fields it lacks keep their default:
            // EventID is Unknown (0), ClosingRateDegSec and ClubSpeedAtImpactMPH are 0.
            hmtData.Speed = data.Speed; hmtData.HPath = data.HPath; hmtData.VPath = data.VPath; hmtData.FaceAngle = data.FaceAngle;
            hmtData.Lie = data.Lie; hmtData.Loft = data.Loft; hmtData.HImpact = data.HImpact; hmtData.VImpact = data.VImpact;
            hmtData.FAxisDegrees = data.FAxisDegrees; hmtData.EffectiveLoftDegrees = data.EffectiveLoftDegrees;
            hmtData.StableTopXMm = data.StableTopXMm; hmtData.StableTopYMm = data.StableTopYMm; hmtData.StableMidXMm = data.StableMidXMm; hmtData.StableMidYMm = data.StableMidYMm;
            hmtData.StableBotXMm = data.StableBotXMm; hmtData.StableBotYMm = data.StableBotYMm; hmtData.StableHeelXMm = data.StableHeelXMm; hmtData.StableHeelYMm = data.StableHeelYMm;
            hmtData.ShotID = data.ShotID;
            hmtData.LMIndex = data.LMIndex;
            return hmtData;
        }

        /// <summary>
        /// Sets up the simulator in a mode to immediately replay ball flight for a specified shot
        /// </summary>
        /// <param name="replayPacket">
        /// ReplayPacket struct containining shot input parameters
        /// </param>
        /// <returns>
        /// The return value is FS_SUCCESS on success, or any other value from the FS_RESULT type
        /// enumeration. Refer to the enumeration documentation on the individual values returned.
        /// </returns>
        /// <remarks>
        /// NOTE: This function uses a structure no longer available. It simulates this data by pulling
        /// the data from the previous shot result. This is done to keep the SDK structure layout compatible
        /// with the structure layout of earlier SDKs
        /// </remarks>
        public static int StartReplay(ReplayPacket replayPacket)
        {
            // replayPacket is a by-value parameter, so anything the native side writes into it
            // never reaches the caller's copy.
            int retVal = FS_StartReplay(ref replayPacket);
            if (retVal != FS_SUCCESS)
            {
                // Every non-success code throws. The only value ever returned is FS_SUCCESS.
                throw new System.Exception(string.Format("Error trying to initialize replay: {0}", retVal));
            }

            return retVal;
        }

        /// <summary>
        /// Returns ball positions of the replayed ball flight
        /// </summary>
        /// <param name="requestTime">Starting time in seconds for the first point to be returned</param>
        /// <param name="timeIncr">Time in seconds between successive ball positions</param>
        /// <param name="ballPosition">Returns ball positions</param>
        /// <param name="numPointsToRequest">Returns the number of positions returned in the buffer</param>
        /// <returns>FS_RESULT with FS_SUCCESS indicating success</returns>
        public static int GetBallReplaySegment(double requestTime, float timeIncr, BallPosition[] ballPosition, ref int numPointsToRequest)
        {
            // Requests as many positions as ballPosition holds. numPointsToRequest is overwritten
            // with the count actually filled.
            int retVal = FS_GetBallReplaySegment(requestTime, timeIncr, ballPosition, ballPosition.Length, ref numPointsToRequest);
            ThrowIfError(retVal);
            return retVal;
        }

        /// <summary>
        /// Declaration of FS_GetBallReplaySegment.
        /// </summary>
        /// <param name="requestedStartTimeInSec">
        /// Starting time in seconds for the first point to be returned. Must be at least 0.001 seconds (1 ms).
        /// Refer to simulation duration remarks
        /// </param>
        /// <param name="timeIncrementInSec">
        /// Time in seconds between successive ball positions. If 0 is passed, then only 1 position is returned
        /// at time startTime. If >0 then multiple return positions are produced. The actual increment between
        /// calls may be slightly different due to numeric integration time steps
        /// </param>
        /// <param name="outputArray">
        /// Return ball positions
        /// </param>
        /// <param name="nBallsRequested">
        /// Number of positions requested by the application
        /// </param>
        /// <param name="pNumberBallPositionsReturned">
        /// Returns the number of positions actually returned in the buffer
        /// </param>
        /// <remarks>References to BallPosition 
        /// will be mapped to an FsBallPositionExtended_t </remarks>
        [DllImport(@"ForesightAccessDLL.dll")]
        private static extern int FS_GetBallReplaySegment(double requestedStartTimeInSec,
                double timeIncrementInSec,
                [In, Out]BallPosition[] outputArray,
                int nBallsRequested,
                ref int pNumberBallPositionsReturned);

        /// <summary>
        ///  Returns a trajectory without the need for initializing the underlying Launch
        /// Moitor hardware
        /// </summary>
        /// <param name="xStartMeters">
        /// Golf Cart Simulator interface, the "x" start position in meters of the ball at launch from the current 
        /// active golf mat.
        /// </param>
        /// <param name="yStartMeters">
        /// Golf Cart Simulator interface, the "y" start position in meters of the ball at launch from the current 
        /// active golf mat.
        /// </param>
        /// <param name="zStartMeters">
        /// Golf Cart Simulator interface, the "z" start position in meters of the ball at launch from the current 
        /// active golf mat.
        /// </param>
        /// <param name="ballSpeedMph">
        /// Ball speed in MPH
        /// </param>
        /// <param name="elevationDeg">
        /// Elevation angle in degrees
        /// </param>
        /// <param name="azimuthDeg">
        /// Azimuth angle in degrees
        /// </param>
        /// <param name="totalSpinRpm">
        ///  Total spin in RPM
        /// </param>
        /// <param name="spinAxisDeg">
        /// Angle between backspin and total spin
        /// </param>
        /// <param name="useBounceModel">
        /// If set to false then no bounce past contact is calculated
        /// </param>
        /// <param name="CarryYards">
        /// Will hold carry on return
        /// </param>
        /// <param name="TotalDistanceYards">
        /// Will hold total distance on return
        /// </param>
        /// <param name="outputArray">
        ///  Returns ball postions tracking ball flight in SDK supported measured values
        /// </param>
        /// <param name="pNumberBallPositionsReturned">
        /// Retruns the number of positions returned in the buffer
        /// </param>
        [DllImport(@"ForesightAccessDLL.dll")]
        private static extern bool GetTrajectoryData(double xStartMeters, double yStartMeters, double zStartMeters,
                                             double ballSpeedMph, double elevationDeg, double azimuthDeg,
                                             double totalSpinRpm, double spinAxisDeg, bool useBounceModel,
                                             ref float CarryYards, ref float TotalDistanceYards,
                                            [In, Out]BallPosition[] outputArray, ref int pNumberBallPositionsReturned);

        /// <summary>
        /// Returns the shot data of a shot received event.
        /// </summary>
        /// <param name="pEventInfo">
        /// Event Info recieved by eventCallback
        /// </param>
        /// <returns>
        /// The processed data as a ShotData structure
        /// </returns>
        /// <remarks>
        /// See GetReplayPacket and GetLastHMTData. Although these functions are deprecated,
        /// they are still part of the core-functionality. They simulate the structure data they
        /// used to provide by returning the corresponding structures based on the values of the last received
        /// shot.
        /// </remarks>
        public static ShotData ParseShotReceived(IntPtr pEventInfo)
        {
            // The bytes at pEventInfo are read as a ShotData laid out with Pack = 1, so every
            // field follows the previous one with no padding. The caller should check the event id
            // first, because this method reads the layout whatever event the pointer actually
            // holds.
            ShotData data = (ShotData)Marshal.PtrToStructure(pEventInfo, typeof(ShotData));
            return data;
        }

        /// <summary>
        /// Sends the recharge code to the Shot Counter returned from GetRechargeRequestCode
        /// </summary>
        /// <param name="lmIndex">
        /// Index of the Launch Monitor. This is often 0, but in some systems multiple Launch Monitors may be connected
        /// and thus have a different index.
        /// </param>
        /// <param name="countData">
        /// Count data relayed to the ShotCounter
        /// </param>
        /// <returns>
        /// A FS_RESULT  return code indicating the success/failure of the attempt 
        /// </returns>
        [DllImport(@"ForesightAccessDLL.dll")]
        private static extern int FS_RechargeShot(int lmIndex, ref RechargeableShotCountData countData);

        /// <summary>
        /// Sends the recharge code to the Shot Counter returned from GetRechargeRequestCode
        /// </summary>
        /// <param name="lmIndex">
        /// Index of the Launch Monitor. This is often 0, but in some systems multiple Launch Monitors may be connected
        /// and thus have a different index.
        /// </param>
        /// <param name="countData">
        /// Count data relayed to the ShotCounter
        /// </param>
        /// <returns>
        /// A FS_RESULT  return code indicating the success/failure of the attempt 
        /// </returns>
        public static int RechargeShot(int lmIndex, RechargeableShotCountData countData)
        {
            // ref points at the local copy of countData. Native writes into it are not seen by the
            // caller.
            return FS_RechargeShot(lmIndex, ref countData);
        }

        /// <summary>
        /// Retrieves the Recharge request code from the Shot Counter
        /// </summary>
        /// <param name="lmIndex">
        /// Index of the Launch Moitor. Most installations have only one, but on connectivity
        /// can be establish with multiple Launch Monitors
        /// </param>
        /// <param name="countData">
        /// Returns shot counter recharge code then send via RechargeShot
        /// </param>
        /// <returns>Any FS_RESULT code. Success is FS_SUCCESS</returns>
        [DllImport(@"ForesightAccessDLL.dll")]
        private static extern int FS_GetRechargeRequestCode(int lmIndex, ref RechargeableShotCountData countData);

        /// <summary>
        /// Retrieves the Recharge request code from the Shot Counter
        /// </summary>
        /// <param name="lmIndex">
        /// Index of the Launch Moitor. Most installations have only one, but on connectivity
        /// can be establish with multiple Launch Monitors
        /// </param>
        /// <param name="countData">
        /// Returns shot counter recharge code then send via RechargeShot
        /// </param>
        /// <returns>Any FS_RESULT code. Success is FS_SUCCESS</returns>
        public static int GetRechargeRequestCode(int lmIndex, ref RechargeableShotCountData countData)
        {
            // countData is passed by ref, so the caller receives the request code written by
            // native code. It holds at most 33 characters under ByValTStr, terminator included.
            return FS_GetRechargeRequestCode(lmIndex, ref countData);
        }

        /// <summary>
        /// Gets the number of shots remaining in shot counter
        /// </summary>
        ///  <param name="lmIndex">
        /// Index of the Launch Monitor. This is often 0, but in some systems multiple Launch Monitors may be connected
        /// and thus have a different index.
        /// </param>
        /// <param name="countData">
        /// Count data relayed to the ShotCounter
        /// </param>
        /// <returns>Any FS_RESULT code. Success is FS_SUCCESS</returns>
        [DllImport(@"ForesightAccessDLL.dll")]
        private static extern int FS_GetShotCounter(int lmIndex, ref QueryShotCounterData countData);

        /// <summary>
        /// Gets the number of shots remaining in shot counter
        /// </summary>
        ///  <param name="lmIndex">
        /// Index of the Launch Monitor. This is often 0, but in some systems multiple Launch Monitors may be connected
        /// and thus have a different index.
        /// </param>
        /// <param name="countData">
        /// Count data relayed to the ShotCounter
        /// </param>
        /// <returns>Any FS_RESULT code. Success is FS_SUCCESS</returns>
        public static int GetShotCounter(int lmIndex, ref QueryShotCounterData countData)
        {
            // The caller's struct is filled in place, and the code is returned without throwing.
            return FS_GetShotCounter(lmIndex, ref countData);
        }

        /// <summary>
        /// Returns the spin data of a spin received event.
        /// </summary>
        /// <param name="pEventInfo">
        /// Event Info recieved by eventCallback
        /// </param>
        /// <returns>
        /// The processed data as a SpinData structure
        /// </returns>
        /// <remarks>
        /// See GetReplayPacket and GetLastHMTData. Although these functions are deprecated,
        /// they are still part of the core-functionality. They simulate the structure data they
        /// used to provide by returning the corresponding structures based on the values of the last received
        /// shot.
        /// </remarks>
        public static SpinData ParseSpinReceived(IntPtr pEventInfo)
        {
            // The pointer is read as a SpinData with Pack = 1 layout, whatever event it belongs
            // to. Parse only events whose id is SpinReceived.
            SpinData data = (SpinData)Marshal.PtrToStructure(pEventInfo, typeof(SpinData));
            return data;
        }

        /// <summary>
        /// Returns screen impact data for a ball experiening a screen impact event.
        /// </summary>
        /// <param name="pEventInfo">
        /// Event Info recieved by eventCallback
        /// </param>
        /// <returns>
        /// The processed data as a ScreenImpactData structure
        /// </returns>
        /// <remarks>
        /// See GetReplayPacket and GetLastHMTData. Although these functions are deprecated,
        /// they are still part of the core-functionality. They simulate the structure data they
        /// used to provide by returning the corresponding structures based on the values of the last received
        /// shot.
        /// </remarks>
        public static ScreenImpactData ParseImpactReceived(IntPtr pEventInfo)
        {
            // The pointer is read as a ScreenImpactData with Pack = 1 layout. The Marshal default
            // for a bool field is a 4-byte value. The caller should confirm the event id is
            // ScreenImpact before calling.
            ScreenImpactData data = (ScreenImpactData)Marshal.PtrToStructure(pEventInfo, typeof(ScreenImpactData));
            return data;
        }

        /// <summary>
        /// Returnes Head Measurement Data associated with the
        /// last received shot
        /// </summary>
        /// <param name="pEventInfo">
        /// Event Info recieved by eventCallback
        /// </param>
        /// <returns>returns a HeadMeasurementData object</returns>
        public static HeadMeasurementData ParseHmtReceived(IntPtr pEventInfo)
        {
            // The pointer is read as a HeadMeasurementData with Pack = 1 layout. This matches
            // HmtDataReceived events only; it does not match the HeadMeasurementDataReplay layout
            // used by GetLastHMTData.
            HeadMeasurementData data = (HeadMeasurementData)Marshal.PtrToStructure(pEventInfo, typeof(HeadMeasurementData));
            return data;
        }

        /// <summary>
        /// When an error occurs this throws an exception with some expanded
        /// information as oppposed to a generic error code
        /// </summary>
        /// <param name="retVal"></param>
        private static void ThrowIfError(int retVal)
        {
            // FS_RESULT codes map to exceptions here. FS_NO_LAUNCH_MON gets its own type so
            // callers can catch a disconnected monitor separately.
            switch (retVal)
            {
                case FS_SUCCESS:
                    break;

                case FS_NO_LAUNCH_MON:
                    throw new LaunchMonitorNotConnectedException();

                case FS_ERROR:
                    // The message mentions ball flight because this helper is called from the
                    // flight and replay segment wrappers, and from StartBallFlight.
                    throw new System.Exception("Generic error obtaining ball flight path");

                case FS_NOT_INITALIZED:
                    throw new System.Exception("Launch Monitor not initialized");

                case FS_INITIALIZE_FAILED:
                    throw new System.Exception("Initialization failed");

                case FS_INVALID_ARGUMENTS:
                    throw new System.Exception("Invalid argument");

                case FS_TIMED_OUT:
                    throw new System.Exception("SDK timed out");

                case FS_INSTANCE_RUNNING:
                    throw new System.Exception("More than one instance of Launch Monitor SDK initialized");

                // Busy and not-implemented fall through with no exception. Unlisted codes also
                // reach the end of the switch and return normally.
                case FS_CALL_BUSY:
                case FS_NOT_IMPLEMENTED:
                    break;

            }
        }

        /// <summary>
        /// Declaration for FS_GetBallPlacementData.
        /// </summary>
        /// <returns>FS_RESULT with FS_SUCCESS indicating success</returns>
        /// <remarks>
        /// Should only be called after Initialized() has sucessfully been called
        /// </remarks>
        [DllImport(@"ForesightAccessDLL.dll")]
        private static extern int FS_GetBallPlacementData(int lmIndex, ref BallPlacementData ballPlacement);

        #endregion
    }
}
