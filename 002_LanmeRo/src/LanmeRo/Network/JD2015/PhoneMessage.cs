/*
 * Defines the messages sent to a JD2015 console, each able to write itself either as JSON fields
 * or as binary. Every subclass writes its PhoneState as an int first and its payload after it, so
 * the receiver can tell messages apart by that leading value.
 */
using LightJSON;
using UnityEngine;
using System.IO;

namespace LanmeRo.Network.JD2015
{
    public abstract class PhoneMessage
    {
        /// <summary>
        /// These values go on the wire as ints, so renumbering them changes what the receiver sees.
        /// </summary>
        public enum PhoneState
        {
            Connect = 0,
            Disconnect = 1,
            WaitingForLobby = 2,
            Lobby = 3,
            Game = 4,
            Sensor = 5,
            DanceNow = 6,
            Menu = 7,
            MaxStates = 8
        }

        protected PhoneMessage() { }

        /// <summary>
        /// Fills fields into an object supplied by the caller rather than returning a new one.
        /// </summary>
        public abstract void serialize( JSON outMessage );

        public abstract void serialize( BinaryWriter writer );
    }

    public class PhoneMessage_Lobby : PhoneMessage
    {
        public int Coach { get; set; }

        public override void serialize( JSON outMessage )
        {
            outMessage.SetField( "State", (int)PhoneState.Lobby );
            outMessage.SetField( "Coach", Coach );
        }

        /// <summary>
        /// Writes 8 bytes: the state and then the coach, both as Int32.
        /// </summary>
        public override void serialize( BinaryWriter writer )
        {
            writer.Write( (int)PhoneState.Lobby );
            writer.Write( Coach );
        }
    }
    
    public class PhoneMessage_Scoring : PhoneMessage
    {
        public float X { get; set; } 

        public float Y { get; set; }

        public float Z { get; set; } 

        public override void serialize( JSON outMessage )
        {
            outMessage.SetField( "State", (int)PhoneState.Sensor );
            outMessage.SetField( "X", X );
            outMessage.SetField( "Y", Y );
            outMessage.SetField( "Z", Z );
        }

        /// <summary>
        /// Writes 16 bytes: the state as Int32, followed by X, Y and Z as 4-byte floats.
        /// </summary>
        public override void serialize( BinaryWriter writer )
        {
            writer.Write( (int)PhoneState.Sensor );
            writer.Write( X );
            writer.Write( Y );
            writer.Write( Z );
        }
    }

    public class PhoneMessage_DanceNow : PhoneMessage
    {
        public override void serialize( JSON outMessage )
        {
            outMessage.SetField( "State", (int)PhoneState.DanceNow );
        }

        public override void serialize( BinaryWriter writer )
        {
            writer.Write( (int)PhoneState.DanceNow );
        }
    }

    public class PhoneMessage_Menu : PhoneMessage
    {
        public override void serialize( JSON outMessage )
        {
            outMessage.SetField( "State", (int)PhoneState.Menu );
        }

        public override void serialize( BinaryWriter writer )
        {
            writer.Write( (int)PhoneState.Menu );
        }
    }
}
