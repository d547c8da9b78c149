/*
 * Base class for connections that exchange JSON with the phone. Subclasses implement connecting,
 * closing, sending and Update, and report activity through the protected on* methods. Each of
 * those raises the matching public event with this connection as sender and does nothing when no
 * one is subscribed.
 */
using System;
using LightJSON;
using WebSocketSharp;

namespace LanmeRo.Network
{
	public abstract class MsgConnection : IDisposable
	{
		#region Constructors
		protected MsgConnection()
		{
		}
		#endregion

		#region Abstract Methods

		public abstract void ConnectAsync();

		public abstract void CloseAsync( UInt16 code, string reason );

		public abstract void SendAsync( JSON message );

		public abstract void Update();

		#endregion

		#region Event Handlers

		protected virtual void onOpen( EventArgs args )
		{
			if( OnOpen != null )
			{
				OnOpen( this, args );
			}
		}

		protected virtual void onClose( CloseEventArgs args )
		{
			if( OnClose != null )
			{
				OnClose( this, args );
			}
		}

		protected virtual void onMessage( JSONMessageEventArgs args )
		{
			if( OnMessage != null )
			{
				OnMessage( this, args );
			}
		}

		protected virtual void onError( ErrorEventArgs args )
		{
			if( OnError != null )
			{
				OnError( this, args );
			}
		}
		#endregion

		#region Events 

		public event EventHandler OnOpen;

		public event EventHandler<CloseEventArgs> OnClose;

		public event EventHandler<JSONMessageEventArgs> OnMessage;

		public event EventHandler<ErrorEventArgs> OnError;

		#endregion

		#region Contract Implementation

		/// <summary>
		/// Does nothing by default; subclasses that hold a client override it to release that
		/// client.
		/// </summary>
		public virtual void Dispose() { }

		#endregion
	}
}
