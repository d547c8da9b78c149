/*
 * Field names, message types and builders for SmartGlass control messages in JSON. Each generate
 * method builds a LightJSON object whose "message" field names the type. Hello adds the phone app
 * title and the protocol version. Close adds a numeric code and a reason, and SwitchToAux carries
 * only its type.
 */
using System;
using System.Net.Sockets;

using AOT;


using LightJSON;

using UnityEngine;


namespace LanmeRo.Network.SmartGlass
{
    public class ClientConnectionHelpers
    {
        /// <summary>
        /// This value is sent as protocolVersion in the Hello message.
        /// </summary>
        public const int SMARTGLASS_PROTOCOL_VERSION = 1;
        /// <summary>
        /// Every message built here carries its type under this key.
        /// </summary>
        public static string SMARTGLASS_FIELDNAME_MESSAGE = "message";
        public static string SMARTGLASS_FIELDNAME_MESSAGE_READY = "Ready";
        public static string SMARTGLASS_FIELDNAME_MESSAGE_HELLO = "Hello";
        public static string SMARTGLASS_FIELDNAME_MESSAGE_OK = "OK";
        public static string SMARTGLASS_FIELDNAME_MESSAGE_CLOSE = "Close";
        public static string SMARTGLASS_FIELDNAME_MESSAGE_SWITCHTOAUX = "SwitchToAux";
        public static string SMARTGLASS_FIELDNAME_MESSAGE_SWITCHEDTOAUX = "SwitchedToAux";

        public static string SMARTGLASS_FIELDNAME_TITLE = "title";
        public static string SMARTGLASS_FIELDNAME_TITLE_JD2016 = "JD2016";
        public static string SMARTGLASS_FIELDNAME_PHONEAPP = "JDPhoneApp";

        public static string SMARTGLASS_FIELDNAME_PROTOCOL_VERSION = "protocolVersion";

        public static string SMARTGLASS_FIELDNAME_CLOSE_CODE = "Code";
        public static string SMARTGLASS_FIELDNAME_CLOSE_REASON = "Reason";

        /// <summary>
        /// The Hello message has message "Hello", title "JDPhoneApp" and protocolVersion 1.
        /// </summary>
        public static LightJSON.JSON generateHelloMessage()
        {
            LightJSON.JSON msg = new LightJSON.JSON(LightJSON.JSON.ValueType.OBJECT);
            msg.SetField(SMARTGLASS_FIELDNAME_MESSAGE, SMARTGLASS_FIELDNAME_MESSAGE_HELLO);
            msg.SetField(SMARTGLASS_FIELDNAME_TITLE, SMARTGLASS_FIELDNAME_PHONEAPP);
            msg.SetField(SMARTGLASS_FIELDNAME_PROTOCOL_VERSION, SMARTGLASS_PROTOCOL_VERSION);
            return msg;
        }

        /// <summary>
        /// For example, generateCloseMessage(1001, "CLOSE_GOING_AWAY") gives message "Close", Code
        /// 1001 and Reason "CLOSE_GOING_AWAY".
        /// </summary>
        public static LightJSON.JSON generateCloseMessage(ushort code, string reason)
        {
            LightJSON.JSON msg = new LightJSON.JSON(LightJSON.JSON.ValueType.OBJECT);
            msg.SetField(SMARTGLASS_FIELDNAME_MESSAGE, SMARTGLASS_FIELDNAME_MESSAGE_CLOSE);
            msg.SetField(SMARTGLASS_FIELDNAME_CLOSE_CODE, code);
            msg.SetField(SMARTGLASS_FIELDNAME_CLOSE_REASON, reason);
            return msg;
        }

        public static LightJSON.JSON generateSwitchToAuxMessage()
        {
            LightJSON.JSON msg = new LightJSON.JSON(LightJSON.JSON.ValueType.OBJECT);
            msg.SetField(SMARTGLASS_FIELDNAME_MESSAGE, SMARTGLASS_FIELDNAME_MESSAGE_SWITCHTOAUX);
            return msg;
        }
    }
}
