/*
 * Builds and parses the text format carried on the pipes: one name=value pair per line, each
 * ending in a newline, with an MSGID pair first that names the message type. A MessageBuilder made
 * from an ID collects pairs through AddMessagePair and turns them into a char array with
 * BuildMessage. One made from received chars splits them into pairs and takes its ID from the
 * MSGID pair. MessagePairList keeps the pairs in order and looks values up by name, and
 * MessageDefs holds the field names and ID strings both directions use.
 */
using System;
using System.Text;
using System.Collections;

namespace Syvirio.Lib.ForesightClientListener
{
    public class MessageBuilder
    {
        /// <summary>
        /// Written as the first line by BuildMessage; for a parsed message it holds the MSGID
        /// value, which is null when the message had none.
        /// </summary>
        private MessagePair m_MsgID;
        private MessagePairList m_MessagePairs = new MessagePairList();

        private  System.Text.UTF8Encoding m_utf8 = new System.Text.UTF8Encoding();

        public MessageBuilder(MessagePair MsgId)
        {
            m_MsgID = MsgId;
        }

        /// <summary>
        /// Converts the chars to a string through UTF-8, parses every name=value line into
        /// m_MessagePairs, then copies the MSGID value into m_MsgID. The MSGID pair also stays in
        /// the list, so GetMessageValue finds it too.
        /// </summary>
        public MessageBuilder(char[] MsgFromSDK) 
        {
            byte[] bytes = new byte[m_utf8.GetByteCount(MsgFromSDK)];
            m_utf8.GetBytes(MsgFromSDK, 0, MsgFromSDK.Length, bytes, 0);

            string MsgStr = m_utf8.GetString(bytes);

            ParseMsgFromSdkDll(MsgStr);

            // A message without MSGID gives a null value here; GetMessageID returns that null and
            // the client's handler treats it as an unknown ID.
            string MsgIdValue = GetMessageValue(MessageDefs.SMI_MSG_ID_TAG);

            m_MsgID = new MessagePair(MessageDefs.SMI_MSG_ID_TAG, MsgIdValue);
        }

        public void AddMessagePair(string Name, string Value)
        {
            // Duplicates are kept; GetMessageValue returns the first one added.
            m_MessagePairs.Add(new MessagePair(Name, Value));
        }

        public int GetNumMessagePairs()
        {
            return m_MessagePairs.Count;
        }

        public string GetMessageID()
        {
            // m_MsgID is null only when the first constructor was given null.
            if (m_MsgID == null)
            {
                return null;
            }
            else
            {
                return m_MsgID.m_Value;
            }
        }

        public string GetMessageValue(string NameTag)
        {
            return m_MessagePairs.GetValue(NameTag);
        }

        /// <summary>
        /// Writes the ID line and then every pair in insertion order, each as name=value plus a
        /// newline: ID MSGID/107 with SHOT_ID=3 gives "MSGID=107\nSHOT_ID=3\n". Values are written
        /// as given, so a value holding '=' or a newline changes how the text splits when parsed.
        /// </summary>
        public char[] BuildMessage() 
        {
            string str = m_MsgID.m_Name + "=" + m_MsgID.m_Value + "\n";
           
            foreach (MessagePair pair in m_MessagePairs)
            {
                str += pair.m_Name + "=";
                str += pair.m_Value+ "\n";
            }

            // Encoding to UTF-8 and decoding back yields the same characters for ordinary text;
            // the result is what SendMessage writes.
            byte[] bytes = m_utf8.GetBytes(str);

            return m_utf8.GetChars(bytes);

        }
        /// <summary>
        /// Clears existing pairs, then repeatedly reads a name up to the next '=' and a value up to
        /// the next newline, trimming both. "MSGID=203\n SHOT_ID = 7 \nSPEED=1" gives MSGID/203 and
        /// SHOT_ID/7; the last pair has no closing newline and is dropped.
        /// </summary>
        private void ParseMsgFromSdkDll( string MsgStr ) 
        {
            int nameEnd;

            int startIndex = 0;

            //clear list
                m_MessagePairs.Clear();
            
            while (true)
            {        
                //find the end of the name, marked by '='
                nameEnd = MsgStr.IndexOf('=', startIndex);
                if (nameEnd == -1)
                {
                    // No '=' remains, so any trailing text is ignored.
                    break;
                }

                //to get name
                string Name = MsgStr.Substring(startIndex,nameEnd - startIndex);

                //remove extra white spaces
                Name = Name.Trim();

                //continue searching from nameEnd index + 1
                startIndex = ++nameEnd;  //increment nameEnd to avoid the '='

                //find the end of the value, marked by '\n'
                nameEnd = MsgStr.IndexOf('\n', startIndex);

                if (nameEnd == -1)
                {
                    // A value without a closing newline is discarded, and parsing stops there.
                    break;
                }

                //to get value
                string Value = MsgStr.Substring(startIndex,nameEnd - startIndex);

                //remove extra whitespaces
                Value = Value.Trim();

                //set start index to continue searching on next iteration
                startIndex = ++nameEnd; //increment nameEnd to avoid the '\n'

                AddMessagePair(Name,Value);
             }
        }
    }

