using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;

/* 

   A FileItem object holds the records for a file. When we start a new file transaction, we create a new FileItem.
   Both the sending and the receiving partner are referenced by this object.
   We don't use a file copy operation; we seek the file for the writing location.
   The FileStream object is tied to the object so we can write the file.
 * 
 */

namespace TurboCharger
{
    /// <summary>
    /// Received bytes are tracked in two sets. LoadedSegments holds ranges already flushed to the
    /// temp file, and writeBufferContent holds ranges written through the open stream since the
    /// last flush. BytesLoaded and GetFirstHole combine both sets.
    /// </summary>
    public class FileItem
    {
        private string fileName = string.Empty;
        private string comment = string.Empty;
        private DateTime statusMessageTime;
        private SpeedMeasure MeasuredSpeed = new SpeedMeasure();
        private DateTime MeasuredTime = DateTime.MinValue;
        /// <summary>
        /// -1 means no speed sample exists yet, and Speed shows nothing while it stays negative.
        /// </summary>
        private long MeasuredFileSize = -1;
        private string crc = "";
        private string statusMessage = string.Empty;
        private int rank = 0;
        /// <summary>
        /// Ranges move from here into LoadedSegments only through FlushBuffer.
        /// </summary>
        private FileSegments writeBufferContent = new FileSegments();

        /// <summary>
        /// Path of the file at the origin.
        /// </summary>
        public string SourcePath = string.Empty;

        /// <summary>
        /// File identifier in the Sender program.
        /// </summary>
        public string FileID = "";

        /// <summary>
        /// If true this program is sending the file, otherwise it is receiving.
        /// </summary>
        public bool Uploading = true;

        /// <summary>
        /// Order number in the transfer queue (only for new file transfers).
        /// </summary>
        public int Rank
        {
            get
            {
                return rank;
            }
            set
            {
                rank = value;
            }
        }

        // Logical file size in bytes.
        public long Length;

        /// <summary>
        /// Current length of file loaded, in bytes.
        /// </summary>
        public long BytesLoaded()
        {
            return LoadedSegments.BytesLoaded + writeBufferContent.BytesLoaded;
        }

        /// <summary>
        /// Current status of the file transaction.
        /// </summary>
        public FileStatus Status;

        /// <summary>
        /// File status before it is deleted from the list.
        /// </summary>
        public FileStatus DeletedStatus;

        /// <summary>
        /// A structure for holding all the segments of a file we have loaded.
        /// </summary>
        public FileSegments LoadedSegments = new FileSegments();

        // Modification time of the source file.
        public DateTime ModifiedTime = DateTime.MinValue;

        // Date/time the file transfer was completed.
        public DateTime CompletedOn = DateTime.MinValue;

        public string Percentage
        {
            get
            {
                float p = BytesLoaded();
                // P formats a ratio. For example, 512 of 2048 bytes gives 0.25, shown as 25.00 %
                // in many cultures.
                p = p / Length;
                return p.ToString("P");
            }
        }

        public string Type
        {
            get
            {
                if (Uploading) return "Upload";
                else return "Download";
            }
        }
        public string PartnerName
        {
            get
            {
                if (Sender != null)
                {
                    return Sender.Name;
                }
                else
                {
                    if (Target != null)
                    {
                        return Target.Name;
                    }
                    else return "";
                }
            }
        }

        public string FileName
        {
            get
            {
                // If this is an upload, retrieve FileName from the origin path.
                if (Uploading)
                {
                    int pos = SourcePath.LastIndexOfAny(new char[] { '\\', '/' });
                    // A path with no separator, or with one only at index 0, is returned
                    // unchanged.
                    if (pos > 0)
                    {
                        return SourcePath.Remove(0, pos + 1);
                    }
                    else
                    {
                        return SourcePath;
                    }
                }
                return fileName;
            }
            set
            {
                fileName = value;
            }
        }

        public string FileLength
        {
            get
            {
                long BytesLoaded = this.BytesLoaded();
                return string.Format("{0}/{1}", ConnectionManager.FormatLength(BytesLoaded),
                    ConnectionManager.FormatLength(Length));
            }
        }

        /// <summary>
        /// Text that is displayed in the Status column of the ListView.
        /// </summary>
        public string StatusText
        {
            get
            {
                if (statusMessage != string.Empty)
                {
                    // Temporary message is displayed for 10 seconds. After that we show the status.
                    if (statusMessageTime.AddSeconds(10) > DateTime.Now)
                    {
                        return statusMessage;
                    }
                    else statusMessage = string.Empty;
                }
                // An IO error outranks Paused and Status. Paused is shown only for Running or
                // Waiting items.
                if (IOError) return "File IO Error";
                if (Paused && (Status == FileStatus.Running || Status == FileStatus.Waiting)) { return "Paused"; }
                return Status.ToString();
            }
        }

