/*
 * Tests TCMessage serialization and ConnectionManager.SendAndReceive. The first test reads a
 * segment message back from a stream that holds part of another message after it. It checks the
 * sender, the type, parameters that come back as strings beside an intact byte array, and that a
 * changed byte is found. The second test starts the real connection on fixed local ports with a
 * handler that answers pings. It checks one exchange, that a second exchange waits without using
 * much CPU while another is pending, and that an exchange to a port nobody answers returns null.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace TurboCharger.Tests
{
    public class MessageTests
    {
        [Fact]
        public void SegmentSurvivesBytesAndChangedByteIsCorrupt()
        {
            TCSettings.Name = "alice";
            byte[] data = { 0, 1, 2, 255, 254 };
            // The long 4000 is expected back as the string "4000", while the byte array stays a
            // byte array.
            byte[] bytes = new TCMessage(TCMessageType.RQSendFileSegment, new object[] { "id", 4000L, data }).GetBytes();
            // The next message in the same stream is not read into this one.
            MemoryStream stream = new MemoryStream();
            stream.Write(bytes, 0, bytes.Length);
            // Only 9 bytes of the second message follow, so reading must stop where the first
            // message ends.
            stream.Write(new TCMessage(TCMessageType.RQPing, new object[] { "1.0" }).GetBytes(), 0, 9);

            TCMessage msg = new TCMessage(stream);
            Assert.False(msg.IsCorrupt());
            Assert.Equal(TCMessageType.RQSendFileSegment, msg.Type);
            Assert.Equal("alice", msg.SenderName);
            Assert.Equal(new object[] { "id", "4000", data }, msg.Parameters);

            // Flipping the lowest bit of the last byte must make IsCorrupt true.
            bytes[bytes.Length - 1] ^= 1;
            Assert.True(new TCMessage(new MemoryStream(bytes)).IsCorrupt());
        }

        [Fact]
        public void SendAndReceiveReturnsTheListenersReply()
        {
            TCSettings.ActiveIP = true;
            TCSettings.Port = 47101;
            MessageReceivedEvent answer = delegate(Socket handler, TCMessage msg)
            {
                if (msg.Type == TCMessageType.RQPing)
                    AsynchronousSocketListener.Send(handler, new TCMessage(TCMessageType.ACKPing, new object[] { "pong", msg.Parameters[0] }));
            };
            ConnectionManager.MessageReceived += answer;
            ConnectionManager.StartConnection();
            try
            {
                Partner partner = new Partner();
                partner.IP = "127.0.0.1";
                partner.Port = 47101;
                partner.ActiveIP = true;
                TCMessage reply = ConnectionManager.SendAndReceive(partner, new TCMessage(TCMessageType.RQPing, new object[] { "ping" }), TCMessageType.ACKPing);
                Assert.Equal(new object[] { "pong", "ping" }, reply.Parameters);

                // A second exchange waits for the first, so it does not wake on the first one's
                // reply and spin until its own comes.
                using (TestPeer slow = new TestPeer("slow"))
                {
                    slow.Listen(47103);
                    Partner slowPartner = new Partner();
                    slowPartner.IP = "127.0.0.1";
                    slowPartner.Port = 47103;
                    slowPartner.ActiveIP = true;
                    TCMessage slowReply = null;
                    // The slow peer receives this request but does not answer yet, so this
                    // exchange stays pending.
                    Thread waiting = new Thread(delegate() { slowReply = ConnectionManager.SendAndReceive(slowPartner, new TCMessage(TCMessageType.RQVerifyCRC, new object[] { "f", "crc" }), TCMessageType.ACKVerifyCRC); });
                    waiting.Start();
                    slow.Accept();
                    Assert.Equal(TCMessageType.RQVerifyCRC, slow.Receive().Type);
                    reply = null;
                    Thread fast = new Thread(delegate() { reply = ConnectionManager.SendAndReceive(partner, new TCMessage(TCMessageType.RQPing, new object[] { "ping" }), TCMessageType.ACKPing); });
                    fast.Start();
                    // Over one second of waiting the process may use less than 500 ms of CPU. A
                    // second exchange that spins while waiting would go past that.
                    TimeSpan cpu = Process.GetCurrentProcess().TotalProcessorTime;
                    Thread.Sleep(1000);
                    Assert.True(Process.GetCurrentProcess().TotalProcessorTime - cpu < TimeSpan.FromMilliseconds(500));
                    slow.Send(TCMessageType.ACKVerifyCRC, TCMessage.SUCCESS);
                    waiting.Join();
                    fast.Join();
                    Assert.Equal(TCMessage.SUCCESS, slowReply.ResponseCode);
                    Assert.Equal("pong", reply.ResponseCode);
                }

                // After Disconnect the next exchange must connect again, this time to a port where
                // the test expects no listener, and it must return null.
                partner.Disconnect();
                partner.Port = 47102;
                Assert.Null(ConnectionManager.SendAndReceive(partner, new TCMessage(TCMessageType.RQPing, new object[] { "ping" }), TCMessageType.ACKPing));
            }
            finally
            {
                ConnectionManager.MessageReceived -= answer;
                ConnectionManager.StopConnection();
            }
        }
    }
}