    public class MessagePair
    {
        public string m_Name;
        public string m_Value;
        public MessagePair(string Name, string Value)
        {
            m_Name = Name;
            m_Value = Value;
        }
    }

    /// <summary>
    /// ArrayList of MessagePair. GetValue scans in insertion order and returns the first pair whose
    /// name matches exactly, case-sensitive, or null when none does.
    /// </summary>
    public class MessagePairList : ArrayList
    {
        public MessagePairList()
        {
        }

        public string GetValue(string NameTag)
        {
            foreach (MessagePair pair in this)
            {
                if (pair.m_Name == NameTag)
                {
                    return pair.m_Value;
                }
            }
            return null;
        }
    }

    public class MessageDefs
    {
        public static int MAX_MSG_BUFFER = 1024;

        public const string SMI_MSG_ID_TAG = "MSGID";

        /// <summary>
        /// Message IDs that ForesightClient writes: 100 shot, 101 spin, 102 LM event, 107 club-head
        /// data.
        /// </summary>
        public const string SMI_SHOT_DATA_ID = "100";
        public const string SMI_SHOT_SPIN_DATA_ID = "101";
        public const string SMI_LM_EVENT_ID = "102";
        public const string SMI_IS_ALIVE = "103";
        public const string SMI_CLIENT_DISCONNECT = "104";
        public const string SMI_SET_SITECONFIG_PARAMS = "105";
        public const string SMI_GET_SITECONFIG_PARAMS = "106";
        public const string SMI_HMT_DATA_ID = "107";


        public const string SMI_AM_ALIVE = "200";
        public const string SMI_SITECONFIG_PARAMS = "201";


        public const string SMF_SHOT_ID = "SHOT_ID";
        public const string SMF_LM_INDEX = "LM_INDEX";
        public const string SMF_SIMULATOR_SHOT = "SIMSHOT";

        public const string SMF_XSTART_METERS = "X_STARTMETERS";
        public const string SMF_YSTART_METERS = "Y_STARTMETERS";
        public const string SMF_ZSTART_METERS = "Z_STARTMETERS";
        public const string SMF_AZIMUTH_DEG = "AZIMTHDEG";
        public const string SMF_ELEVATION_DEG = "ELIVATDEG";
        public const string SMF_SPEED_METERS_SEC = "SPEED";
        public const string SMF_BACK_SPIN_RPM = "BACKSPIN_SPIN";
        public const string SMF_SIDE_SPIN_RPM = "SIDESPIN_SPIN";
        public const string SMF_TOTAL_SPIN_RPM = "TOTALSPIN_SPIN";
        public const string SMF_MSEC_SINCE_CONTACT = "MSEC_SINCE_CONTACT";



