/*
 * Holds one scoring update from the console, filled either from a JSON object or from four
 * consecutive Int32 values. It is delivered to handlers wrapped in ScoringDataMessageEventArgs.
 */
using System;
using LightJSON;
using System.IO;

namespace LanmeRo.Network.JD2015
{
    public class ScoringData
    {
        public int _score;
        public int _stars;
        public int _rating;

        public bool _goldMove;

        public ScoringData( JSON message )
        {
            this.deserialize( message );
        }

        public ScoringData( BinaryReader reader )
        {
            this.deserialize( reader );
        }

        void deserialize( JSON message )
        {
            // Missing fields default to 0 or false; numbers are truncated to int.
            _score = (int)message.GetFieldAsNumber( "Score", 0 );
            _stars = (int)message.GetFieldAsNumber( "Stars", 0 );
            _rating = (int)message.GetFieldAsNumber( "Rating", 0 );
            _goldMove = message.GetFieldAsBool( "GoldMove", false );
        }

        void deserialize( BinaryReader reader )
        {
            // The order is fixed (score, stars, rating, gold move), and the stream must match it.
            _score = reader.ReadInt32();
            _stars = reader.ReadInt32();
            _rating = reader.ReadInt32();
            // Any nonzero value counts as a gold move.
            _goldMove = reader.ReadInt32() == 0 ? false : true;
        }
    }

    public class ScoringDataMessageEventArgs : EventArgs
    {
        #region Properties
        public ScoringData Data { get; private set; }
        #endregion

        internal ScoringDataMessageEventArgs( ScoringData data )
        {
            this.Data = data;
        }
    }
}
