/*
 * Routes messages between the rest of the program and the client and listener socket pools, and
 * measures traffic. Send picks the pool that owns a partner's socket, or opens a new client
 * connection. SendAndReceive registers the reply it expects, sends, then blocks until
 * DoMessageReceived, called from the client's receive callback, matches an incoming message to
 * that wait and hands it over through one shared slot and event. Messages no one waits for go to
 * the MessageReceived event, Disconnect wakes a waiter whose socket went away, and
 * TransmittedBytes keeps the counters behind the speed limit.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace TurboCharger
{
    /// <summary>
    /// Handlers get the socket a message came on and the parsed message; DoMessageReceived raises
    /// it for messages no SendAndReceive call is waiting for.
    /// </summary>
    public delegate void MessageReceivedEvent(Socket handler, TCMessage msg);

    internal static class ConnectionManager
    {
        /// <summary>
        /// A single event and result slot: only one reply can be handed over at a time, so
        /// SendAndReceive waits for one reply at a time, and the waiter checks type and socket
        /// after it wakes.
        /// </summary>
        private static ManualResetEvent messageReceived = new ManualResetEvent(false);
        private static TCMessage receivedMessage = null;
        private static Socket receivedHandler = null;
        /// <summary>
        /// Pending waits, one entry per SendAndReceive call in progress; an incoming message goes
        /// to the waiter only when both its type and its socket match an entry.
        /// </summary>
        private static List<ExpectedMessageStruct> expectedMessage = new List<ExpectedMessageStruct>();

        /// <summary>
        /// Guards expectedMessage and the result slot together, so registering a wait, matching a
        /// reply and waking on disconnect cannot interleave.
        /// </summary>
        private static object lockReceiveMessage = new object();
        /// <summary>
        /// Serialises SendAndReceive, so at most one request waits for its reply at a time.
        /// </summary>
        private static object lockSendAndReceive = new object();

        public const bool TCPIP = true;
        public const int PACKETTIMEOUT = 9000;  // ms
        public const int RESPONSE_MESSAGE_TIMEOUT = 27000;  // ms
        public const int NUMBER_OF_FASTTRANSMIT = 3;
        public const int CRC_SEGMENTS = 400; // file will be checked for CRC with 400 equal pieces of file

        /// <summary>
        /// Being a struct, two entries with the same type and socket compare equal, which lets
        /// IndexOf and Remove in SendAndReceive find the entry it added.
        /// </summary>
        private struct ExpectedMessageStruct
        {
            public TCMessageType MessageType;
            public Socket Handler;
        }

        public static bool ConnectionEnabled = true;

        public static event MessageReceivedEvent MessageReceived;   // This event will be raised if any message comes in
                                                                                            // that is not expected.

        public static long TotalUploadedBytes = 0;
        public static long TotalDownloadedBytes = 0;

        /// <summary>
        /// The listener starts only when this node accepts incoming connections and connections are
        /// enabled; stale waits are dropped either way.
        /// </summary>
        public static void StartConnection()
        {
            if (TCSettings.ActiveIP && ConnectionEnabled)
            {
                AsynchronousSocketListener.Port = TCSettings.Port;
                AsynchronousSocketListener.StartListening();
            }
            lock (lockReceiveMessage)
            {
                expectedMessage.Clear();
            }
        }

        /// <summary>
        /// Client sockets are closed first, then the listener stops; any registered waits are
        /// discarded.
        /// </summary>
        public static void StopConnection()
        {
            AsynchronousSocketClient.DisconnectAll();
            AsynchronousSocketListener.StopListening();
            lock (lockReceiveMessage)
            {
                expectedMessage.Clear();
            }
        }

        #region SpeedMeter

        /// <summary>
        /// Bytes in both directions since the last GetTransmittedBytes call, which reads this value
        /// and sets it back to zero.
        /// </summary>
        static int BytesTransmitted = 0;

        struct MessageLog
        {
            public DateTime TimeStamp;
            public int Size;
        }

        /// <summary>
        /// Only uploads are logged, and only the most recent MESSAGELOGSIZE entries are kept;
        /// CurrentOutgoingSpeed averages over them.
        /// </summary>
        static List<MessageLog> MessageLogList = new List<MessageLog>();
        const int MESSAGELOGSIZE = 100;

        /// <summary>
        /// Called from socket callbacks and senders alike, so the counters and the log are
        /// changed under a lock.
        /// </summary>
        public static void TransmittedBytes(int bytes, bool upload)
        {
            lock (MessageLogList)
            {
                BytesTransmitted += bytes;
                if (upload)
                {
                    TotalUploadedBytes += bytes;
                    MessageLog messageLog;
                    messageLog.TimeStamp = DateTime.Now;
                    messageLog.Size = bytes;
                    MessageLogList.Add(messageLog);
                    if (MessageLogList.Count > MESSAGELOGSIZE)
                        MessageLogList.RemoveAt(0);
                }
                else
                {
                    TotalDownloadedBytes += bytes;
                }
            }
        }

        public static int GetTransmittedBytes()
        {
            int temp = BytesTransmitted;
            BytesTransmitted = 0;
            return temp;
        }

        /// <summary>
        /// Average upload rate in bytes per second: the logged sizes are summed and divided by the
        /// seconds between the oldest entry and now, built from the hour, minute and second fields.
        /// For example, 20000 bytes with the oldest entry at 10:00:05 and now at 10:00:15 gives
        /// 20000 / 10 = 2000. An oldest entry from another day of the month, or a period of zero or
        /// less, gives 0.
        /// </summary>
        public static int CurrentOutgoingSpeed()
        {
            lock (MessageLogList)
            {
                if (MessageLogList.Count == 0)
                    return 0;

                if (DateTime.Now.Day != MessageLogList[0].TimeStamp.Day)
                    return 0;

                long size = 0;
                foreach (MessageLog messageLog in MessageLogList)
                {
                    size += messageLog.Size;
                }

                long period = 
                    (((DateTime.Now.Second - MessageLogList[0].TimeStamp.Second)) +
                    ((DateTime.Now.Minute - MessageLogList[0].TimeStamp.Minute) * 60) +
                     ((DateTime.Now.Hour- MessageLogList[0].TimeStamp.Hour) * 60 * 60));

                if (period <= 0)
                    return 0;

                int speed = (int) (size / period);

                return speed;
            }
        }

        /// <summary>
        /// With BandwidthLimit 50, uploads are over the limit once the average reaches 50 * 1024 =
        /// 51200 bytes per second; a limit of 0, or no traffic since the last GetTransmittedBytes,
        /// means no limit applies.
        /// </summary>
        public static bool IsOverSpeedLimit()
        {
            if (BytesTransmitted == 0)
                return false;

            if (TCSettings.BandwidthLimit == 0)
                return false;

            int speed = CurrentOutgoingSpeed();

            return (speed >= (TCSettings.BandwidthLimit * 1024));
        }
    
        #endregion

        /// <summary>
        /// A corrupt message drops its socket, which may wake a waiter for it. Otherwise the first
        /// pending wait with the same type and socket gets the message through the shared slot, and
        /// only messages that match no wait are raised on MessageReceived. Nothing is delivered
        /// while connections are disabled.
        /// </summary>
        public static void DoMessageReceived(Socket handler, TCMessage msg)
        {
            if (!ConnectionEnabled)
                return;

            if (msg.IsCorrupt())
            {
                TCLogger.WriteLine(2, "Disconnecting due corrupt message from " + handler.ToString());
                Disconnect(handler);
                return;
            }
            lock (lockReceiveMessage)
            {
                foreach (ExpectedMessageStruct i in expectedMessage)
                {
                    if (i.MessageType == msg.Type && i.Handler == handler)
                    {
                        TCLogger.WriteLine(3, "Matching message: " + msg.ToString());
                        receivedMessage = msg;
                        receivedHandler = handler;
                        messageReceived.Set();
                        return;
                    }
                    else
                    {
                        TCLogger.WriteLine(3, "Not matching message: " + i.MessageType.ToString() + " vs " + msg.ToString());
                    }
                }
            }
            MessageReceived(handler, msg);
        }

        /// <summary>
        /// Sends over whichever pool owns the partner's socket; a socket in neither pool, null
        /// included, ends in the exception.
        /// </summary>
        private static bool ExecuteSend(Partner partner, TCMessage msg)
        {
            TCLogger.WriteLine(3, "ConnectionManager.ExecuteSend()");
            if (!ConnectionEnabled)
                return false;

            System.Net.Sockets.Socket handler = partner.ActiveConnection;
            if (AsynchronousSocketClient.IsClientConnection(handler))
                return AsynchronousSocketClient.Send(handler, msg);
            
            if (AsynchronousSocketListener.IsServerConnection(handler))
                return AsynchronousSocketListener.Send(handler, msg);

            throw new NullReferenceException("Handler is null");
        }

        /// <summary>
        /// Returns the reply of type expectedAck from the target's socket, or null when the target
        /// is missing or passive, connecting fails, the socket drops, RESPONSE_MESSAGE_TIMEOUT
        /// passes, the reply is corrupt, or anything throws.
        /// </summary>
        public static TCMessage SendAndReceive(Partner target, TCMessage msg, TCMessageType expectedAck)
        {
            lock (lockSendAndReceive)
            try
            {
                if (target == null) return null;
                if (!ConnectionEnabled) return null;

                // A socket that no pool holds any more has been closed, so the partner's link is
                // cleared and a new one is opened below.
                if (target.ActiveConnection != null && 
                    !AsynchronousSocketClient.IsClientConnection(target.ActiveConnection) && 
                    !AsynchronousSocketListener.IsServerConnection(target.ActiveConnection))
                    target.Disconnect();

                if (target.ActiveConnection == null)
                {
                    if (!target.ActiveIP)  // Partner is passive, don't try to connect
                        return null;

                    // Connects without sending, so that the message goes once, below, after its
                    // reply is expected.
                    if (!ConnectToPartner(target, new TCMessage(TCMessageType.None)))
                        return null;
                }

                // The wait is registered before the send, so a reply that arrives quickly still
                // finds its entry.
                ExpectedMessageStruct expMess;
                expMess.Handler = target.ActiveConnection;
                expMess.MessageType = expectedAck;
                lock (lockReceiveMessage)
                {
                    receivedMessage = null;
                    messageReceived.Reset();
                    expectedMessage.Add(expMess);
                }
                Send(target, msg);
                target.BytesUploaded += (int)msg.GetBytes().Length;
                bool sign = false;
                // Loop until we get the expected message, or the peer closes the connection
                // or time limit reaches
                DateTime destTime = DateTime.Now.AddMilliseconds(RESPONSE_MESSAGE_TIMEOUT);
                // A wake with the wrong type or socket sets sign back to false and waits again
                // until the deadline; Disconnect wakes this loop with a null message, which ends
                // it.
                while (!sign && ConnectionEnabled)
                {
                    if (DateTime.Now > destTime || target.ActiveConnection == null || !ConnectionEnabled)
                        sign = false;
                    else
                        sign = messageReceived.WaitOne(RESPONSE_MESSAGE_TIMEOUT, false);

                    if (!sign || receivedMessage == null)
                    {
                        lock (lockReceiveMessage)
                        {
                            // Every equal entry is removed, so no stale wait can catch a later
                            // message.
                            while (expectedMessage.IndexOf(expMess) >= 0)
                            {
                                expectedMessage.Remove(expMess);
                            }
                        }
                        return null;
                    }

                    if (expMess.MessageType != receivedMessage.Type || receivedHandler != expMess.Handler)
                        sign = false;
                }

                lock (lockReceiveMessage)
                {
                    while (expectedMessage.IndexOf(expMess) >= 0)
                    {
                        expectedMessage.Remove(expMess);
                    }
                }

                if (receivedMessage != null && receivedMessage.IsCorrupt())
                    return null;

                TCLogger.WriteLine(3, "Response received: "+receivedMessage.ToString());

                // Downloaded bytes are counted only for a reply that is returned.
                target.BytesDownloaded += (int)(receivedMessage.GetBytes().Length);
                return receivedMessage;
            }
            catch (Exception e)
            {
                TCLogger.WriteError(e);
                return null;
            }
        }

        private static bool ConnectToPartner(Partner partner, TCMessage msg)
        {
            if (!ConnectionEnabled)
                return false;

            return (AsynchronousSocketClient.StartClient(partner, msg));
        }

        /// <summary>
        /// Closes the partner's socket in its pool, then clears the partner's connection and
        /// connection time.
        /// </summary>
        public static void Disconnect(Partner partner)
        {
            System.Net.Sockets.Socket handler = partner.ActiveConnection;
            if (handler != null)
            {
                Disconnect(handler); partner.Disconnect();
            }
        }

        /// <summary>
        /// A None message counts as sent without touching the network. Without a live link, an
        /// active partner is connected and StartClient sends msg as part of connecting, while a
        /// passive partner cannot be reached and false is returned. Uploaded bytes are added before
        /// ExecuteSend reports its result.
        /// </summary>
        public static bool Send(Partner target, TCMessage msg)
        {
            TCLogger.WriteLine(3, "ConnectionManager.Send()");

            if (msg.Type == TCMessageType.None)
                return true;

            if (target == null)
                return false;

            if (!ConnectionEnabled)
                return false;

            if (target.ActiveConnection != null &&
                !AsynchronousSocketClient.IsClientConnection(target.ActiveConnection) &&
                !AsynchronousSocketListener.IsServerConnection(target.ActiveConnection))
                target.Disconnect();

            if (target.ActiveConnection == null)
            {
                if (!target.ActiveIP)
                    return false;

                // Create a new connection
                if (!ConnectToPartner(target,msg))
                    return false;

                target.BytesUploaded += (int)msg.GetBytes().Length;

                return true;
            }
            else
            {
                target.BytesUploaded += (int)msg.GetBytes().Length;

                return ExecuteSend(target, msg);
            }
        }

        /// <summary>
        /// After the socket is closed in its pool, a waiter is woken with a null reply only when
        /// every pending wait is for this socket; if waits for other sockets are also pending, the
        /// event is not set.
        /// </summary>
        private static void Disconnect(Socket handler)
        {
            if (handler == null)
                return;

            if (AsynchronousSocketClient.IsClientConnection(handler))
                AsynchronousSocketClient.Disconnect(handler);
            else
                if (AsynchronousSocketListener.IsServerConnection(handler))
                AsynchronousSocketListener.Disconnect(handler);

            lock (lockReceiveMessage)
            {
                bool threadswaiting = false;
                bool threadswaitingformytcp = false;
                foreach (ExpectedMessageStruct i in expectedMessage)
                {
                    if (i.Handler == handler)
                        threadswaitingformytcp = true;
                    else
                        threadswaiting = true;
                }
                if (threadswaitingformytcp && threadswaiting == false)
                {
                    receivedHandler = handler;
                    receivedMessage = null;
                    messageReceived.Set();
                }
            }
        }
        /// <summary>
        /// Whole units by integer division: 1023 gives 1023B, 1536 gives 1kB, 3145728 gives 3MB.
        /// </summary>
        public static string FormatLength(long length)
        {
            if (length < 1024)
                return string.Format("{0}B", length);
            if (length < 1048576)
                return string.Format("{0}kB", length / 1024);
            return string.Format("{0}MB", length / 1024 / 1024);
        }
    }
}