        public const string SMF_IMPACT_SCREEN = "IMPACT";
        public const string SMF_XPOS_ON_SCREEN = "XPOS_SCRN";
        public const string SMF_YPOS_ON_SCREEN = "YPOS_SCRN";
        public const string SMF_ZPOS_ON_SCREEN = "ZPOS_SCRN";
        public const string SMF_TIME_TO_IMPACTMS = "TTIMPACT_MS";
        public const string SMF_TIME_FROM_CONTACT_TO_SCREENMS = "TFCONTACTTSCREEN_MS";
        public const string SMF_AZIMUTH_AT_SCREEN = "AZ_SCRN";
        public const string SMF_ELEV_AT_SCREEN = "ELEV_SCRN";
        public const string SMF_SPEED_AT_SCREEN = "SPEED_SCRN";
        public const string SMF_IMPACT_BACKSPIN_RPM = "IMPACT_BACKSPIN";
        public const string SMF_IMPACT_SIDESPIN_RPM = "IMPACT_SIDESPIN";
        public const string SMF_IMPACT_TOTALSPIN_RPM = "IMPACT_TOTALSPIN";
        public const string SMF_IMPACT_SHOT_ID = "IMPACT_SHOTID";
        public const string SMF_IMPACT_LMINDEX = "IMPACT_LM_INDEX";

        /// <summary>
        /// Incoming IDs the client's handler maps to parsers: 203 shot, 204 screen impact, 205
        /// spin, 206 club-head data.
        /// </summary>
        public const string SMI_SHOT_DATA_MSG = "203";
        public const string SMI_SHOT_IMPACT_DATA_MSG = "204";
        public const string SMI_SHOT_SPIN_MSG = "205";

        public const string SMF_LM_CONNECTED = "LM_CONNECTED";
        public const string SMF_LM_ID = "LM_ID";
        public const string SMF_LM_VERS = "LM_VERSION";
        public const string SMF_LM_SERIALNUM = "LM_SERIALNUM";

        public const string SMF_HMT = "HMT";
        public const string SMF_CLUBSPEED_MPH = "CLUBSPEED_MPH";
        public const string SMF_VPATH_DEG = "VPATH_DEG";
        public const string SMF_HPATH_DEG = "HPATH_DEG";
        public const string SMF_FACE_DEG = "FACE_T_DEG";
        
        public const string SMF_LIE_DEG = "LIE_DEG";
        public const string SMF_LOFT_DEG = "LOFT_DEG";
        public const string SMF_HIMPACT_MM = "HIMPACT_MM";
        public const string SMF_VIMPACT_MM = "VIMPACT_MM";
        public const string SMF_F_AXIS_DEG = "FAXIS_DEG";
        public const string SMF_EFFECTIVE_LOFT_DEG = "ELOFT_DEG";
        public const string SMF_TOPTOE_X = "STOP_X";
        public const string SMF_TOPTOE_Y = "STOP_Y";
        public const string SMF_MIDTOE_X = "SMID_X";
        public const string SMF_MIDTOE_Y = "SMID_Y";
        public const string SMF_BOTTOE_X = "SBOT_X";
        public const string SMF_BOTTOE_Y = "SBOT_Y";
        public const string SMF_HEEL_X = "SHEEL_X";
        public const string SMF_HEEL_Y = "SHEEL_Y";
        public const string SMF_CLOSING_RATE_DEGSEC = "CLOSING_RATE_DEGSEC";
        public const string SMF_SPEED_IMPACT_MPH = "SPEED_IMPACT_MPH";

        public const string SMI_HMT_DATA_MSG = "206";

        public const string SMF_SCREENHEIGHT_METERS = "SCRHEIGHT";
        public const string SMF_SCREENWIDTH_METERS = "SCRWIDTH";

        public const string SMF_RT_TEE_XPOS_METERS = "RT_TXPOS";
        public const string SMF_RT_TEE_YPOS_METERS = "RT_TYPOS";
        public const string SMF_RT_TEE_ZPOS_METERS = "RT_TZPOS";

        public const string SMF_LT_TEE_XPOS_METERS = "LT_TXPOS";
        public const string SMF_LT_TEE_YPOS_METERS = "LT_TYPOS";
        public const string SMF_LT_TEE_ZPOS_METERS = "LT_TZPOS";

        public const string SMF_EYE_HEIGHT_METERS = "EYEHEIGHT";

        public const string SMF_CONFIG_STATUS_CODE = "CFG_STATCODE";
        public const string SMF_CONFIG_STATUS_MSG = "CFG_STATMSG";

        public const string SMF_ISALIVE_DUMMY = "DUMMY_DATA";
    }
}
