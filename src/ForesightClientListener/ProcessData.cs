using System;
using System.Globalization;

namespace Syvirio.Lib.ForesightClientListener
{
    public class ForesightData
    {
        public int ShotID;
        public int LMIndex;
        public SimulatorEventId EventID;
        /// <summary>
        /// Set by the constructor to DateTime.Now in local time, so for parsed events it marks when
        /// the handler parsed the message.
        /// </summary>
        public DateTime MessageReceivedTime;

        /// <summary>
        /// Same value as Parser.NOT_AVAILABLE, 16777215; the parser stores the Parser constant in
        /// double fields, so compare against 16777215.0.
        /// </summary>
        public const int NOT_AVAILABLE = 0x00FFFFFF;

        /// <summary>
        /// Internal, so only types in this assembly derive from it; each subclass passes its fixed
        /// event kind.
        /// </summary>
        internal ForesightData(SimulatorEventId eventId)
        {
            EventID = eventId;
            MessageReceivedTime = DateTime.Now;
        }
    }

    public class ShotData : ForesightData
    {
        public double XstartMeters;
        public double YstartMeters;
        public double ZstartMeters;
        public double AzimuthDegrees;
        public double ElevationDegrees;
        public double SpeedMetersPerSecond;
        public double BackSpinRpm;
        public double SideSpinRpm;
        /// <summary>
        /// On the send path BuildShotRelatedMessage recomputes this from side and back spin; on the
        /// receive path it is taken as sent.
        /// </summary>
        public double TotalSpinRpm;

        public double MsSinceContact;

        /// <summary>
        /// Public, unlike the SpinData and ScreenImpactData constructors, so callers can build
        /// ShotData to pass to SendShotMessage and SendSpinMessage.
        /// </summary>
        public ShotData():base(SimulatorEventId.ShotReceived)
        {
        }

