using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Collections;

namespace TurboCharger
{
    /// <summary>
    /// Client side of the partner links; all state is static, and one shared connect event and one
    /// shared send event mean only one connect or send can be waited on at a time.
    /// </summary>
    class AsynchronousSocketClient
    {
        // ManualResetEvent instances signal completion.
        private static ManualResetEvent connectDone =
            new ManualResetEvent(false);

        private static ManualResetEvent sendDone =
            new ManualResetEvent(false);

        /// <summary>
        /// Maps an "ip:port" string to its open socket; the key is built before commas in the IP
        /// are turned into dots.
        /// </summary>
        private static Hashtable OpenConnections = new Hashtable();    
        private static TCMessage response = null;
        private static object lockSending = new object();

        /// <summary>
        /// Returns true only after the message (unless its type is None) was sent and a receive
        /// loop was started; every failure path returns false and leaves the failed-attempt count
        /// raised.
        /// </summary>
        public static bool StartClient(Partner partner, TCMessage Msg)
        {
            Socket client = null;
            string ip = partner.IP;
            int port = partner.Port;

            lock (lockSending)
            {
                // Connect to a remote device.
                try
                {
                    // give the last working Address a chance 
                    partner.FailedConnectionAttempt++;

                    // Attempts cycle in fours: count % 4 of 0 or 1 uses IP and Port, 2 uses the
                    // last known host with Port, 3 uses the last known host and port. For example,
                    // count 7 gives 3 and uses both parts of LastKnownIP. IndexOf > 0 needs at
                    // least one character before the colon.
                    if (partner.LastKnownIP.IndexOf(":") > 0 &&
                        ((partner.FailedConnectionAttempt) % 4) >= 2)
                    {
                        ip = partner.LastKnownIP.Split(":".ToCharArray())[0];
                        if (partner.FailedConnectionAttempt % 4 == 3)
                            port = Convert.ToInt32(partner.LastKnownIP.Split(":".ToCharArray())[1]);
                    }

                    // Cleared before each exchange so a reply from an earlier exchange is not
                    // taken for this one.
                    response = null;

                    string key = ip + ":" + port.ToString();
                    
                    if (OpenConnections.Contains(key))
                    {
                        client = OpenConnections[key] as Socket;
                    }
                    else
                    {
                        TCLogger.WriteLine(2, "Attempt connecting to {0}", key);

                        // Commas are accepted in place of dots in the configured address.
                        ip = ip.Replace(",", ".");

                        IPHostEntry ipHostInfo = Dns.Resolve(ip);

                        // Only the first resolved address is tried.
                        IPAddress ipAddress = ipHostInfo.AddressList[0];
                        IPEndPoint remoteEP = new IPEndPoint(ipAddress, port);

                        // Create a TCP/IP socket.
                        client = new Socket(AddressFamily.InterNetwork,
                            SocketType.Stream, ProtocolType.Tcp);

                        // Connect to the remote endpoint.
                        connectDone.Reset();
                        client.BeginConnect(remoteEP, new AsyncCallback(ConnectCallback), client);
                        // Waits up to 9000 ms, matching PACKETTIMEOUT; ConnectCallback sets the
                        // event on failure too, so a refused connection does not wait the full
                        // time.
                        bool Done = connectDone.WaitOne(9000, false);

                        // Timeout and refusal both return false; the raised attempt count lets the
                        // next call try another address.
                        if (!Done || !client.Connected)
                            return false;

                        TCLogger.WriteLine(2, "Connected to {0}", client.RemoteEndPoint);
                        // Only connected sockets are added to the pool.
                        OpenConnections.Add(key, client);
                        // This also stores the remote endpoint as LastKnownIP, which feeds the
                        // fallback above.
                        partner.ConnectPartner(client);
                        client.DontFragment = true;
                        client.NoDelay = true;
                        // big buffer..
                        client.SendBufferSize = 32 * 1024;
                        client.ReceiveBufferSize = 32 * 1024;
                    }
                    // A message of type None only opens the link. A send that fails is a failed
                    // attempt, and the socket is dropped.
                    if (Msg.Type != TCMessageType.None && !Send(client, Msg))
                    {
                        Disconnect(client);
                        return false;
                    }
                    Receive(client);
                    // A success restarts the fallback cycle at the configured address.
                    partner.FailedConnectionAttempt = 0;
                    return true;
                } catch (Exception e)
                {
                    TCLogger.WriteError(e);
                    // client is still null if resolving failed; Disconnect ignores null.
                    Disconnect(client);
                }
            }  

            return false;
        }

        /// <summary>
        /// Every path must set connectDone, or StartClient waits the full 9 s.
        /// </summary>
        private static void ConnectCallback(IAsyncResult ar)
        {

            Socket client = null;
            try
            {
                client = (Socket)ar.AsyncState;
                client.EndConnect(ar);
                TCLogger.WriteLine(2, "Socket connected to {0}", client.RemoteEndPoint.ToString());
                connectDone.Set();
            }

            catch (SocketException)    // connection refused
            {
                Disconnect(client);
                connectDone.Set();
            }
            catch (Exception e)
            {
                TCLogger.WriteError(e);
                Disconnect(client);
                connectDone.Set();
            }
        }

        private static void Receive(Socket client)
        {
            try
            {
                if (client.Connected)
                {
                    // Create the state object.
                    StateObject state = new StateObject();
                    state.workSocket = client;
                    // Begin receiving the data from the remote device.
                    client.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0,
                        new AsyncCallback(ReceiveCallback), state);
                }
            }
            catch (Exception e)
            {
                TCLogger.WriteError(e);
            }
        }