        public string Speed
        {
            get
            {
                // If we do not have MeasuredFileSize bytes we don't have speed information.
                // We clear speed information after MeasuredTime is 27 seconds old.
                // We don't display speed information if either partner is offline.
                if (MeasuredFileSize < 0 || MeasuredTime.AddMilliseconds(27000) < DateTime.Now)
                {
                    return "";
                }
                if (Sender != null) if (Sender.Status != PartnerStatus.Online) return "";
                if (Target != null) if (Target.Status != PartnerStatus.Online) return "";
                return MeasuredSpeed.GetAverageSpeed().ToString("0.0") + "kB/s";
            }

        }
        public string EstimatedTime
        {
            get
            {
                if (Paused) return string.Empty;
                return MeasuredSpeed.ForecastRemainingTime();
            }

        }
        /// <summary>
        /// A comment field stored in the queue. It can be set by the user.
        /// </summary>
        public string Comment
        {
            get
            {
                return comment;
            }
            set
            {
                comment = value;
            }
        }

        /// <summary>
        /// The partner who is sending the file.
        /// </summary>
        public Partner Sender;

        /// <summary>
        /// The partner who is receiving the file.
        /// </summary>
        public Partner Target;

        public bool DisplayedTransferStarted = false;

        public bool Paused;

        public bool IOError;
        private FileStream WriteStream;

        public void RestartLoading()
        {
            LoadedSegments.Clear();
        }

        public bool IsBufferEmpty()
        {
            // With no open stream there is nothing pending to flush.
            if (WriteStream == null) return true;
            else return writeBufferContent.BytesLoaded == 0;
        }

        private void CreateBuffer()
        {
            if (WriteStream != null)
            {
                this.CloseBuffer();
            }
            // CloseBuffer above has already moved pending ranges into LoadedSegments, so clearing
            // here loses nothing.
            writeBufferContent.Clear();
            string FilePath = GetTempFileName();
            // WriteBuffer is in kB. For example, 64 gives a 65536-byte stream buffer, and 0 or
            // less uses the FileStream default. OpenOrCreate keeps the bytes of earlier segments
            // in an existing temp file.
            if (TCSettings.WriteBuffer>0)
            {
                WriteStream = new FileStream(FilePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read, TCSettings.WriteBuffer*1024);
            }
            else
            {
                WriteStream = new FileStream(FilePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read);
            }
        }

        private void FlushBuffer()
        {
            if (WriteStream == null) return;
            WriteStream.Flush();
            // Ranges are recorded as loaded only after Flush has pushed the stream buffer into the
            // file.
            LoadedSegments.AddSegments(writeBufferContent);
            writeBufferContent.Clear();
        }

        /// <summary>
        /// This function closes the write buffer file segment we are saving in memory.
        /// </summary>
        public void CloseBuffer()
        {
            if (WriteStream == null) return;
            // Flush before Close so the buffered ranges are recorded in LoadedSegments.
            FlushBuffer();
            WriteStream.Close();
            this.WriteStream = null;
        }

