using System;
using UnityEngine;

namespace LanmeRo.Network.JD2015
{
    /// <summary>
    /// A simple package for sending message events.
    /// </summary>
    public class GameStateDataMessageEventArgs : EventArgs
    {
        /// <summary>
        /// An internal constructor that sets the message to the given content.
        /// </summary>
        /// <param name="data">
        /// A <see cref="GameStateData"/> that contains content for the message.
        /// </param>
        internal GameStateDataMessageEventArgs(GameStateData data)
        {
            // Stores the instance given to it, so handlers share one GameStateData object with the
            // sender.
            this.Data = data;
        }

        /// <value>
        /// A <see cref="GameStateData"/> that represents the JSON message data.
        /// </value>
        public GameStateData Data { get; private set; }
    }
}