        /// <summary>
        /// Collects incoming chunks in state.stream; while state.EOF reports a complete message, it
        /// is parsed and dispatched, and any bytes past it are carried into a fresh stream.
        /// </summary>
        private static void ReceiveCallback(IAsyncResult ar)
        {
            // Retrieve the state object and the handler socket
            // from the asynchronous state object.
            Socket client = null;
            StateObject state = null;
            bool connected = false;

            try
            {
                state = (StateObject)ar.AsyncState;

                // A state with no socket ends the loop without rearming.
                if (state.workSocket == null)
                {
                    response = null;
                    state.stream.Dispose();
                    return;
                }
                client = state.workSocket;
                connected = client.Connected;
                if (!connected)
                {
                    state.stream.Dispose();
                    return;
                }
                
                // Read data from the server.
                int bytesRead = client.EndReceive(ar);

                // A zero-byte read means the partner closed the link, which drops the socket
                // so that the loop does not rearm below.
                if (bytesRead == 0)
                    Disconnect(client);
                else
                {
                    // There  might be more data, so store the data received so far.                    
                    state.stream.Write(state.buffer, 0, bytesRead);

                    // Counted as download only; uploads are counted in Send.
                    ConnectionManager.TransmittedBytes(bytesRead, false);

                    //
                    //  now do the whole thing again with new received buffer 
                    while (state.EOF)
                    {
                        if (state.stream.Length > 1)
                        {
                            response = new TCMessage(state.stream);
                            TCLogger.WriteLine(3, "Response received : {0}", response.ToString());
                            ConnectionManager.DoMessageReceived(client, response);

                            // Leftover is the stream length minus the parsed message's length,
                            // capped at bytesRead because only the latest chunk is still in the
                            // buffer. For example, a stream of 1500 bytes, a 1200-byte message and
                            // 1024 bytes just read leave 300 bytes, copied from buffer offset 724.
                            int remainingBytes = (int)state.stream.Length - state.ExpectedLength();
                            if (remainingBytes > bytesRead)
                                remainingBytes = bytesRead;

                            state.stream.Close();
                            state.stream = new MemoryStream();

                            // write remaining bytes from input buffer to new buffer
                            if (remainingBytes > 0)
                                if (response.Type != TCMessageType.None)
                                {
                                    state.stream.Write(state.buffer, bytesRead - remainingBytes, remainingBytes);
                                }
                        }
                    }
                }

                // Rearms the read so the next message on this socket is received.
                if (client.Connected)
                    client.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0,
                        new AsyncCallback(ReceiveCallback), state);
            }
            catch (Exception e)
            {
                // Any error drops the socket and clears the pending response.
                TCLogger.WriteError(e);
                response = null;
                Disconnect(client);
                if (state != null) state.stream.Dispose();
            }
        }

        /// <summary>
        /// Blocks up to 9000 ms for the send to complete and returns false on timeout. Bytes are
        /// counted as uploaded once the send has begun, not when it completes.
        /// </summary>
        public static bool Send(Socket client, TCMessage msg)
        {
            try
            {
                // Reset before BeginSend so a Set left over from an earlier send is not taken as
                // completion.
                sendDone.Reset();

                TCLogger.WriteLine(2, "Client sends "+msg.ToString());
                byte[] byteData = msg.GetBytes();

                // Begin sending the data to the remote device.
                client.BeginSend(byteData, 0, byteData.Length, 0, new AsyncCallback(SendCallback), client);

                ConnectionManager.TransmittedBytes(byteData.Length, true);

                bool x = sendDone.WaitOne(9000, false);
                return x;
            }
            catch (Exception e)
            {
                TCLogger.WriteError(e);
                Disconnect(client);
            }
            return false;
        }

        private static void SendCallback(IAsyncResult ar)
        {
            Socket client = null;
            try
            {
                // Retrieve the socket from the state object.
                client = (Socket)ar.AsyncState;

                // Complete sending the data to the remote device.
                if (client.Connected)
                {
                    int bytesSent = client.EndSend(ar);
                    Console.WriteLine("Sent {0} bytes to server.", bytesSent);
                }
                sendDone.Set();
            }
            catch (Exception e)
            {
                TCLogger.WriteError(e);
                Disconnect(client);
                sendDone.Set();
            }
        }

        /// <summary>
        /// Removes the pool entry for this socket and swallows every exception, so it can be called
        /// from catch blocks.
        /// </summary>
        public static void Disconnect(Socket handler)
        {
            try
            {
                if (handler == null)
                    return;

                if (OpenConnections.ContainsValue(handler))
                {
                    foreach (object k in OpenConnections.Keys)
                    {
                        if (OpenConnections[k] == handler)
                        {
                            OpenConnections.Remove(k);
                            break;
                        }
                    }
                }

                if (handler.Connected)
                {
                    TCLogger.WriteLine(2, "Client disconnects " + handler.RemoteEndPoint.ToString());
                    handler.Shutdown(SocketShutdown.Both);
                    handler.Close();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Closes every connected pooled socket, then empties the pool. It walks a copy, since a
        /// socket that is closed drops out of the pool in its receive callback.
        /// </summary>
        public static void DisconnectAll()
        {
            foreach (Socket client in new ArrayList(OpenConnections.Values))
            {
                Disconnect(client);
            }
            OpenConnections.Clear();
        }

        public static bool IsClientConnection(Socket handler)
        {
            return OpenConnections.ContainsValue(handler);
        }
    }
}