        /// <summary>
        /// Formats with the current culture and leaves out ShotID, LMIndex and MsSinceContact.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Shot Event: XStart={0}, YStart={1}, ZStart={2}, Azimuth={3}, Elevation={4}, SpeedMPS={5}, BackSpin={6}, SideSpin={7}, TotalSpin={8}",
                                  XstartMeters, YstartMeters, ZstartMeters, AzimuthDegrees, ElevationDegrees,
                                  SpeedMetersPerSecond, BackSpinRpm, SideSpinRpm, TotalSpinRpm);
        }

    }

    public class SpinData : ForesightData
    {
        public double BackSpinRpm;
        public double SideSpinRpm;
        public double TotalSpinRpm;

        /// <summary>
        /// Internal, so only code in this assembly such as Parser creates spin events.
        /// </summary>
        internal SpinData():base(SimulatorEventId.SpinReceived)
        {
        }

        public override string ToString()
        {
            return string.Format("Spin Event: BackSpin={0}, SideSpin={1}, TotalSpin={2}",
                                  BackSpinRpm, SideSpinRpm, TotalSpinRpm);
        }        
    }

    public class ScreenImpactData : ForesightData
    {
        /// <summary>
        /// True only when the IMPACT field is exactly "1"; a missing field gives false.
        /// </summary>
        public bool ImpactScreen;
        public double XPosOnScreen;
        public double YPosOnScreen;
        public double ZPosOnScreen;
        public double TimeToImpactMs;
        public double AzimuthDegreesAtScreen;
        public double ElevationDegreesAtScreen;
        public double SpeedMetersPerSecondAtScreen;
        public double BackSpinRpm;
        public double SideSpinRpm;
        public double TotalSpinRpm;

        public double TimeFromContactToScreenMs;

        /// <summary>
        /// Internal, so only code in this assembly such as Parser creates screen impact events.
        /// </summary>
        internal ScreenImpactData():base(SimulatorEventId.ScreenImpact)
        {
        }
        public override string ToString()
        {
            return string.Format("Screen Impact Event: Impact={0}, XPos={1}, YPos={2}, ZPos={3}, TimeToImpact={4}, Azimuth={5}, Elevation={6}, Speed={7}, BackSpin={8}, SideSpin={9}, TotalSpin={10}",
                                  ImpactScreen, XPosOnScreen, YPosOnScreen, ZPosOnScreen, TimeToImpactMs, 
                                  AzimuthDegreesAtScreen, ElevationDegreesAtScreen, SpeedMetersPerSecondAtScreen, 
                                  BackSpinRpm, SideSpinRpm, TotalSpinRpm);
        }

    }

    public class HeadMeasurementData : ForesightData
    {
        /// <summary>
        /// Sent and parsed under the CLUBSPEED_MPH key.
        /// </summary>
        public double Speed               ;
        public double VPath               ;
        public double HPath               ;
        public double FaceAngle           ;

        /// <summary>
        /// Lie through ClubSpeedAtImpactMPH form the optional block: all are parsed when LIE_DEG is
        /// present, otherwise all are set to NOT_AVAILABLE.
        /// </summary>
        public double Lie                 ;

        public double Loft               ;

        public double HImpact         ;

        public double VImpact         ;

        public double FAxisDegrees     ;
        
        public double EffectiveLoftDegrees ;

        //Horiz. position relative to center of club toe in mm
        public double      StableTopXMm;    
        
        //Vert. position relative to center of club toe in mm
        public double      StableTopYMm;    

        //Horiz. position relative to center of club toe in mm
        public double      StableMidXMm;    
        
        //Vert. position relative to center of club toe in mm
        public double      StableMidYMm;    

        //Horiz. position relative to center of club toe in mm
        public double      StableBotXMm;    
        
        //Vert. position relative to center of club toe in mm
        public double      StableBotYMm;    

        //Horiz. position relative to center of club toe in mm
        public double      StableHeelXMm;   
        
        //Vert. position relative to center of club toe in mm
        public double      StableHeelYMm;    

        //Closing rate for stable angles
        public double ClosingRateDegSec;

         public double ClubSpeedAtImpactMPH;


        /// <summary>
        /// Public so callers can build club-head data for SendHMTMessage.
        /// </summary>
        public HeadMeasurementData():base(SimulatorEventId.HmtDataReceived)
        {
        }

        /// <summary>
        /// Covers only the first ten measurements; the stable positions, closing rate and impact
        /// speed are left out.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "ClubSpeed={0}, HPath={1}, VPath={2}, FaceAngle={3}, Lie={4}, Loft={5}, HImpact={6}, VImpact={7}, FAxis={8}, ELoft={9}",
                Speed, HPath, VPath, FaceAngle, Lie, Loft, HImpact, VImpact, FAxisDegrees, EffectiveLoftDegrees
            );
        }

    }

    public class Parser
    {
        // returned if item is not available
        public const int NOT_AVAILABLE = 0x00FFFFFF;

        /// <summary>
        /// Invariant culture makes '.' the decimal separator whatever the machine locale, so "12.5"
        /// gives 12.5. A null string gives 0, and text that is not a number throws FormatException.
        /// </summary>
        private static double GetDoubleValue(string value)
        {
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Each field is looked up by name, so the order of pairs in the message does not matter,
        /// and a repeated name yields its first value.
        /// </summary>
        public static ShotData ParseShotMessage(MessageBuilder RxMsg)
        {
            //parse the message to get and store the shot data
                ShotData shot = new ShotData();
                shot.EventID = SimulatorEventId.ShotReceived;

                // Convert.ToInt32 accepts only integer text, so "7" works while "7.0" throws
                // FormatException; a missing SHOT_ID gives 0.
                shot.ShotID = Convert.ToInt32(RxMsg.GetMessageValue(MessageDefs.SMF_SHOT_ID));
            
                shot.LMIndex = Convert.ToInt32(RxMsg.GetMessageValue(MessageDefs.SMF_LM_INDEX));
            
                shot.XstartMeters = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_XSTART_METERS));
            
                shot.YstartMeters = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_YSTART_METERS));
            
                shot.ZstartMeters = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_ZSTART_METERS));
            
                shot.AzimuthDegrees = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_AZIMUTH_DEG));
            
                shot.ElevationDegrees = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_ELEVATION_DEG));
            
                shot.SpeedMetersPerSecond = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_SPEED_METERS_SEC));

                shot.MsSinceContact = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_MSEC_SINCE_CONTACT));

                shot.BackSpinRpm = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_BACK_SPIN_RPM));

                shot.SideSpinRpm = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_SIDE_SPIN_RPM));

                // Taken from the message as sent and not compared with side and back spin.
                shot.TotalSpinRpm = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_TOTAL_SPIN_RPM));

                return shot;
        }

        /// <summary>
        /// Shot ID and LM index come from IMPACT_SHOTID and IMPACT_LM_INDEX, not the SHOT_ID and
        /// LM_INDEX keys the other parsers read.
        /// </summary>
        public static ScreenImpactData ParseImpactMessage(MessageBuilder RxMsg)
        {
            //parse the message to get and store the screen impact data
            ScreenImpactData impact = new ScreenImpactData();

            impact.EventID = SimulatorEventId.ScreenImpact;

            impact.ShotID = Convert.ToInt32(RxMsg.GetMessageValue(MessageDefs.SMF_IMPACT_SHOT_ID));

            impact.LMIndex = Convert.ToInt32(RxMsg.GetMessageValue(MessageDefs.SMF_IMPACT_LMINDEX));

            impact.ImpactScreen = RxMsg.GetMessageValue(MessageDefs.SMF_IMPACT_SCREEN) == "1";

            impact.XPosOnScreen = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_XPOS_ON_SCREEN));

            impact.YPosOnScreen = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_YPOS_ON_SCREEN));

            impact.ZPosOnScreen = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_ZPOS_ON_SCREEN));

            impact.TimeToImpactMs = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_TIME_TO_IMPACTMS));

            // Parsed here but not shown by ScreenImpactData.ToString.
            impact.TimeFromContactToScreenMs = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_TIME_FROM_CONTACT_TO_SCREENMS));

            impact.AzimuthDegreesAtScreen = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_AZIMUTH_AT_SCREEN));

            impact.ElevationDegreesAtScreen = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_ELEV_AT_SCREEN));

            impact.SpeedMetersPerSecondAtScreen = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_SPEED_AT_SCREEN));

            impact.BackSpinRpm = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_IMPACT_BACKSPIN_RPM));

            impact.SideSpinRpm = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_IMPACT_SIDESPIN_RPM));

            impact.TotalSpinRpm = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_IMPACT_TOTALSPIN_RPM));

            return impact;
        }

        /// <summary>
        /// Reads the same ID and spin keys as the shot message but none of the launch fields.
        /// </summary>
        public static SpinData ParseSpinData(MessageBuilder RxMsg)
        {
            //parse the message to get and store the spin data
            SpinData spin = new SpinData();

            spin.EventID = SimulatorEventId.SpinReceived;

            spin.ShotID = Convert.ToInt32(RxMsg.GetMessageValue(MessageDefs.SMF_SHOT_ID));

            spin.LMIndex = Convert.ToInt32(RxMsg.GetMessageValue(MessageDefs.SMF_LM_INDEX));

            spin.BackSpinRpm = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_BACK_SPIN_RPM));

            spin.SideSpinRpm = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_SIDE_SPIN_RPM));

            spin.TotalSpinRpm = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_TOTAL_SPIN_RPM));

            return spin;
        }

        /// <summary>
        /// Speed, face angle and both paths are always read; the remaining sixteen values are
        /// either all parsed or all set to NOT_AVAILABLE.
        /// </summary>
        public static HeadMeasurementData ParseHeadMeasurementData(MessageBuilder RxMsg)
        {
            //parse the message to get and store the head measurement data
            HeadMeasurementData hmt = new HeadMeasurementData();

            hmt.EventID = SimulatorEventId.HmtDataReceived;

            hmt.ShotID = Convert.ToInt32(RxMsg.GetMessageValue(MessageDefs.SMF_SHOT_ID));
            hmt.LMIndex = Convert.ToInt32(RxMsg.GetMessageValue(MessageDefs.SMF_LM_INDEX));

            hmt.Speed = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_CLUBSPEED_MPH));
            hmt.FaceAngle = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_FACE_DEG));
            hmt.HPath = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_HPATH_DEG));
            hmt.VPath = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_VPATH_DEG));

            // now look if we have anything past that... several optional fields
            if (RxMsg.GetMessageValue(MessageDefs.SMF_LIE_DEG) != null)
            {
            hmt.Lie = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_LIE_DEG));
            hmt.Loft = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_LOFT_DEG));
            hmt.HImpact = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_HIMPACT_MM));
            hmt.VImpact = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_VIMPACT_MM));
            hmt.FAxisDegrees = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_F_AXIS_DEG));
            hmt.EffectiveLoftDegrees = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_EFFECTIVE_LOFT_DEG));
            hmt.StableTopXMm = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_TOPTOE_X));
            hmt.StableTopYMm = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_TOPTOE_Y));
            hmt.StableMidXMm = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_MIDTOE_X));
            hmt.StableMidYMm = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_MIDTOE_Y));
            hmt.StableBotXMm = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_BOTTOE_X));
            hmt.StableBotYMm = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_BOTTOE_Y));
            hmt.StableHeelXMm = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_HEEL_X));
            hmt.StableHeelYMm = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_HEEL_Y));
            hmt.ClosingRateDegSec = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_CLOSING_RATE_DEGSEC));
            hmt.ClubSpeedAtImpactMPH = Parser.GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_SPEED_IMPACT_MPH));
            }
            else
                {
                    // The int sentinel widens to 16777215.0 in each double field, and
                    // SendHMTMessage would send that number unchanged.
                    hmt.Lie = Parser.NOT_AVAILABLE;                
                    hmt.Loft = Parser.NOT_AVAILABLE;
                    hmt.HImpact = Parser.NOT_AVAILABLE;
                    hmt.VImpact = Parser.NOT_AVAILABLE;
                    hmt.FAxisDegrees = Parser.NOT_AVAILABLE;
                    hmt.EffectiveLoftDegrees = Parser.NOT_AVAILABLE;
                    hmt.StableTopXMm = Parser.NOT_AVAILABLE;
                    hmt.StableTopYMm = Parser.NOT_AVAILABLE;
                    hmt.StableBotXMm = Parser.NOT_AVAILABLE;
                    hmt.StableBotYMm = Parser.NOT_AVAILABLE;
                    hmt.StableMidXMm = Parser.NOT_AVAILABLE;
                    hmt.StableMidYMm = Parser.NOT_AVAILABLE;
                    hmt.StableHeelXMm = Parser.NOT_AVAILABLE;
                    hmt.StableHeelYMm = Parser.NOT_AVAILABLE;
                    hmt.ClosingRateDegSec = Parser.NOT_AVAILABLE;
                    hmt.ClubSpeedAtImpactMPH = Parser.NOT_AVAILABLE;
                }


            return hmt;
        }
    }
}