        /// <summary>
        /// Copy the file stored thus far to the Temp directory and display the file.
        /// The file saved does not have the directory structure of the source, only
        /// the file name.
        /// </summary>
        public void QuickView()
        {
            try
            {
                // The copy shows only what has reached the file, so bytes still held in the stream
                // buffer can be missing. Any error is swallowed and nothing opens.
                string targetPath = TCSettings.TempFolder + "\\" + LocalFileName();
                System.IO.File.Copy(this.GetTempFileName(), targetPath, true);
                ProcessStartInfo info = new ProcessStartInfo(targetPath);
                info.Verb = "open";
                Process.Start(info);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Save a file segment to the incomplete folder. Returns true if is successfull, returns FALSE if the file cannot be written to.
        /// </summary>
        public bool SaveFileSegment(long position, byte[] segment, int len)
        {
            try
            {
                // An empty segment is reported as a failed write.
                if( segment==null || segment.Length == 0) return false;
                if (Status != FileStatus.Running && Status != FileStatus.Waiting && Status != FileStatus.NotConnected) return false;
                // The last position is inclusive. For example, position 1000 with len 500 covers
                // 1000..1499.
                long lastPosition = position + len - 1;

                // Discard any segment that is already in the list.
                if (LoadedSegments.CoverSegment(position, lastPosition)||writeBufferContent.CoverSegment(position, lastPosition))
                {
                    // Duplicates still refresh the speed sample and count as success.
                    MeasureSpeed();
                    return true;
                }
                if (!System.IO.Directory.Exists(TCSettings.TempFolder)) System.IO.Directory.CreateDirectory(TCSettings.TempFolder);
                string path = GetTempFileName();
                // A missing file at position 0 is normal, because the first segment creates it.
                if (!System.IO.File.Exists(path) && position > 0)
                {
                    // If the user has deleted the file anyway, we must restart the transfer.
                    this.CloseBuffer();
                    this.LoadedSegments.Clear();
                    // Returning true keeps this from being treated as a write error. The cleared
                    // segments make GetFirstHole start again at 0.
                    return true;
                }
                if (WriteStream == null)
                {
                    CreateBuffer();
                }
                try
                {
                    WriteStream.Position = position;
                    // Clamp the final segment to the file size. For example, Length 1200, position
                    // 1000 and len 500 write 200 bytes.
                    if (len > Length - position) len = Convert.ToInt32(Length - position);
                    WriteStream.Write(segment, 0, len);
                    writeBufferContent.AddSegment(position,position + len - 1);
                    // Once the buffer is full, flush it to the file.
                    if(this.writeBufferContent.BytesLoaded>=TCSettings.WriteBuffer*1024)
                    {
                        // With WriteBuffer at 0, every write closes the stream straight away.
                        CloseBuffer();
                    }
                    MeasureSpeed();
                }
                catch
                {
                    // Close the WriteStream and pass the exception on.
                    if (WriteStream != null)
                    {
                        WriteStream.Close();
                        WriteStream = null;
                    }
                    throw;
                }
            }
            catch (IOException exc)
            {
                // IO failures, like any other failure below, are logged and report false.
                TCLogger.WriteError(exc);
                return false;
            }
            catch (Exception exc1)
            {
                TCLogger.WriteError(exc1);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Transfer the completed file from its temporary location to the received files directory.
        /// </summary>
        public void CopyFile()
        {
            // Only flushed ranges count here, so CloseBuffer must run before the move or buffered
            // bytes make the file look incomplete.
            if (LoadedSegments.CoverSegment(0, this.Length - 1))
            {
                string targetFolder = TCSettings.ReceivedFolder;
                if (!System.IO.Directory.Exists(targetFolder)) System.IO.Directory.CreateDirectory(targetFolder);
                string targetPath = targetFolder + "\\" + LocalFileName(); 
                if (System.IO.File.Exists(targetPath))
                {
                    // An existing file of the same name is replaced.
                    System.IO.File.Delete(targetPath);
                }
                System.IO.File.Move(this.GetTempFileName(), targetPath);
                // MinValue means the source time is unknown. Failing to set the time does not undo
                // the move.
                if (this.ModifiedTime > DateTime.MinValue)
                {
                    try
                    {
                        System.IO.File.SetLastWriteTime(targetPath, this.ModifiedTime);
                    }
                    catch
                    {
                    }
                }
            }
        }

        public void ClearMeasuredSpeed()
        {
            MeasuredSpeed.Clear();
            MeasuredTime = DateTime.MinValue;
            MeasuredFileSize = -1;
        }

        public void MeasureSpeed()
        {
            // Take at most one speed data point every half second.
            if (MeasuredFileSize > 0 && MeasuredTime.AddSeconds(0.5) > DateTime.Now)
            {
                return;
            }
            // The first call only records a baseline. A baseline of 0 bytes never yields a sample,
            // and the next call just takes a new baseline.
            if (MeasuredTime != DateTime.MinValue && MeasuredFileSize > 0)
            {
                TimeSpan deltaTime = DateTime.Now - MeasuredTime;
                long bytesLoaded = BytesLoaded() - MeasuredFileSize;
                // Loaded bytes can shrink after RestartLoading or a restart, and a negative delta
                // would corrupt the average.
                if (bytesLoaded < 0) { bytesLoaded = 0; }
                long remainingBytes = Length - BytesLoaded();
                MeasuredSpeed.Add(bytesLoaded, deltaTime, remainingBytes);
            }
            MeasuredFileSize = BytesLoaded();
            MeasuredTime = DateTime.Now;
        }

        public void DeleteTempFile()
        {
            crc = "";
            string tempPath = GetTempFileName();
            if (System.IO.File.Exists(tempPath))
            {
                System.IO.File.Delete(tempPath);
            }
        }

        public string GetTempFileName()
        {
            // Uploads have no temp file.
            if (this.Uploading) return "";
            return TCSettings.TempFolder + "\\" + LocalFileName()+ ".tmp";
        }

        /// <summary>
        /// The received file name without any directory part, for use inside the local folders.
        /// </summary>
        private string LocalFileName()
        {
            // Drops any directory part of the received name, so files land directly in the local
            // folder.
            return Path.GetFileName(fileName);
        }

        /// <summary>
        /// Returns true if this transaction has completed or aborted, and it can be deleted.
        /// </summary>
        public bool IsFinished()
        {
            if (Status == FileStatus.Completed || Status == FileStatus.Aborted) return true;
            return false;
        }

        /// <summary>
        /// Retrieve the date time on which the speed measure was last updated
        /// </summary>
        public DateTime LastMeasureTime()
        {
            return this.MeasuredTime;
        }

        /// <summary>
        /// XOR checksum split into CRCSegments parts, and CRCSegments must be positive. Bytes
        /// alternate between two accumulators, and each part adds two X2 hex values, that is 4
        /// characters. Uploads return the cached result, while downloads are recomputed from the
        /// temp file.
        /// </summary>
        public string GetCRC(int CRCSegments)
        {
            string CRC = "";
            long CRCSegmentLength = Length / CRCSegments;
            int CRCSegmentNo = 1;

            string FilePath;
            if (Uploading)
            {
                if (crc != "") return crc;
                FilePath = SourcePath;
            }
            else
            {
                FilePath = GetTempFileName();
            }
            int[] CRCValue = new int[] { 0, 0 };
            using (FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Byte[] b = new byte[64000];
                int l = 0;
                long currentPosition = 0;
                int CRCPos = 0;

                do
                {
                    l = fs.Read(b, 0, 64000);
                    for (int i = 0; i < l; i++)
                    {
                        CRCValue[CRCPos] = CRCValue[CRCPos] ^ b[i];
                        // Even-numbered bytes go into the first accumulator and odd-numbered bytes
                        // into the second.
                        if (CRCPos == 1) CRCPos = 0;
                        else CRCPos++;
                        if (currentPosition >= CRCSegmentLength)
                        {
                            CRC = CRC + CRCValue[0].ToString("X2") + CRCValue[1].ToString("X2");
                            CRCValue[0] = 0;
                            CRCValue[1] = 0;
                            CRCSegmentNo++;
                            // Boundaries are computed from Length rather than by adding, so
                            // rounding does not accumulate. For example, Length 1001 with 4 parts
                            // gives 250, 500, 750.
                            CRCSegmentLength = Length * CRCSegmentNo / CRCSegments;
                        }
                        currentPosition++;
                    }
                } while (l == 64000);
            }
            // The last part ends at Length, which the position never reaches, so it is added here.
            if (CRC.Length < (CRCSegments * 4)) CRC = CRC + CRCValue[0].ToString("X2") + CRCValue[1].ToString("X2");
            while (CRC.Length < (CRCSegments * 4)) CRC = CRC + "00";
            // The cache is cleared by DeleteTempFile.
            this.crc = CRC;
            return CRC;
        }

        public void SetStatusMessage(string text)
        {
            statusMessage = text;
            statusMessageTime = DateTime.Now;
        }

        public FileSegment GetFirstHole()
        {
            if(WriteStream == null || writeBufferContent.BytesLoaded == 0)
            {
                // Merge the buffered ranges into a copy, so that written but unflushed ranges are
                // not requested again and LoadedSegments itself stays unchanged.
                return LoadedSegments.GetFirstHole(Length);
            }
            FileSegments FS = new FileSegments();
            FS.AddSegments(LoadedSegments);
            FS.AddSegments(writeBufferContent);
            return FS.GetFirstHole(Length);
        }

        /// <summary>
        /// The missing ranges in FileSegments.GetHoles' form; ranges still in the write buffer
        /// count as loaded, as they do in GetFirstHole.
        /// </summary>
        public string GetHoles()
        {
            FileSegments FS = new FileSegments();
            FS.AddSegments(LoadedSegments);
            FS.AddSegments(writeBufferContent);
            return FS.GetHoles(Length);
        }

        public override string ToString()
        {
            return this.FileName;
        }
    }
}
