/*
 * Checks that the WebSocketManager client receives messages and connects again after the server
 * closes the connection, using a small WebSocket server on the loopback address.
 * StartGreetingServer answers each handshake and sends one text frame and then a close frame. It
 * then drops the socket and waits for the next connection, so a second greeting can only arrive
 * over a new connection. Listener adds each message to a list under a lock and releases a
 * semaphore once per message, so the test can wait for each message with a timeout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using AppFramework.Socket.WebSocket;
using Xunit;

namespace Tests.AppFramework
{
    public class WebSocketTests
    {
        /// <summary>A WebSocket server on 127.0.0.1 that greets each connection, then closes it.</summary>
        private static int StartGreetingServer(string greeting)
        {
            // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint and
            // returned.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The server is a background thread so it cannot keep the test process alive; its
            // accept loop never exits.
            new Thread(() =>
            {
                while (true)
                {
                    using (var client = listener.AcceptTcpClient())
                    {
                        var stream = client.GetStream();
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        string line, key = null;
                        // Reads request header lines up to the blank line that ends the handshake,
                        // keeping what follows the 18-character "Sec-WebSocket-Key:" prefix.
                        while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                            if (line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
                                key = line.Substring(18).Trim();
                        // The Sec-WebSocket-Accept value as the WebSocket handshake defines it:
                        // the key joined with the protocol's fixed GUID, SHA-1 hashed, then Base64
                        // encoded.
                        var accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                        var response = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                        stream.Write(response, 0, response.Length);
                        var payload = Encoding.UTF8.GetBytes(greeting);
                        // 0x81 starts a final, unmasked text frame, and a one-byte length holds
                        // only values below 126, so the greeting must stay under 126 UTF-8 bytes.
                        stream.Write(new byte[] { 0x81, (byte)payload.Length }, 0, 2);
                        stream.Write(payload, 0, payload.Length);
                        Thread.Sleep(300);
                        // 0x88 with a zero length is a close frame; after the next pause the using
                        // block disposes the socket and the loop accepts the next connection.
                        stream.Write(new byte[] { 0x88, 0x00 }, 0, 2);
                        Thread.Sleep(300);
                    }
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private class Listener : WebSocketManager
        {
            public readonly List<string> Messages = new List<string>();
            public readonly SemaphoreSlim Received = new SemaphoreSlim(0);

            public Listener(string url) : base(url) { }

            protected override void WebSocketOnOpened(object sender, EventArgs eventArgs) { }

            protected override void WebSocketOnMessageReceived(object sender, WebSocket4Net.MessageReceivedEventArgs e)
            {
                lock (Messages) Messages.Add(e.Message);
                Received.Release();
            }

            protected override void WebSocketOnError(object sender, SuperSocket.ClientEngine.ErrorEventArgs errorEventArgs) { }
        }

        [Fact]
        public void ClientReceivesAndReconnectsAfterTheServerCloses()
        {
            var port = StartGreetingServer("hello");
            using (var client = new Listener("ws://127.0.0.1:" + port + "/"))
            {
                // Each Wait consumes one release, so two successful waits mean two greetings, from
                // two separate connections.
                Assert.True(client.Received.Wait(10000));
                Assert.True(client.Received.Wait(10000));
                // Only the first two are compared because the server greets every later
                // reconnection too, so more messages may already be in the list.
                lock (client.Messages) Assert.Equal(new[] { "hello", "hello" }, client.Messages.GetRange(0, 2));
            }
        }
    }
}
