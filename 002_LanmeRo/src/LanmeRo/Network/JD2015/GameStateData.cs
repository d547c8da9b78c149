/*
 * Holds one game-state snapshot with six slot entries and six player entries. It is filled either
 * from a parsed JSON object or from a binary stream, through two overloads of deserialize that
 * read the same fields in the same order. Both constructors allocate the fixed six-element arrays
 * before deserializing, so the arrays always have SMART_PHONE_MAX_PLAYERS entries whatever the
 * player count says. The JSON path throws through deserializationError when SlotData or PlayerData
 * is not an array of exactly six. The binary path reads 32-bit integers and length-prefixed,
 * four-byte-padded UTF-8 strings through stringFromBuffer.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

using LanmeRo.Network.SmartGlass;
using LightJSON;

namespace LanmeRo.Network.JD2015
{
    public class GameStateData
    {
        /// <summary>
        /// Sets both the array sizes and the exact element count that the JSON arrays must have.
        /// </summary>
        public const int SMART_PHONE_MAX_PLAYERS = 6;

        /// <summary>
        /// Incoming values are cast without validation, so a number outside 0–5 is stored as an
        /// unnamed enum value rather than Unknown.
        /// </summary>
        public enum eGameState
        {
            Menus = 0,
            Lobby = 1,
            Game = 2,
            Recap = 3,
            NotPhoneScoring = 4,
            Unknown = 5
        }
        public eGameState _gameState;

        /// <summary>
        /// Each slot arrives as one integer holding two byte fields, which both deserializers split
        /// into these two members.
        /// </summary>
        public struct SlotData
        {
            public int _maxSlot;        // & 0xFF 
            public int _availableSlot;  // & 0xFF00
        }
        public int _maxCoaches;
        /// <summary>
        /// Only stored; neither deserializer uses it to limit how many player entries are read.
        /// </summary>
        public int _nbPlayers;

        public SlotData[] _slotInfo;

        public struct PlayerData
        {
            public int _playerId;
            public int _colorId;

            public int _asyncChallenger;

            public int _phoneId;
            public int _controlerId;
            public int _cameraId;

            public int _coachId;
            public int _coachSlotId;

            // Display Screen Info
            public int _score;
            public int _stars;
            public string _name;
        }

        public PlayerData[] _playerInfo;

        public int _currentPlayerID;

        public string _songName;
        public string _artist;
        public string _mapName;
        public bool _wdf;

        /// <summary>
        /// Any exception from deserialize propagates out of the constructor; ClientJSON catches it
        /// and logs it.
        /// </summary>
        public GameStateData(JSON message)
        {
            _slotInfo = new SlotData[GameStateData.SMART_PHONE_MAX_PLAYERS];
            _playerInfo = new PlayerData[GameStateData.SMART_PHONE_MAX_PLAYERS];

            // Parse the json objet and fill in the member variables
            deserialize(message);
        }

        /// <summary>
        /// The reader must be positioned at the first field, and it is left just past the WDF flag.
        /// </summary>
        public GameStateData(BinaryReader reader)
        {
            _slotInfo = new SlotData[GameStateData.SMART_PHONE_MAX_PLAYERS];
            _playerInfo = new PlayerData[GameStateData.SMART_PHONE_MAX_PLAYERS];

            // Parse the raw buffer and fill in the member variables
            deserialize(reader);
        }

        private void deserialize(JSON message)
        {
            // The number is truncated to an int before it is cast to the enum.
            _gameState = (eGameState)(int)message.GetField("State").NumberValue;

            _maxCoaches = (int)message.GetField("MaxCoaches").NumberValue;
            _nbPlayers =  (int)message.GetField("NoPlayers").NumberValue;

            JSON slotDataArray = message.GetField("SlotData");
            // A count other than six is treated as an error even when fewer players are active, so
            // senders must always pad to six entries.
            if (slotDataArray != null && slotDataArray.IsArray && slotDataArray.Elements.Count == GameStateData.SMART_PHONE_MAX_PLAYERS)
            {
                for (int i = 0; i < slotDataArray.Elements.Count; i++)
                {
                    int slotData = (int)slotDataArray.Elements[i].NumberValue;

                    // Example: a value of 0x0304 gives _maxSlot 4 from the low byte and
                    // _availableSlot 3 from the second byte; bits above the second byte are
                    // dropped.
                    _slotInfo[i]._maxSlot = (slotData & 0xFF);
                    _slotInfo[i]._availableSlot = ((slotData & 0xFF00) >> 8);
                }
			}
	        else
		    {
                deserializationError("SlotData");
		    }

            JSON playerDataArray = message.GetField("PlayerData");
            // The same exactly-six rule applies here as for SlotData.
            if (playerDataArray != null && playerDataArray.IsArray && playerDataArray.Elements.Count == GameStateData.SMART_PHONE_MAX_PLAYERS)
            {
                for (int i = 0; i < playerDataArray.Elements.Count; i++)
                {
                    JSON playerData = playerDataArray.Elements[i];

                    // The assignments go through the array index, so they change the stored struct
                    // in place rather than a copy.
                    _playerInfo[i]._playerId = (int)playerData.GetField("PlayerId").NumberValue;
                    _playerInfo[i]._colorId = (int)playerData.GetField("ColourId").NumberValue;
                    _playerInfo[i]._asyncChallenger = (int)playerData.GetField("AsyncChallenger").NumberValue;
                    _playerInfo[i]._phoneId = (int)playerData.GetField("PhoneId").NumberValue;
                    _playerInfo[i]._controlerId = (int)playerData.GetField("ControllerId").NumberValue;
                    _playerInfo[i]._cameraId = (int)playerData.GetField("CameraId").NumberValue;
                    _playerInfo[i]._coachId = (int)playerData.GetField("CoachId").NumberValue;
                    _playerInfo[i]._coachSlotId = (int)playerData.GetField("CoachSlotIdx").NumberValue;
                    _playerInfo[i]._score = (int)playerData.GetField("Score").NumberValue;
                    _playerInfo[i]._stars = (int)playerData.GetField("Stars").NumberValue;
                    _playerInfo[i]._name = playerData.GetField("Name").StringValue;
                }
            }
			else
			{
                deserializationError("PlayerData");
			}

            // Unlike WDF, none of these fields has a default; they are read directly from
            // GetField.
            _currentPlayerID = (int)message.GetField("PlayerNo").NumberValue;

            _songName = message.GetField("SongName").StringValue;
            _artist = message.GetField("Artist").StringValue;
            _mapName = message.GetField("MapName").StringValue;
            // WDF is the only top-level field that has a fallback: a missing value gives false.
            _wdf = message.GetFieldAsBool("WDF", false);
        }

        /// <summary>
        /// The layout is positional: three header ints, six slot ints, six player records of ten
        /// ints plus a name string, the current player int, three strings and a WDF int. Any change
        /// to the writer's order shifts every field after it.
        /// </summary>
        private void deserialize(BinaryReader reader)
        {
            int value;

            _gameState = (eGameState)reader.ReadInt32();

            _maxCoaches = reader.ReadInt32();
            _nbPlayers = reader.ReadInt32();

            for (int i = 0; i < GameStateData.SMART_PHONE_MAX_PLAYERS; i++)
            {
                value = reader.ReadInt32();
                _slotInfo[i]._maxSlot = (value & 0xFF);
                _slotInfo[i]._availableSlot = ((value & 0xFF00) >> 8);
            }

            for (int i = 0; i < GameStateData.SMART_PHONE_MAX_PLAYERS; i++)
            {
                _playerInfo[i]._playerId = reader.ReadInt32();
                _playerInfo[i]._colorId = reader.ReadInt32();
                _playerInfo[i]._asyncChallenger = reader.ReadInt32();
                _playerInfo[i]._phoneId = reader.ReadInt32();
                _playerInfo[i]._controlerId = reader.ReadInt32();
                _playerInfo[i]._cameraId = reader.ReadInt32();
                _playerInfo[i]._coachId = reader.ReadInt32();
                _playerInfo[i]._coachSlotId = reader.ReadInt32();
                _playerInfo[i]._score = reader.ReadInt32();
                _playerInfo[i]._stars = reader.ReadInt32();
                _playerInfo[i]._name = stringFromBuffer(reader);
            }

            _currentPlayerID = reader.ReadInt32();

            _songName = stringFromBuffer(reader);
            _artist = stringFromBuffer(reader);
            _mapName = stringFromBuffer(reader);

            // Any nonzero integer counts as true.
            _wdf = (reader.ReadInt32() == 0) ? false : true;
        }

        /// <summary>
        /// Reads an int32 byte length and then that many bytes. It then skips bytes to reach the
        /// next four-byte boundary: a 5-byte string has modulus 1, so 3 padding bytes are skipped,
        /// and the string uses 12 bytes in total with its length prefix.
        /// </summary>
        private string stringFromBuffer(BinaryReader reader)
        {
            int size = reader.ReadInt32();
            byte[] buffer = reader.ReadBytes(size);

            // Process padding
            int modulus = size % 4;
            if (modulus > 0)
            {
                reader.ReadBytes(4 - modulus);
            }

            // Decodes buffer.Length rather than size, so a stream that ends early yields a shorter
            // string instead of an exception here.
            return Encoding.UTF8.GetString(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Throws a plain Exception naming the field, which aborts the whole JSON deserialization.
        /// </summary>
        private void deserializationError(string field)
        {
            throw new Exception("Failed to deserialize message field " + field);
        }
    }
}
