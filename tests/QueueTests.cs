/*
 * Exercises the transfer queue and the parts it uses. A file list is saved as text and reloaded,
 * falling back to its backups. Loaded segments keep byte-range bookkeeping. A download goes
 * through a write buffer and is copied out. The temp folder is cleaned, and upload counters are
 * read while other threads add to them. These tests use ProgramSide only for its settings and
 * folders, passing port 0 because no protocol is started.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace TurboCharger.Tests
{
    public class QueueTests
    {
        /// <summary>
        /// Builds an upload item with the first 1000 of 5000 bytes marked loaded and a comment
        /// spanning two lines, so that both can be checked after a save and load.
        /// </summary>
        private static FileItem Upload(string id, FileStatus status)
        {
            FileItem item = new FileItem();
            item.FileID = id;
            item.SourcePath = "/data/" + id + ".bin";
            item.Length = 5000;
            item.LoadedSegments.AddSegment(0, 999);
            item.Comment = "two" + Environment.NewLine + "lines";
            item.Status = status;
            item.ModifiedTime = new DateTime(2020, 1, 2, 3, 4, 5);
            return item;
        }

        [Fact]
        public void SaveThenLoadAndFallBackToBackups()
        {
            using (ProgramSide me = new ProgramSide(0))
            {
                string path = me.Folder + "/queue.txt";
                PartnerList partners = new PartnerList();
                Partner bob = new Partner();
                bob.Name = "bob";
                partners.Add(bob);
                FileList files = new FileList();
                files.Add(Upload("a", FileStatus.Running));
                files.Add(Upload("b", FileStatus.Aborted));
                // Only the first item gets a target, and on loading it is matched to the same
                // partner object from the list given to Load.
                files[0].Target = bob;
                files.Save(path);

                FileList loaded = new FileList();
                loaded.Load(partners, path);
                // Of the two saved items, only the first comes back.
                Assert.Single(loaded);
                FileItem item = loaded[0];
                // The file name is taken from the last part of the source path. The loaded
                // segments read back as "1000 bytes (0-999)", since ranges are inclusive.
                Assert.Equal(new object[] { "a", "a.bin", bob, true, 5000L, "1000 bytes (0-999)", "two" + Environment.NewLine + "lines", FileStatus.Running, new DateTime(2020, 1, 2, 3, 4, 5) },
                    new object[] { item.FileID, item.FileName, item.Target, item.Uploading, item.Length, item.LoadedSegments.ToString(), item.Comment, item.Status, item.ModifiedTime });

                // Load copied the good file to .backup; a corrupt main file and .bak fall back to it.
                File.WriteAllText(path, "x\nx\n\n\n\nnot a bool\n");
                File.WriteAllText(path + ".bak", "x\n");
                loaded.Load(partners, path);
                Assert.Equal("a", loaded[0].FileID);

                // A comment that reads like a status is still a comment.
                files.Add(Upload("c", FileStatus.NewToSend));
                files[2].Comment = "Completed";
                files.Save(path);
                // The fresh save is corrupted at once, yet the load still yields two items, and
                // the second keeps its comment and its status apart.
                File.WriteAllText(path, "corrupt\n");
                loaded.Load(partners, path);
                Assert.Equal(2, loaded.Count);
                Assert.Equal(new object[] { "Completed", FileStatus.NewToSend }, new object[] { loaded[1].Comment, loaded[1].Status });
            }
        }

        [Fact]
        public void SegmentsMergeSplitAndLeaveHoles()
        {
            // Ranges are inclusive. 0-20 touches 21-489 and merges into 0-489. 650-800 overlaps
            // 600-699 and merges into 600-800. The reversed 900-800 adds nothing.
            FileSegments segments = new FileSegments();
            segments.AddSegment(21, 489);
            segments.AddSegment(0, 20);
            segments.AddSegment(600, 699);
            segments.AddSegment(650, 800);
            segments.AddSegment(900, 800);
            Assert.Equal("0-489,600-800", segments.SegmentList());
            // The 490 bytes in 0-489 plus the 201 in 600-800 give 691.
            Assert.Equal(691, segments.BytesLoaded);

            // A hole inside a segment splits it: the part before stays in place, and the part
            // after (200-489) moves to the end of the list. A hole over the start of 600-800 trims
            // it to 651-800.
            segments.MakeHole(100, 199);
            segments.MakeHole(550, 650);
            Assert.Equal("0-99,651-800,200-489", segments.SegmentList());
            Assert.Equal(100, segments.GetFirstHole(1000).Start);
            Assert.Equal(199, segments.GetFirstHole(1000).End);
            // Holes up to length 1000 follow the order of the segment list, not of positions, so
            // 490-650 comes last and the first hole is 100-199.
            Assert.Equal("100-199,801-999,490-650", segments.GetHoles(1000));

            FileSegments whole = new FileSegments();
            whole.AddSegment(0, 999);
            whole.MakeHoles("100-199,490-650");
            Assert.Equal("0-99,200-489,651-999", whole.SegmentList());
            // The first 100 bytes are all loaded, so no hole lies within that length.
            Assert.Null(whole.GetFirstHole(100));
            // A range over a whole segment takes its place.
            whole.AddSegment(150, 500);
            Assert.Equal("0-99,651-999,150-500", whole.SegmentList());
            // 100 + 349 + 351 gives 800.
            Assert.Equal(800, whole.BytesLoaded);
        }

        [Fact]
        public void DownloadIsBufferedThenCopiedWithItsTime()
        {
            using (ProgramSide me = new ProgramSide(0))
            {
                byte[] data = new byte[3000];
                new Random(1).NextBytes(data);
                FileItem item = new FileItem();
                item.Uploading = false;
                item.FileName = "../dir/file.bin";
                item.Length = 3000;
                item.ModifiedTime = new DateTime(2020, 1, 2, 3, 4, 5);
                // A download that is not Running refuses segments.
                Assert.False(item.SaveFileSegment(0, data, 1000));

                item.Status = FileStatus.Running;
                Assert.True(item.SaveFileSegment(0, data, 1000));
                byte[] tail = new byte[1000];
                Array.Copy(data, 2000, tail, 0, 1000);
                Assert.True(item.SaveFileSegment(2000, tail, 1000));
                // Buffered data is not counted as loaded until CloseBuffer, yet GetHoles already
                // leaves it out, so only 1000-1999 is missing.
                Assert.Equal(0, item.LoadedSegments.BytesLoaded);
                Assert.Equal("1000-1999", item.GetHoles());
                Assert.Equal(1000, item.GetFirstHole().Start);

                byte[] middle = new byte[1000];
                Array.Copy(data, 1000, middle, 0, 1000);
                Assert.True(item.SaveFileSegment(1000, middle, 1000));
                item.CloseBuffer();
                // After CloseBuffer, all 3000 bytes count as loaded.
                Assert.Equal(3000, item.LoadedSegments.BytesLoaded);
                // A segment that cannot be written is reported as such.
                Assert.False(item.SaveFileSegment(4000, data, 1000));
                // CopyFile puts the file in the received folder under only the last part of its
                // name and gives it the item's modified time.
                item.CopyFile();
                string target = TCSettings.ReceivedFolder + "\\file.bin";
                Assert.Equal(data, File.ReadAllBytes(target));
                Assert.Equal(item.ModifiedTime, File.GetLastWriteTime(target));
            }
        }

        [Fact]
        public void ClearingTempKeepsTheQueuedDownloads()
        {
            using (ProgramSide me = new ProgramSide(0))
            {
                FileItem item = new FileItem();
                item.Uploading = false;
                item.FileName = "kept.bin";
                item.Length = 10;
                item.Status = FileStatus.Running;
                // Saving a segment and closing the buffer is expected to leave the item's temp
                // file in the temp folder.
                Assert.True(item.SaveFileSegment(0, new byte[10], 10));
                item.CloseBuffer();
                string stray = TCSettings.TempFolder + "\\stray.bin.tmp";
                File.WriteAllText(stray, "x");
                FileList files = new FileList();
                files.Add(item);
                // The temp file of a queued item is kept, while stray.bin.tmp, which belongs to no
                // item, is removed.
                files.ClearUnusedTempFiles();
                Assert.True(File.Exists(item.GetTempFileName()));
                Assert.False(File.Exists(stray));
            }
        }

        [Fact]
        public void SpeedLimitCountsRecentUploads()
        {
            // Sockets count from their own threads while the window reads the speed.
            long uploaded = ConnectionManager.TotalUploadedBytes;
            // Four threads each count 100000 single bytes, 400000 in all, while this thread keeps
            // reading the speed. The exact total shows that no count was lost.
            Thread[] senders = new Thread[4];
            for (int t = 0; t < senders.Length; t++)
            {
                senders[t] = new Thread(delegate() { for (int i = 0; i < 100000; i++) ConnectionManager.TransmittedBytes(1, true); });
                senders[t].Start();
            }
            while (senders[0].IsAlive)
                ConnectionManager.CurrentOutgoingSpeed();
            foreach (Thread sender in senders)
                sender.Join();
            Assert.Equal(uploaded + 400000, ConnectionManager.TotalUploadedBytes);

            for (int i = 0; i < 100; i++)
                ConnectionManager.TransmittedBytes(4000, true);
            // The pause of just over a second puts the 100 earlier uploads behind the last one.
            Thread.Sleep(1100);
            ConnectionManager.TransmittedBytes(4000, true);
            TCSettings.BandwidthLimit = 100;
            // The upload rate crosses a limit of 100 but not one of 1000, and a limit of 0 is not
            // reported as crossed.
            Assert.True(ConnectionManager.IsOverSpeedLimit());
            TCSettings.BandwidthLimit = 1000;
            Assert.False(ConnectionManager.IsOverSpeedLimit());
            TCSettings.BandwidthLimit = 0;
            Assert.False(ConnectionManager.IsOverSpeedLimit());
        }
    }
}
