/*
 * Adapts a console-specific JD2015 client to the MsgConnection contract. Outgoing JSON is routed
 * through LegacyMessageTranslator, which both answers the phone itself and sends converted
 * messages to the client. Translator output is raised again as this connection's OnMessage. Open,
 * close and error events from the client are forwarded unchanged through the base helpers, and
 * Update is passed straight to the client.
 */
using System;
using static LanmeRo.Models.ConsoleServer;
using LightJSON;
using UnityEngine;
using WebSocketSharp;


namespace LanmeRo.Network
{
	/// <summary>
	/// Chooses the wire format by console: ClientJSON for Xbox One, ClientBinary for PS4.
	/// </summary>
	public class JD2015MsgConnection : MsgConnection
	{
		#region Constructors

		public JD2015MsgConnection( string host, string titleID, ConsoleType type )
		{
			if( type == ConsoleType.X1 )
			{
				this._client = new JD2015.ClientJSON( host, titleID );
			}
			else if( type == ConsoleType.PS4 )
			{ 
				this._client = new JD2015.ClientBinary( host, titleID );
			}

			// The translator subscribes to the client's game-state and scoring events in its
			// constructor, so it must be created after the client.
			this._msgTranslator = new JD2015.LegacyMessageTranslator( this._client );
			this._msgTranslator.OnMessage += handleOnMessage;

			this._client.OnOpen += handleOnOpen;
			this._client.OnClose += handleOnClose;
			this._client.OnError += handleOnError;
		}

		#endregion // Constructor

		#region MsgConnection Implementation

		/// <summary>
		/// Detaches all handlers, then disposes the client. Afterwards both fields are null, so any
		/// further call on this connection throws NullReferenceException.
		/// </summary>
		public override void Dispose()
		{
			Debug.Log( "Calling dispose on JD2015MsgConnection" );

			this._client.OnOpen -= handleOnOpen;
			this._client.OnClose -= handleOnClose;
			this._client.OnError -= handleOnError;

			this._msgTranslator.OnMessage -= handleOnMessage;
			this._msgTranslator = null;

			this._client.Dispose();
			this._client = null;
		}

		public override void ConnectAsync()
		{
			this._client.ConnectAsync();
		}

		public override void CloseAsync( UInt16 code, string reason )
		{
			this._client.CloseAsync( code, reason );
		}

		/// <summary>
		/// Sending does not go to the client directly; the translator decides what, if anything,
		/// the client receives.
		/// </summary>
		public override void SendAsync( JSON message )
		{
			this._msgTranslator.SendAsync( message );
		}

		public override void Update()
		{
			this._client.Update();
		}
		#endregion

		#region Event Handlers

		private void handleOnOpen( object sender, EventArgs args )
		{
			onOpen( args );
		}

		private void handleOnMessage( object sender, JSONMessageEventArgs args )
		{
			onMessage( args );
		}

		private void handleOnClose( object sender, CloseEventArgs args )
		{
			onClose( args );
		}

		private void handleOnError( object sender, ErrorEventArgs args )
		{
			onError( args );
		}
		#endregion

		private JD2015.Client _client;
		private JD2015.LegacyMessageTranslator _msgTranslator;
	}
}
