using System;

namespace LanmeRo.Network
{
	/// <summary>
	/// Provides data for a binary message event.
	/// </summary>
	public class BinaryMessageEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BinaryMessageEventArgs"/> class.
		/// </summary>
		/// <param name="data">The message received.</param>
		internal BinaryMessageEventArgs (byte[] data)
		{
			// The caller's array is stored as is, not copied, so caller and handlers share it;
			// null is kept.
			Data = data;
		}
        
	    /// <summary>
	    /// Gets the message received.
	    /// </summary>
	    public byte[] Data { get; private set; }
	}
}
