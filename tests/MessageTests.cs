using System.IO;
using System.Net.Sockets;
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
            byte[] bytes = new TCMessage(TCMessageType.RQSendFileSegment, new object[] { "id", 4000L, data }).GetBytes();
            // The next message in the same stream is not read into this one.
            MemoryStream stream = new MemoryStream();
            stream.Write(bytes, 0, bytes.Length);
            stream.Write(new TCMessage(TCMessageType.RQPing, new object[] { "1.0" }).GetBytes(), 0, 9);

            TCMessage msg = new TCMessage(stream);
            Assert.False(msg.IsCorrupt());
            Assert.Equal(TCMessageType.RQSendFileSegment, msg.Type);
            Assert.Equal("alice", msg.SenderName);
            Assert.Equal(new object[] { "id", "4000", data }, msg.Parameters);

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
