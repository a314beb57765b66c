/*
 * Keeps one WebSocket4Net connection to a fixed URL, and subclasses handle the open, message and
 * error events. A close event throws the socket away and opens a new one. This repeats until
 * Dispose turns that off.
 */
using System;

namespace AppFramework.Socket.WebSocket
{
	public abstract class WebSocketManager : IDisposable
	{
		private WebSocket4Net.WebSocket _webSocket;

		public WebSocketManager( string url )
		{
			// Set before the first connection is made, so a close during that first attempt
			// already reconnects.
			IsReconnect = true;
			Url         = url;
			OnInitWebSocket();
		}

		public string Url { get; private set; }

		private bool IsReconnect { get; set; }

		private void OnInitWebSocket()
		{
			_webSocket = new WebSocket4Net.WebSocket( Url );

			_webSocket.Opened += WebSocketOnOpened;
			_webSocket.MessageReceived += WebSocketOnMessageReceived;
			_webSocket.Error += WebSocketOnError;
			_webSocket.Closed += WebSocketOnClosed;

			_webSocket.Open();
		}

		protected abstract void WebSocketOnOpened( object sender, EventArgs eventArgs );

		protected abstract void WebSocketOnMessageReceived( object sender, WebSocket4Net.MessageReceivedEventArgs messageReceivedEventArgs );

		protected abstract void WebSocketOnError(
			object                      sender
		  , SuperSocket.ClientEngine.ErrorEventArgs errorEventArgs );

		/// <summary>
		/// Every close disposes the socket and reopens with a new one and the same URL until Dispose
		/// turns reconnecting off.
		/// </summary>
		protected virtual void WebSocketOnClosed( object sender, EventArgs eventArgs )
		{
			// An override that does not call this base method loses the reconnect.
			if ( IsReconnect )
			{
				_webSocket.Dispose();
				OnInitWebSocket();
			}
		}

		public void Dispose()
		{
			// Cleared before Close so that the Closed event this raises does not open a new
			// socket.
			IsReconnect = false;
			_webSocket.Close();
			_webSocket.Dispose();
		}
	}
}
