/*
 * Supplies the two sides of each test. ProgramSide points the static settings at a fresh temporary
 * folder and builds a protocol over its own partner and file lists. TestPeer plays the remote
 * partner over plain TCP, reading TCMessage frames by hand. A test makes a ProgramSide, starts its
 * protocol, then connects or listens with a TestPeer. Disposing both stops the protocol, closes
 * the sockets and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The program's connections and settings are static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TurboCharger.Tests
{
    /// <summary>
    /// The program's side of a test: its settings and folders, its lists and its protocol
    /// listening on a port of 127.0.0.1.
    /// </summary>
    public class ProgramSide : IDisposable
    {
        /// <summary>
        /// A new folder name per instance, so tests do not see each other's files.
        /// </summary>
        public string Folder = Path.Combine(Path.GetTempPath(), "tc-" + Guid.NewGuid().ToString("N"));
        public PartnerList Partners = new PartnerList();
        public FileList Files = new FileList();
        internal TCProtocol Protocol;

        /// <summary>
        /// port is where the protocol will listen, and tests that never start it pass 0. PacketSize
        /// 1000 gives the 1000-byte segments the transfer tests expect.
        /// </summary>
        public ProgramSide(int port)
        {
            Directory.CreateDirectory(Folder);
            TCSettings.Name = "me";
            TCSettings.ActiveIP = true;
            TCSettings.IP = "127.0.0.1";
            TCSettings.Port = port;
            TCSettings.TempFolder = Folder + "\\Temp";
            TCSettings.ReceivedFolder = Folder + "\\Received";
            TCSettings.PacketSize = 1000;
            TCSettings.FastPackets = 3;
            TCSettings.WriteBuffer = 64;
            TCSettings.BandwidthLimit = 0;
            // The protocol is only built here; each test calls Start itself, after adding any
            // partners it needs.
            Protocol = new TCProtocol(Partners, Files);
        }

        public void Dispose()
        {
            // The protocol is stopped before its folders are deleted.
            Protocol.Stop();
            Directory.Delete(Folder, true);
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Polls up to 300 times at 100 ms, about 30 seconds, then checks once more so that a
            // timeout fails the test.
            for (int i = 0; i < 300 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        /// <summary>
        /// Answers the message box that the call opens, as a user would.
        /// </summary>
        public static void CloseMessageBox()
        {
            // Must be started before the call that opens the box, since that call blocks the test
            // thread. The closer checks every 100 ms for up to 10 seconds.
            Thread closer = new Thread(delegate()
            {
                for (int i = 0; i < 100; i++)
                {
                    Thread.Sleep(100);
                    foreach (Form form in Application.OpenForms)
                    {
                        // Close is posted to the form's own thread with BeginInvoke, and only the
                        // first open form is closed.
                        form.BeginInvoke(new MethodInvoker(form.Close));
                        return;
                    }
                }
            });
            // As a background thread it does not keep the process alive if no form appears.
            closer.IsBackground = true;
            closer.Start();
        }
    }

    /// <summary>
    /// The other partner in a test: it speaks TCMessage bytes over its own socket.
    /// </summary>
    public class TestPeer : IDisposable
    {
        public const string VERSION = "1.4.0.32";
        public string Name;
        /// <summary>
        /// A fresh ID per peer, so two peers under one name still differ.
        /// </summary>
        public string UniqueID = Guid.NewGuid().ToString();
        private TcpListener listener;
        private TcpClient client;
        private NetworkStream stream;

        public TestPeer(string name)
        {
            Name = name;
        }

        public void Connect(int port)
        {
            client = new TcpClient("127.0.0.1", port);
            stream = client.GetStream();
            // Reads wait at most 30 seconds, so a missing reply throws instead of hanging the
            // test.
            stream.ReadTimeout = 30000;
        }

        public void Listen(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
        }

        public void Accept()
        {
            client = listener.AcceptTcpClient();
            stream = client.GetStream();
            stream.ReadTimeout = 30000;
        }

        public void Send(TCMessageType type, params object[] parameters)
        {
            TCMessage msg = new TCMessage(type, parameters);
            // The program knows the peer by this sender name.
            msg.SenderName = Name;
            byte[] bytes = msg.GetBytes();
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// The next message other than the program's pings, which are answered on the way.
        /// </summary>
        public TCMessage Receive()
        {
            while (true)
            {
                MemoryStream message = new MemoryStream();
                // The header's bytes 1 and 2 give the whole message length, low byte first and
                // counting the header. For example, head[1] = 16 and head[2] = 1 give 272 bytes,
                // so 269 more are read.
                byte[] head = Read(3);
                message.Write(head, 0, 3);
                byte[] rest = Read(head[1] + head[2] * 256 - 3);
                message.Write(rest, 0, rest.Length);
                TCMessage msg = new TCMessage(message);
                if (msg.Type != TCMessageType.RQPing)
                    return msg;
                // Pings from the program are answered with success and VERSION, and the loop reads
                // on.
                Send(TCMessageType.ACKPing, TCMessage.SUCCESS, VERSION);
            }
        }

        private byte[] Read(int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count; )
            {
                // Stream.Read may return fewer bytes than asked, so it loops, and 0 means the
                // other side closed.
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                    throw new IOException("closed");
                read += n;
            }
            return buffer;
        }

        public TCMessage Ask(TCMessageType type, params object[] parameters)
        {
            Send(type, parameters);
            return Receive();
        }

        /// <summary>
        /// Registers as a passive partner.
        /// </summary>
        public TCMessage Register()
        {
            return Ask(TCMessageType.RQRegister, UniqueID, VERSION, "", 0);
        }

        public void Dispose()
        {
            // Either may be null, depending on whether Connect, Listen or neither was called.
            if (client != null)
                client.Close();
            if (listener != null)
                listener.Stop();
        }
    }
}
