/*
 * Runs file transfers between the program and a test peer. When receiving, the peer registers and
 * starts a file. It then sends segments in a chosen order, as fast or acknowledged messages, and
 * asks for a CRC check and completion. The program's answers and the copied file are checked. When
 * sending, the Upload helper queues a file for a partner the program contacts itself, plays the
 * receiver and records the ranges as they arrive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace TurboCharger.Tests
{
    public class TransferTests
    {
        private static byte[] Part(byte[] data, int start, int length)
        {
            byte[] part = new byte[length];
            Array.Copy(data, start, part, 0, length);
            return part;
        }

        /// <summary>
        /// An item with just a source path and length is enough to compute the CRC string in
        /// ConnectionManager.CRC_SEGMENTS parts.
        /// </summary>
        private static string SourceCRC(string path, long length)
        {
            FileItem source = new FileItem();
            source.SourcePath = path;
            source.Length = length;
            return source.GetCRC(ConnectionManager.CRC_SEGMENTS);
        }

        [Fact]
        public void ReceivesSegmentsInAnyOrder()
        {
            using (ProgramSide me = new ProgramSide(47151))
            using (TestPeer peer = new TestPeer("peer"))
            {
                byte[] data = new byte[4000];
                new Random(2).NextBytes(data);
                string source = me.Folder + "/source.bin";
                File.WriteAllBytes(source, data);
                DateTime modified = new DateTime(2020, 1, 2, 3, 4, 5);
                me.Protocol.Start();
                peer.Connect(47151);
                peer.Register();

                // The start request gives ID, name, length, modified time as DateTime.ToBinary,
                // and comment. The reply lists what is still missing, here the whole 0-3999.
                TCMessage reply = peer.Ask(TCMessageType.RQStartSendFile, "f1", "notes.txt", 4000, modified.ToBinary(), "a comment");
                Assert.Equal(new object[] { TCMessage.SUCCESS, "0-3999" }, reply.Parameters);
                FileItem item = me.Files[0];
                // The item is queued as a download from the registered partner, with the sent
                // fields.
                Assert.Equal(new object[] { false, "notes.txt", "a comment", 4000L, modified, me.Partners[0] },
                    new object[] { item.Uploading, item.FileName, item.Comment, item.Length, item.ModifiedTime, item.Sender });

                // Fast segments get no reply, so three go out back to back in the order 0, 3000,
                // 2000, before the acknowledged one at 1000.
                peer.Send(TCMessageType.RQSendFileSegmentFast, "f1", 0, Part(data, 0, 1000));
                peer.Send(TCMessageType.RQSendFileSegmentFast, "f1", 3000, Part(data, 3000, 1000));
                peer.Send(TCMessageType.RQSendFileSegmentFast, "f1", 2000, Part(data, 2000, 1000));
                reply = peer.Ask(TCMessageType.RQSendFileSegment, "f1", 1000, Part(data, 1000, 1000));
                // With every range in, the holes string in the reply is empty.
                Assert.Equal(new object[] { TCMessage.SUCCESS, "" }, reply.Parameters);

                Assert.Equal(TCMessage.SUCCESS, peer.Ask(TCMessageType.RQVerifyCRC, "f1", SourceCRC(source, 4000)).ResponseCode);
                Assert.Equal(TCMessage.SUCCESS, peer.Ask(TCMessageType.RQFileComplete, "f1").ResponseCode);
                string received = TCSettings.ReceivedFolder + "\\notes.txt";
                Assert.Equal(data, File.ReadAllBytes(received));
                // Completion copies the data into the received folder with the sent modified time.
                Assert.Equal(modified, File.GetLastWriteTime(received));
                Assert.Equal(FileStatus.Completed, item.Status);
                // A finished file ID cannot be started again.
                Assert.Equal(TCMessage.FILE_ALREADY_EXISTS, peer.Ask(TCMessageType.RQStartSendFile, "f1", "notes.txt", 4000, 0, "").ResponseCode);
            }
        }

        [Fact]
        public void WrongCRCPauseAndAbortAreAnswered()
        {
            using (ProgramSide me = new ProgramSide(47161))
            using (TestPeer peer = new TestPeer("peer"))
            {
                byte[] data = new byte[4000];
                new Random(3).NextBytes(data);
                me.Protocol.Start();
                peer.Connect(47161);
                peer.Register();
                peer.Ask(TCMessageType.RQStartSendFile, "f2", "x.bin", 4000, 0, "");
                peer.Send(TCMessageType.RQSendFileSegmentFast, "f2", 0, Part(data, 0, 2000));
                // The last byte arrives damaged.
                byte[] tail = Part(data, 2000, 2000);
                // Flipping the lowest bit of the last byte makes the last range fail the CRC
                // check.
                tail[1999] ^= 1;
                peer.Ask(TCMessageType.RQSendFileSegment, "f2", 2000, tail);

                // The CRC of the third part (bytes 21..30 of 4000 in 400 parts) is wrong, and the
                // last part (3991..3999) differs.
                string crc = SourceCRC(WriteFile(me, data), 4000);
                // Four hex characters at offset 8 are overwritten with FFFF.
                crc = crc.Substring(0, 8) + "FFFF" + crc.Substring(12);
                TCMessage reply = peer.Ask(TCMessageType.RQVerifyCRC, "f2", crc);
                // An ERROR reply lists the ranges to send again.
                Assert.Equal(new object[] { TCMessage.ERROR, "21-30,3991-3999" }, reply.Parameters);

                me.Files[0].Paused = true;
                // A paused download refuses segments with FILE_PAUSED.
                Assert.Equal(TCMessage.FILE_PAUSED, peer.Ask(TCMessageType.RQSendFileSegment, "f2", 21, Part(data, 21, 10)).ResponseCode);
                me.Files[0].Status = FileStatus.Aborted;
                // Once aborted, the same segment is refused with FILE_WAS_REMOVED.
                Assert.Equal(TCMessage.FILE_WAS_REMOVED, peer.Ask(TCMessageType.RQSendFileSegment, "f2", 21, Part(data, 21, 10)).ResponseCode);
            }
        }

        private static string WriteFile(ProgramSide me, byte[] data)
        {
            // A fresh name per call, so one test can write several source files.
            string path = me.Folder + "/" + Guid.NewGuid().ToString("N") + ".bin";
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// Queues data for the peer, answers the program's upload as a receiver that misses
        /// startHoles, and returns the ranges that arrived in their order.
        /// </summary>
        private static List<FileSegment> Upload(ProgramSide me, TestPeer peer, int port, byte[] data, string startHoles, out TCMessage start)
        {
            // An active partner that is still Unregistered is one the program connects out to and
            // registers with once the protocol starts.
            Partner partner = new Partner();
            partner.IP = "127.0.0.1";
            partner.Port = port;
            partner.ActiveIP = true;
            partner.Status = PartnerStatus.Unregistered;
            me.Partners.Add(partner);
            FileItem item = new FileItem();
            item.SourcePath = WriteFile(me, data);
            item.Target = partner;
            item.Length = data.Length;
            item.Comment = "for you";
            item.FileID = "up";
            item.Status = FileStatus.NewToSend;
            me.Files.Add(item);
            // The peer listens before Start, so the program's connection attempt finds it.
            peer.Listen(port);
            me.Protocol.Start();
            peer.Accept();

            FileSegments loaded = new FileSegments();
            // loaded is the receiver's view: the whole file minus startHoles, filled in as
            // segments arrive.
            loaded.AddSegment(0, data.Length - 1);
            loaded.MakeHoles(startHoles);
            List<FileSegment> arrived = new List<FileSegment>();
            start = null;
            // The loop ends only on RQFileComplete. Other message types are passed over, and a
            // closed or silent link ends it with an exception from Receive.
            for (TCMessage msg = peer.Receive(); ; msg = peer.Receive())
            {
                if (msg.Type == TCMessageType.RQRegister)
                    peer.Send(TCMessageType.ACKRegister, TCMessage.SUCCESS, peer.UniqueID, TestPeer.VERSION);
                else if (msg.Type == TCMessageType.RQStartSendFileEnc)
                {
                    start = msg;
                    peer.Send(TCMessageType.ACKStartSendFile, TCMessage.SUCCESS, startHoles);
                }
                else if (msg.Type == TCMessageType.RQSendFileSegment || msg.Type == TCMessageType.RQSendFileSegmentFast)
                {
                    long position = Convert.ToInt64(msg.Parameters[1]);
                    byte[] segment = (byte[])msg.Parameters[2];
                    // Each segment must equal the source bytes at its position.
                    Assert.Equal(Part(data, (int)position, segment.Length), segment);
                    arrived.Add(new FileSegment(position, position + segment.Length - 1));
                    loaded.AddSegment(position, position + segment.Length - 1);
                    // Only acknowledged segments get the remaining holes back; fast ones get no
                    // answer.
                    if (msg.Type == TCMessageType.RQSendFileSegment)
                        peer.Send(TCMessageType.ACKSendFileSegment, TCMessage.SUCCESS, loaded.GetHoles(data.Length));
                }
                else if (msg.Type == TCMessageType.RQVerifyCRC)
                {
                    // The CRC the program sends must match the one computed from its source file.
                    Assert.Equal(SourceCRC(item.SourcePath, data.Length), msg.Parameters[1]);
                    peer.Send(TCMessageType.ACKVerifyCRC, TCMessage.SUCCESS);
                }
                else if (msg.Type == TCMessageType.RQFileComplete)
                {
                    peer.Send(TCMessageType.ACKFileComplete, TCMessage.SUCCESS);
                    // The status is awaited after the acknowledgement, since the program sets
                    // Completed on its own thread.
                    ProgramSide.WaitFor(() => item.Status == FileStatus.Completed);
                    return arrived;
                }
            }
        }

        [Fact]
        public void SendsEncryptedStartAndEverySegmentOnce()
        {
            using (ProgramSide me = new ProgramSide(47171))
            using (TestPeer peer = new TestPeer("peer"))
            {
                byte[] data = new byte[4500];
                new Random(4).NextBytes(data);
                TCMessage start;
                List<FileSegment> arrived = Upload(me, peer, 47172, data, "0-4499", out start);

                // With PacketSize 1000, the 4500 bytes go as four full segments and a last one of
                // 500, each exactly once.
                Assert.Equal(new[] { 0L, 1000, 2000, 3000, 4000 }, arrived.ConvertAll(s => s.Start));
                Assert.Equal(new[] { 999L, 1999, 2999, 3999, 4499 }, arrived.ConvertAll(s => s.End));
                // The peer decrypts with its own name and the program's.
                Partner program = new Partner();
                program.Name = "me";
                TCSettings.Name = "peer";
                // Parameters 1 and 4 hold the encrypted file name and comment, and parameter 2
                // holds the length as text.
                object[] decrypted = { start.Parameters[0], TCHelper.Decrypt(program, (string)start.Parameters[1]), start.Parameters[2], TCHelper.Decrypt(program, (string)start.Parameters[4]) };
                // The name is set back to the one ProgramSide gave the program.
                TCSettings.Name = "me";
                Assert.Equal(new object[] { "up", me.Files[0].FileName, "4500", "for you" }, decrypted);
            }
        }

        [Fact]
        public void SendsOnlyTheHolesOfAStartedFile()
        {
            using (ProgramSide me = new ProgramSide(47181))
            using (TestPeer peer = new TestPeer("peer"))
            {
                byte[] data = new byte[5000];
                new Random(5).NextBytes(data);
                TCMessage start;
                List<FileSegment> arrived = Upload(me, peer, 47182, data, "1500-2999,4000-4099", out start);

                // Only the holes are sent: 1500-2999 is 1500 bytes, split into 1500-2499 and
                // 2500-2999, then 4000-4099 as a whole.
                Assert.Equal(new[] { 1500L, 2500, 4000 }, arrived.ConvertAll(s => s.Start));
                Assert.Equal(new[] { 2499L, 2999, 4099 }, arrived.ConvertAll(s => s.End));
            }
        }
    }
}
