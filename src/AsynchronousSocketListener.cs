/*
 * Accepts TCP connections from partners on Port and reads framed messages from each one, handing
 * every complete message to ConnectionManager.DoMessageReceived. StartListening binds the socket
 * and posts the first asynchronous accept. AcceptCallback adds each new socket to the shared
 * OpenConnections pool, starts its receive loop and posts the next accept. ReceiveCallback keeps
 * one StateObject per socket and posts a new read after each one it handles. Send and Disconnect
 * can be called from other threads, so the pool is guarded by its own lock, and a socket counts as
 * live only while it is in the pool.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Collections.Generic;

namespace TurboCharger
{
    /// <summary>
    /// Server side of the partner links, the mirror of AsynchronousSocketClient: accepts partners
    /// on Port and reads their messages with StateObject's framing.
    /// </summary>
    class AsynchronousSocketListener
    {
        /// <summary>
        /// Read only when StartListening binds, so a new value takes effect the next time listening
        /// starts.
        /// </summary>
        public static int Port = 59991;

        private static Socket listener = null;
        /// <summary>
        /// Holds every accepted socket that is still live; Disconnect uses removal from it to close
        /// each socket only once.
        /// </summary>
        private static List<Socket> OpenConnections = new List<Socket>();

        /// <summary>
        /// Returns at once; connections are accepted on every local address.
        /// </summary>
        public static void StartListening()
        {
            try
            {
                listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                listener.Bind(new IPEndPoint(IPAddress.Any, Port));
                // The backlog of 100 caps how many pending connections wait for AcceptCallback.
                listener.Listen(100);
                // Only one accept is posted at a time; AcceptCallback posts the next, so the chain
                // keeps going after every connection.
                listener.BeginAccept(new AsyncCallback(AcceptCallback), listener);
                TCLogger.WriteLine(2, "Listening on port {0}", Port);
            }
            catch (Exception e)
            {
                // Errors are logged rather than thrown, so the caller carries on without a
                // listener.
                TCLogger.WriteError(e);
            }
        }

        private static void AcceptCallback(IAsyncResult ar)
        {
            Socket server = (Socket)ar.AsyncState;
            try
            {
                // Once StopListening has closed the socket this throws ObjectDisposedException,
                // and the return below ends the accept chain.
                Socket handler = server.EndAccept(ar);
                TCLogger.WriteLine(2, "Partner connected from {0}", handler.RemoteEndPoint);
                // Turns off Nagle batching so short protocol messages go out at once; both buffers
                // are set to 32 * 1024 = 32768 bytes.
                handler.NoDelay = true;
                handler.SendBufferSize = 32 * 1024;
                handler.ReceiveBufferSize = 32 * 1024;
                lock (OpenConnections)
                {
                    OpenConnections.Add(handler);
                }
                // Each connection gets its own StateObject, which is passed from one
                // ReceiveCallback to the next.
                StateObject state = new StateObject();
                state.workSocket = handler;
                handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0,
                    new AsyncCallback(ReceiveCallback), state);
            }
            catch (ObjectDisposedException)
            {
                // StopListening closed the socket.
                return;
            }
            catch (Exception e)
            {
                TCLogger.WriteError(e);
            }
            // Reached also after a failure with one connection, so a single bad client does not
            // stop later accepts.
            try
            {
                server.BeginAccept(new AsyncCallback(AcceptCallback), server);
            }
            catch (Exception e)
            {
                TCLogger.WriteError(e);
            }
        }

        /// <summary>
        /// Reads as AsynchronousSocketClient.ReceiveCallback does; a closed or failed socket
        /// leaves the pool.
        /// </summary>
        private static void ReceiveCallback(IAsyncResult ar)
        {
            StateObject state = (StateObject)ar.AsyncState;
            Socket handler = state.workSocket;
            try
            {
                int bytesRead = handler.EndReceive(ar);
                // A zero-byte read means the peer closed the connection.
                if (bytesRead <= 0)
                {
                    Disconnect(handler);
                    return;
                }
                state.stream.Write(state.buffer, 0, bytesRead);
                // The false argument counts these bytes as downloaded.
                ConnectionManager.TransmittedBytes(bytesRead, false);

                // Handles every complete message the stream holds, so one read that carries
                // several messages dispatches them all.
                while (state.EOF)
                {
                    TCMessage message = new TCMessage(state.stream);
                    TCLogger.WriteLine(3, "Request received : {0}", message.ToString());
                    ConnectionManager.DoMessageReceived(handler, message);

                    // Bytes past the message start the next one.
                    int remainingBytes = (int)state.stream.Length - state.ExpectedLength();
                    // The leftover is copied from the tail of the last read buffer, so no more
                    // than bytesRead bytes can come from it: with bytesRead 50 and 20 left over,
                    // buffer[30..50) is kept.
                    if (remainingBytes > bytesRead)
                        remainingBytes = bytesRead;
                    state.stream.Close();
                    state.stream = new MemoryStream();
                    // After a message of type None, any leftover bytes are dropped and the next
                    // message starts with an empty stream.
                    if (remainingBytes > 0 && message.Type != TCMessageType.None)
                        state.stream.Write(state.buffer, bytesRead - remainingBytes, remainingBytes);
                }

                // Posted only after the buffered messages are handled, so the reads for a socket
                // never overlap and share state.buffer in turn.
                handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0,
                    new AsyncCallback(ReceiveCallback), state);
            }
            catch (Exception e)
            {
                // A socket already removed by Disconnect or StopListening fails here as expected,
                // so only errors on live sockets are logged.
                if (IsServerConnection(handler))
                    TCLogger.WriteError(e);
                Disconnect(handler);
            }
        }

        /// <summary>
        /// Counts the bytes as uploaded, as AsynchronousSocketClient.Send does.
        /// </summary>
        public static bool Send(Socket handler, TCMessage msg)
        {
            try
            {
                TCLogger.WriteLine(2, "Server sends " + msg.ToString());
                byte[] byteData = msg.GetBytes();
                // Locks the socket so that messages sent from different threads go out whole and
                // do not interleave.
                lock (handler)
                {
                    handler.Send(byteData);
                }
                // The bytes are counted only after Send returns; a failure disconnects the socket
                // and returns false instead.
                ConnectionManager.TransmittedBytes(byteData.Length, true);
                return true;
            }
            catch (Exception e)
            {
                TCLogger.WriteError(e);
                Disconnect(handler);
            }
            return false;
        }

        public static void Disconnect(Socket handler)
        {
            lock (OpenConnections)
            {
                // Returns early when the socket was already removed, so repeated calls from Send,
                // ReceiveCallback and StopListening close it only once.
                if (!OpenConnections.Remove(handler))
                    return;
            }
            try
            {
                TCLogger.WriteLine(2, "Server disconnects " + handler.RemoteEndPoint.ToString());
                // Failures here, such as from a peer that is already gone, are ignored so that
                // Close below always runs.
                handler.Shutdown(SocketShutdown.Both);
            }
            catch
            {
            }
            handler.Close();
        }

        public static void StopListening()
        {
            if (listener != null)
            {
                // Closing the listener makes the pending accept end with ObjectDisposedException.
                listener.Close();
                listener = null;
            }
            // Works on a copy because Disconnect removes each socket from the pool.
            foreach (Socket handler in OpenConnections.ToArray())
            {
                Disconnect(handler);
            }
        }

        public static bool IsServerConnection(Socket handler)
        {
            lock (OpenConnections)
            {
                // A null socket counts as not connected.
                return handler != null && OpenConnections.Contains(handler);
            }
        }
    }
}
