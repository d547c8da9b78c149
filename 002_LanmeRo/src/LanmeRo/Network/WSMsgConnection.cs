using System;
using System.Collections.Generic;
using System.Threading;
using LightJSON;
using UnityEngine;
using WebSocketSharp;
using WebSocketSharp.Net;

namespace LanmeRo.Network
{
	/// <summary>
	/// Adapts a websocket-sharp socket to MsgConnection, converting library events into the base
	/// class callbacks.
	/// </summary>
	public class WSMsgConnection : MsgConnection
	{
		private WebSocket _ws;

		public WSMsgConnection (string url, params string[] protocols)
		{
			this._ws = new WebSocket (url, protocols);
			this._ws.OnOpen += this.handleOnOpen;
			this._ws.OnClose += this.handleOnClose;
			this._ws.OnMessage += this.handleOnMessage;
			this._ws.OnError += this.handleOnError;
		}

		// The served package's ConnectAsync, CloseAsync and SendAsync call delegate BeginInvoke, which .NET does not
		// support: connecting and closing block on a pool thread instead, and sending is done in the call. It also
		// keeps its Pong frame internal, so the heartbeat below is a Ping.
		public override void ConnectAsync ()
		{
			ThreadPool.QueueUserWorkItem (state => this._ws.Connect ());
		}

		public override void CloseAsync (ushort code, string reason)
		{
			ThreadPool.QueueUserWorkItem (state => this._ws.Close (code, reason));
		}

		public override void SendAsync (LightJSON.JSON message)
		{
			_ws.Send (JSON.Stringify (message));
		}

		public override void Update ()
		{

		}

		private void handleOnOpen (object sender, EventArgs args)
		{
			// Starts a keep-alive loop on a pool thread only once the socket is open; each pass
			// re-queues itself.
			ThreadPool.QueueUserWorkItem (checkPingTimeout, this._ws);

			this.onOpen (args);
		}

		private void handleOnMessage (object sender, MessageEventArgs args)
		{
			// Every incoming frame is parsed as JSON before being handed on.
			this.onMessage (new JSONMessageEventArgs (JSON.Parse (args.Data)));
		}

		private void handleOnClose (object sender, WebSocketSharp.CloseEventArgs args)
		{
			this.onClose (new CloseEventArgs (args.Code, args.Reason));
		}

		private void handleOnError (object sender, WebSocketSharp.ErrorEventArgs args)
		{
			this.onError (new ErrorEventArgs (args.Message, args.Exception));
		}

		private static void checkPingTimeout (object state)
		{
			WebSocket ws = (WebSocket)state;

			// Checks run about every five seconds, on a pool thread rather than Unity's main
			// thread.
			Thread.Sleep (5000);

			// Ends the loop once the socket has disconnected, so no further checks are queued.
			if (ws.ReadyState != WebSocketState.Open)
			{
				return;
			}

			ws.Ping ();

			if (!ws.IsAlive)
			{
				// Closes the socket when IsAlive reports it unresponsive; the loop stops here.
				ws.Close ();
			}
			else
			{
				ThreadPool.QueueUserWorkItem (checkPingTimeout, ws);
			}
		}
	}
}
