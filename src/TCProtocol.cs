/*
 * Runs the file transfer protocol from both ends. A background worker loop registers or pings each
 * partner every PING_INTERVAL. The same loop moves each active upload one step at a time: start,
 * bursts of segments, CRC check, completion. Every step is a request awaited through
 * ConnectionManager.SendAndReceive. Incoming requests arrive on socket threads through
 * MessageReceived, which finds the sender and answers on the same socket with a response code and,
 * where useful, the receiver's hole list. The uploader rebuilds its remaining parts from those
 * holes, so lost or corrupt data is sent again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace TurboCharger
{
    /// <summary>
    /// Answers the partners' messages (ConnectionManager.MessageReceived) and runs this side's
    /// outgoing work on one background worker: it registers and pings the partners and moves the
    /// uploads. Only the worker calls SendAndReceive, so one reply is awaited at a time; the
    /// handler never waits for a reply, it answers on the socket the request came on.
    /// </summary>
    internal class TCProtocol
    {
        /// <summary>
        /// Milliseconds between two ping rounds; WakeUp can start the next round early.
        /// </summary>
        public const int PING_INTERVAL = 5000;  // ms
        /// <summary>
        /// An upload whose partner answered pause, disk full or an error is tried again after this.
        /// </summary>
        public const int RETRY_INTERVAL = 10000;  // ms

        /// <summary>
        /// These are shared with the main window. The worker and the handler loop over copies taken
        /// at the start of each pass, not over the lists themselves.
        /// </summary>
        public PartnerList Partners;
        public FileList Files;

        /// <summary>
        /// The main window: rows of the bound lists are added on its thread. Null adds them at once.
        /// </summary>
        public ISynchronizeInvoke UI;

        /// <summary>
        /// Set whenever a partner or a transfer changes; the main window saves the lists and clears
        /// it.
        /// </summary>
        public volatile bool ListsChanged;

        /// <summary>
        /// A text for the tray balloon (MSG_PARTNERONLINE, MSG_NEWFILESWAITING,
        /// MSG_DOWNLOADCOMPLETED).
        /// </summary>
        public event Action<string> Notify;

        /// <summary>
        /// Stop clears running from another thread, which is why it is volatile. The wake event
        /// lets Stop and WakeUp end the worker's short waits early.
        /// </summary>
        private Thread worker;
        private volatile bool running;
        private AutoResetEvent wake = new AutoResetEvent(false);
        /// <summary>
        /// MinValue makes the first pass of Work ping at once.
        /// </summary>
        private DateTime nextPing = DateTime.MinValue;
        // Worker only: the uploads started in this session, and those waiting after an answer.
        private List<FileItem> started = new List<FileItem>();
        /// <summary>
        /// Upload drops an entry once its time has passed. Every pause, error or IO failure writes
        /// a new time.
        /// </summary>
        private Dictionary<FileItem, DateTime> retryAfter = new Dictionary<FileItem, DateTime>();

        /// <summary>
        /// This assembly's version, sent with the register and ping requests and in their answers.
        /// </summary>
        public static string Version
        {
            get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        public TCProtocol(PartnerList partners, FileList files)
        {
            Partners = partners;
            Files = files;
        }

        /// <summary>
        /// The handler is subscribed before the connection starts. running is set before the thread
        /// starts, because Work leaves its loop at once while running is false.
        /// </summary>
        public void Start()
        {
            ConnectionManager.MessageReceived += MessageReceived;
            ConnectionManager.StartConnection();
            running = true;
            worker = new Thread(Work);
            worker.IsBackground = true;
            worker.Start();
        }

        public void Stop()
        {
            // running is cleared before Set, so the released worker finds it false and leaves its
            // loop.
            running = false;
            wake.Set();
            ConnectionManager.MessageReceived -= MessageReceived;
            ConnectionManager.StopConnection();
        }

        /// <summary>
        /// Registers and pings at once, e.g. after a partner was added.
        /// </summary>
        public void WakeUp()
        {
            // MinValue passes the time check on the worker's next pass, and Set ends its current
            // wait so that pass begins at once.
            nextPing = DateTime.MinValue;
            wake.Set();
        }

        /// <summary>
        /// ISynchronizeInvoke.Invoke blocks until the action has run. Callers can therefore use
        /// what the action added as soon as OnUI returns.
        /// </summary>
        private void OnUI(MethodInvoker action)
        {
            if (UI == null)
                action();
            else
                UI.Invoke(action, null);
        }

        private void DoNotify(string key, params object[] args)
        {
            // Copying the event to a local keeps it from turning null between the check and the
            // call if a handler is removed on another thread.
            Action<string> notify = Notify;
            if (notify != null)
                notify(Translator.TranslateFormat(key, args));
        }

        /// <summary>
        /// UserWasSpotted runs for every message. The status change, save flag, log line and
        /// balloon happen only on the change into Online, so a partner that answers pings every few
        /// seconds raises one balloon.
        /// </summary>
        private void SetOnline(Partner partner)
        {
            partner.UserWasSpotted();
            if (partner.Status == PartnerStatus.Online)
                return;
            partner.Status = PartnerStatus.Online;
            ListsChanged = true;
            TCLogger.WriteLine(1, "{0} is online", partner.Name);
            DoNotify("MSG_PARTNERONLINE", partner.Name);
        }

        #region Worker

        private void Work()
        {
            while (running)
            {
                try
                {
                    // Pinging only when the interval has passed keeps rounds PING_INTERVAL apart,
                    // while the upload part of the loop may run many times a second.
                    if (DateTime.Now >= nextPing)
                    {
                        nextPing = DateTime.Now.AddMilliseconds(PING_INTERVAL);
                        foreach (Partner partner in new List<Partner>(Partners))
                        {
                            // running is checked again for each partner because each request can
                            // block until its reply or a timeout.
                            if (!running || partner.IsDeleted() || partner.Suspended)
                                continue;
                            // An AlreadyExists or Offline partner is pinged; only an Unregistered
                            // one is asked to register.
                            if (partner.Status == PartnerStatus.Unregistered)
                                Register(partner);
                            else
                                Ping(partner);
                        }
                    }
                    // busy becomes true if any upload step returned true. The loop then goes round
                    // again without waiting; otherwise it sleeps up to 500 ms or until woken.
                    bool busy = false;
                    foreach (FileItem item in new List<FileItem>(Files))
                    {
                        if (running && item.Uploading && !item.IsFinished() && !item.Paused && item.Target != null)
                            busy |= Upload(item);
                    }
                    if (!busy)
                        wake.WaitOne(500, false);
                }
                catch (Exception e)
                {
                    // An unexpected exception is logged and the loop pauses for a second, so a
                    // failure that repeats does not spin.
                    TCLogger.WriteError(e);
                    wake.WaitOne(1000, false);
                }
            }
        }

        private void Register(Partner partner)
        {
            // The parameters are our UniqueID, our version, our address (empty unless ActiveIP)
            // and our port. AnswerRegister reads them in this order.
            TCMessage reply = ConnectionManager.SendAndReceive(partner, new TCMessage(TCMessageType.RQRegister,
                new object[] { TCSettings.UniqueID, Version, TCSettings.ActiveIP ? TCSettings.FormattedIP : "", TCSettings.Port }),
                TCMessageType.ACKRegister);
            // With no reply the status is left as it is, and the next round tries again.
            if (reply == null)
                return;
            if (reply.ResponseCode == TCMessage.SUCCESS)
            {
                // In a SUCCESS answer the parameters after the response code are the partner's
                // UniqueID and version, in the order AnswerRegister sends them.
                partner.Name = reply.SenderName;
                partner.UniqueID = (string)reply.Parameters[1];
                partner.ClientVersion = (string)reply.Parameters[2];
                SetOnline(partner);
            }
            else if (reply.ResponseCode == TCMessage.PARTNER_ALREADY_EXISTS)
            {
                // AlreadyExists is not Unregistered, so later rounds ping this partner instead of
                // registering it again.
                partner.Status = PartnerStatus.AlreadyExists;
                ListsChanged = true;
            }
            TCLogger.WriteLine(1, "Registering at {0}: {1}", partner.Address, reply.ResponseCode);
        }

        private void Ping(Partner partner)
        {
            TCMessage reply = ConnectionManager.SendAndReceive(partner,
                new TCMessage(TCMessageType.RQPing, new object[] { Version }), TCMessageType.ACKPing);
            if (reply == null)
            {
                // A missing reply marks the partner Offline, except that Unregistered is kept, so
                // the worker keeps trying to register it.
                if (partner.Status != PartnerStatus.Offline && partner.Status != PartnerStatus.Unregistered)
                {
                    partner.Status = PartnerStatus.Offline;
                    ListsChanged = true;
                }
                return;
            }
            // The answer carries the response code first and the version second, as the handler's
            // ACKPing sends them.
            partner.ClientVersion = (string)reply.Parameters[1];
            SetOnline(partner);
        }

        /// <summary>
        /// One step of an upload: the start, a burst of segments, or the CRC check and completion.
        /// Returns true when it moved on and may go on at once.
        /// </summary>
        private bool Upload(FileItem item)
        {
            Partner target = item.Target;
            // If the target is not Online or is suspended, the item leaves started. Once the
            // partner is back, the upload begins again with StartUpload, which fetches the
            // receiver's holes. NewToSend is kept for a file never sent.
            if (target.Status != PartnerStatus.Online || target.Suspended)
            {
                if (item.Status != FileStatus.NewToSend)
                    item.Status = FileStatus.NotConnected;
                started.Remove(item);
                return false;
            }
            // Items waiting after a pause, error or IO failure are skipped until their time has
            // passed.
            if (retryAfter.ContainsKey(item) && retryAfter[item] > DateTime.Now)
                return false;
            retryAfter.Remove(item);
            // Over the speed limit the step is skipped, and false lets the loop sleep.
            if (ConnectionManager.IsOverSpeedLimit())
                return false;

            try
            {
                // An item not started in this session is started first. One with no hole left is
                // verified. Otherwise the next burst is sent.
                if (!started.Contains(item))
                    return StartUpload(item);
                if (item.GetFirstHole() == null)
                    return VerifyUpload(item);
                return SendSegments(item);
            }
            catch (IOException e)
            {
                // An IOException while reading the source sets IOError and delays the item by
                // RETRY_INTERVAL. The item stays in started, so the next try goes on from the same
                // parts.
                TCLogger.WriteError(e);
                item.IOError = true;
                retryAfter[item] = DateTime.Now.AddMilliseconds(RETRY_INTERVAL);
                return false;
            }
        }

        private bool StartUpload(FileItem item)
        {
            Partner target = item.Target;
            TCMessageType type = TCMessageType.RQStartSendFile;
            string name = item.FileName;
            string comment = item.Comment;
            // When the target can encrypt, the name and comment travel encrypted under the Enc
            // message type. StartDownload decrypts them only for that type.
            if (target.CanEncrypt())
            {
                type = TCMessageType.RQStartSendFileEnc;
                name = TCHelper.Encrypr(target, name);
                comment = TCHelper.Encrypr(target, comment);
            }
            // The order (ID, name, length, modified time as ToBinary, comment) must match
            // StartDownload's reads of Parameters[0] to [4].
            TCMessage reply = ConnectionManager.SendAndReceive(target, new TCMessage(type,
                new object[] { item.FileID, name, item.Length, item.ModifiedTime.ToBinary(), comment }),
                TCMessageType.ACKStartSendFile);
            // A SUCCESS answer carries the receiver's holes. Answered turns them into the parts to
            // send, so a resumed download gets only what it lacks.
            if (!Answered(item, reply))
                return false;
            TCLogger.WriteLine(1, "Sending {0} to {1}", item.FileName, target.Name);
            item.IOError = false;
            item.Status = FileStatus.Running;
            // Being in started makes the next step send segments.
            started.Add(item);
            return true;
        }

        /// <summary>
        /// Sends TCSettings.FastPackets segments without a reply, then one that the partner
        /// answers with its holes.
        /// </summary>
        private bool SendSegments(FileItem item)
        {
            List<FileSegment> burst = new List<FileSegment>();
            FileSegment hole;
            // Each piece is cut from the first hole at PacketSize and marked loaded at once, so
            // the next GetFirstHole returns what is left. With PacketSize 1000, a hole 0..2499
            // gives 0..999, 1000..1999 and 2000..2499. The loop stops at FastPackets + 1 pieces or
            // when no hole is left.
            while (burst.Count <= TCSettings.FastPackets && (hole = item.GetFirstHole()) != null && hole.Length > 0)
            {
                FileSegment segment = new FileSegment(hole.Start, Math.Min(hole.End, hole.Start + TCSettings.PacketSize - 1));
                item.LoadedSegments.AddSegment(segment.Start, segment.End);
                burst.Add(segment);
            }
            if (burst.Count == 0)
                return VerifyUpload(item);

            TCMessage reply = null;
            // FileShare.ReadWrite allows opening the source while another process has it open for
            // writing.
            using (FileStream stream = new FileStream(item.SourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                for (int i = 0; i < burst.Count; i++)
                {
                    byte[] data = new byte[burst[i].Length];
                    stream.Position = burst[i].Start;
                    stream.Read(data, 0, data.Length);
                    // All pieces but the last go as fast messages, which the receiver stores
                    // without answering. Only the last waits for ACKSendFileSegment, whose hole
                    // list replaces the marks set above, so a lost piece becomes a hole again.
                    if (i < burst.Count - 1)
                        ConnectionManager.Send(item.Target, new TCMessage(TCMessageType.RQSendFileSegmentFast,
                            new object[] { item.FileID, burst[i].Start, data }));
                    else
                        reply = ConnectionManager.SendAndReceive(item.Target, new TCMessage(TCMessageType.RQSendFileSegment,
                            new object[] { item.FileID, burst[i].Start, data }), TCMessageType.ACKSendFileSegment);
                }
            }
            item.MeasureSpeed();
            return Answered(item, reply);
        }

        private bool VerifyUpload(FileItem item)
        {
            // The CRC string covers CRC_SEGMENTS parts. On a mismatch the receiver answers ERROR
            // with holes over the parts that differ, and Answered loads them so that only those
            // parts are sent again.
            TCMessage reply = ConnectionManager.SendAndReceive(item.Target, new TCMessage(TCMessageType.RQVerifyCRC,
                new object[] { item.FileID, item.GetCRC(ConnectionManager.CRC_SEGMENTS) }), TCMessageType.ACKVerifyCRC);
            // Returns false only when no reply came. After other answers the loop does not wait,
            // and the new holes or retryAfter decide the next step.
            if (!Answered(item, reply) || reply.ResponseCode != TCMessage.SUCCESS)
                return reply != null;

            reply = ConnectionManager.SendAndReceive(item.Target, new TCMessage(TCMessageType.RQFileComplete,
                new object[] { item.FileID }), TCMessageType.ACKFileComplete);
            if (!Answered(item, reply))
                return false;
            // An ERROR answer with holes means the receiver still lacks parts. The item is not
            // completed, and the next step sends those holes.
            if (reply.ResponseCode == TCMessage.SUCCESS)
                Complete(item);
            return true;
        }

        /// <summary>
        /// Follows the partner's answer to an upload's request: its holes (with SUCCESS, or with
        /// ERROR for the parts to send again) become the parts still to send. Returns false when
        /// the upload must stop for now.
        /// </summary>
        private bool Answered(FileItem item, TCMessage reply)
        {
            // Without a reply the item leaves started, so the next step begins again with
            // StartUpload. It shows Waiting while the partner is still online and NotConnected
            // otherwise.
            if (reply == null)
            {
                started.Remove(item);
                item.Status = item.Target.Status == PartnerStatus.Online ? FileStatus.Waiting : FileStatus.NotConnected;
                return false;
            }
            string code = reply.ResponseCode;
            // Holes come as the second parameter. The loaded parts are reset to the whole file,
            // and the reported holes are then cut out, so whatever the receiver lacks becomes a
            // hole here.
            if ((code == TCMessage.SUCCESS || code == TCMessage.ERROR) && reply.Parameters.Length > 1)
            {
                item.LoadedSegments.Clear();
                item.LoadedSegments.AddSegment(0, item.Length - 1);
                item.LoadedSegments.MakeHoles((string)reply.Parameters[1]);
                return true;
            }
            // A SUCCESS without holes, as VerifyCRC gives, just lets the upload go on.
            if (code == TCMessage.SUCCESS)
                return true;
            // FILE_WAS_REMOVED means the receiver aborted the file. FILE_ALREADY_EXISTS means it
            // already has the file complete, which counts as done here.
            if (code == TCMessage.FILE_WAS_REMOVED)
                item.Status = FileStatus.Aborted;
            else if (code == TCMessage.FILE_ALREADY_EXISTS)
                Complete(item);
            else
            {
                // FILE_PAUSED, DISK_FULL, TRANSFER_SUSPENDED or ERROR: ask for the holes later.
                item.SetStatusMessage(code);
                // The item leaves started, so the retry begins with StartUpload and fetches fresh
                // holes.
                started.Remove(item);
                retryAfter[item] = DateTime.Now.AddMilliseconds(RETRY_INTERVAL);
            }
            TCLogger.WriteLine(1, "{0} answered {1} for {2}", item.Target.Name, code, item.FileName);
            ListsChanged = true;
            return false;
        }

        private void Complete(FileItem item)
        {
            item.Status = FileStatus.Completed;
            item.CompletedOn = DateTime.Now;
            started.Remove(item);
            ListsChanged = true;
            TCLogger.WriteLine(1, "{0} sent to {1}", item.FileName, item.PartnerName);
        }

        #endregion

        #region Handler

        private static void Reply(Socket handler, TCMessage msg)
        {
            // The socket is either one this side opened or one the listener accepted, and each
            // kind is written through its own class.
            if (AsynchronousSocketClient.IsClientConnection(handler))
                AsynchronousSocketClient.Send(handler, msg);
            else
                AsynchronousSocketListener.Send(handler, msg);
        }

        private static void Reply(Socket handler, TCMessageType type, params object[] parameters)
        {
            Reply(handler, new TCMessage(type, parameters));
        }

        /// <summary>
        /// Runs on socket threads, alongside the worker. Exceptions are logged here and not passed
        /// back to the caller.
        /// </summary>
        private void MessageReceived(Socket handler, TCMessage msg)
        {
            try
            {
                // Registration is handled before the lookup because its sender may not be known
                // yet.
                if (msg.Type == TCMessageType.RQRegister)
                {
                    AnswerRegister(handler, msg);
                    return;
                }
                Partner partner = Partners.GetPartnerByName(msg.SenderName);
                if (partner == null || partner.IsDeleted())
                {
                    // An unknown or deleted sender is told RQIdontKnowYou, but never in answer to
                    // that message itself. Two sides that have both forgotten each other therefore
                    // do not answer each other without end.
                    if (msg.Type != TCMessageType.RQIdontKnowYou)
                        Reply(handler, TCMessageType.RQIdontKnowYou, TCSettings.UniqueID);
                    return;
                }
                partner.ConnectPartner(handler);
                // An Unregistered partner is not set Online by its messages; it goes Online when a
                // registration succeeds.
                if (partner.Status != PartnerStatus.Unregistered)
                    SetOnline(partner);

                switch (msg.Type)
                {
                    case TCMessageType.RQPing:
                        Reply(handler, TCMessageType.ACKPing, TCMessage.SUCCESS, Version);
                        break;
                    case TCMessageType.RQIdontKnowYou:
                        // Also releases the worker if it waits for this partner's reply.
                        partner.Status = PartnerStatus.Unregistered;
                        ConnectionManager.Disconnect(partner);
                        break;
                    case TCMessageType.RQStartSendFile:
                    case TCMessageType.RQStartSendFileEnc:
                        StartDownload(handler, partner, msg);
                        break;
                    // Both kinds are stored; SaveSegment answers only the normal one.
                    case TCMessageType.RQSendFileSegment:
                    case TCMessageType.RQSendFileSegmentFast:
                        SaveSegment(handler, partner, msg);
                        break;
                    case TCMessageType.RQVerifyCRC:
                        VerifyDownload(handler, partner, msg);
                        break;
                    case TCMessageType.RQFileComplete:
                        CompleteDownload(handler, partner, msg);
                        break;
                }
            }
            catch (Exception e)
            {
                TCLogger.WriteError(e);
            }
        }

        private void AnswerRegister(Socket handler, TCMessage msg)
        {
            // Parameters are read in the order Register sends them. The UniqueID is matched first,
            // then the name is checked against other IDs, then the address.
            string uniqueID = (string)msg.Parameters[0];
            string ip = (string)msg.Parameters[2];
            int port = Convert.ToInt32(msg.Parameters[3]);
            // A partner that changed its name keeps its entry.
            Partner partner = null;
            foreach (Partner p in new List<Partner>(Partners))
            {
                if (!p.IsDeleted() && p.UniqueID == uniqueID)
                    partner = p;
            }
            Partner named = Partners.GetPartnerByName(msg.SenderName);
            // When no entry has this UniqueID, an entry with the sender's name decides. A deleted
            // one gives PARTNER_UNKNOWN. Another ID gives PARTNER_ALREADY_EXISTS, which Register
            // on the other side turns into AlreadyExists.
            if (partner == null && named != null)
            {
                if (named.IsDeleted())
                {
                    Reply(handler, TCMessageType.ACKRegister, TCMessage.PARTNER_UNKNOWN);
                    return;
                }
                if (named.UniqueID != uniqueID)
                {
                    Reply(handler, TCMessageType.ACKRegister, TCMessage.PARTNER_ALREADY_EXISTS);
                    return;
                }
            }
            // A partner added here by its address and not yet registered.
            foreach (Partner p in new List<Partner>(Partners))
            {
                // The partner == null test keeps the first match.
                if (partner == null && !p.IsDeleted() && string.IsNullOrEmpty(p.UniqueID) && p.ActiveIP && p.IP == ip && p.Port == port)
                    partner = p;
            }
            if (partner == null)
            {
                Partner added = new Partner();
                added.Name = msg.SenderName;
                // The new row is added on the UI thread. OnUI blocks, so the list holds the
                // partner before its fields are filled below.
                OnUI(delegate { Partners.Add(added); });
                partner = added;
            }
            partner.Name = msg.SenderName;
            partner.UniqueID = uniqueID;
            partner.ClientVersion = (string)msg.Parameters[1];
            // ActiveIP is true only when the registering side sent an address. Otherwise IP and
            // Port keep their old values.
            partner.ActiveIP = ip != "";
            if (partner.ActiveIP)
            {
                partner.IP = ip;
                partner.Port = port;
            }
            partner.ConnectPartner(handler);
            SetOnline(partner);
            TCLogger.WriteLine(1, "{0} registered from {1}", partner.Name, partner.RemoteIP);
            // UniqueID and version follow the code, matching Register's reads of Parameters[1] and
            // [2].
            Reply(handler, TCMessageType.ACKRegister, TCMessage.SUCCESS, TCSettings.UniqueID, Version);
        }

        private FileItem FindDownload(Partner sender, string fileID)
        {
            FileItem item = Files.GetFileByID(fileID);
            // A download matches only an incoming item of this same sender. One partner's messages
            // therefore never reach another partner's file, or an upload with the same ID.
            if (item == null || item.Uploading || item.Sender != sender)
                return null;
            return item;
        }

        private void StartDownload(Socket handler, Partner sender, TCMessage msg)
        {
            if (sender.Suspended)
            {
                Reply(handler, TCMessageType.ACKStartSendFile, TCMessage.TRANSFER_SUSPENDED);
                return;
            }
            FileItem item = FindDownload(sender, (string)msg.Parameters[0]);
            // On the uploader, Answered completes the item on FILE_ALREADY_EXISTS and aborts it on
            // FILE_WAS_REMOVED.
            if (item != null && (item.Status == FileStatus.Completed || item.Status == FileStatus.Aborted))
            {
                Reply(handler, TCMessageType.ACKStartSendFile,
                    item.Status == FileStatus.Completed ? TCMessage.FILE_ALREADY_EXISTS : TCMessage.FILE_WAS_REMOVED);
                return;
            }
            // A new ID creates the item. A known, unfinished one is resumed, and the reply's holes
            // tell the sender what is still missing.
            if (item == null)
            {
                string name = (string)msg.Parameters[1];
                string comment = (string)msg.Parameters[4];
                if (msg.Type == TCMessageType.RQStartSendFileEnc)
                {
                    name = TCHelper.Decrypt(sender, name);
                    comment = TCHelper.Decrypt(sender, comment);
                }
                FileItem added = new FileItem();
                added.Uploading = false;
                added.Sender = sender;
                added.FileID = (string)msg.Parameters[0];
                added.FileName = name;
                // Length and time go through Convert because parameters arrive as strings, as the
                // message test shows for a long.
                added.Length = Convert.ToInt64(msg.Parameters[2]);
                added.ModifiedTime = DateTime.FromBinary(Convert.ToInt64(msg.Parameters[3]));
                added.Comment = comment;
                added.Status = FileStatus.Running;
                OnUI(delegate { Files.Add(added); });
                item = added;
                TCLogger.WriteLine(1, "{0} sends {1}", sender.Name, name);
                DoNotify("MSG_NEWFILESWAITING", sender.Name, name);
            }
            item.Status = FileStatus.Running;
            ListsChanged = true;
            Reply(handler, TCMessageType.ACKStartSendFile, TCMessage.SUCCESS, item.GetHoles());
        }

        private void SaveSegment(Socket handler, Partner sender, TCMessage msg)
        {
            FileItem item = FindDownload(sender, (string)msg.Parameters[0]);
            string code = TCMessage.SUCCESS;
            // The code is chosen in order: suspended, removed, paused, then the store itself. A
            // failed store sets IOError and reports DISK_FULL.
            if (sender.Suspended)
                code = TCMessage.TRANSFER_SUSPENDED;
            else if (item == null || item.Status == FileStatus.Aborted)
                code = TCMessage.FILE_WAS_REMOVED;
            else if (item.Paused)
                code = TCMessage.FILE_PAUSED;
            else
            {
                byte[] data = (byte[])msg.Parameters[2];
                item.IOError = !item.SaveFileSegment(Convert.ToInt64(msg.Parameters[1]), data, data.Length);
                if (item.IOError)
                    code = TCMessage.DISK_FULL;
            }
            // Fast segments get no answer whatever the code. The uploader learns of a missing
            // piece from the holes in the next answer.
            if (msg.Type != TCMessageType.RQSendFileSegment)
                return;
            // Holes are sent only with SUCCESS. Other codes carry none, so the uploader's Answered
            // takes its abort or retry branch.
            if (code == TCMessage.SUCCESS)
                Reply(handler, TCMessageType.ACKSendFileSegment, code, item.GetHoles());
            else
                Reply(handler, TCMessageType.ACKSendFileSegment, code);
        }

        private void VerifyDownload(Socket handler, Partner sender, TCMessage msg)
        {
            FileItem item = FindDownload(sender, (string)msg.Parameters[0]);
            if (item == null || item.Status == FileStatus.Aborted)
            {
                Reply(handler, TCMessageType.ACKVerifyCRC, TCMessage.FILE_WAS_REMOVED);
                return;
            }
            item.CloseBuffer();
            item.Status = FileStatus.CRCChecking;
            string crc = item.GetCRC(ConnectionManager.CRC_SEGMENTS);
            string senderCRC = (string)msg.Parameters[1];
            if (crc == senderCRC)
            {
                Reply(handler, TCMessageType.ACKVerifyCRC, TCMessage.SUCCESS);
                return;
            }
            // The parts are bounded as FileItem.GetCRC bounds them; each is 4 characters.
            long start = 0;
            // Example with 4 parts and a 1000-byte file: the ends are 250, 500, 750 and 1000, so
            // the parts are 0..250, 251..500, 501..750 and 751..999. The last end is cut to Length
            // - 1. For a 2-byte file, Max keeps end at start, which gives 0..0 and 1..1, and the
            // loop stops once start reaches Length.
            for (int part = 0; part < ConnectionManager.CRC_SEGMENTS && start < item.Length; part++)
            {
                long end = Math.Max(item.Length * (part + 1) / ConnectionManager.CRC_SEGMENTS, start);
                if (crc.Substring(part * 4, 4) != senderCRC.Substring(part * 4, 4))
                    item.LoadedSegments.MakeHole(start, Math.Min(end, item.Length - 1));
                start = end + 1;
            }
            TCLogger.WriteLine(1, "CRC error in {0}", item.FileName);
            item.Status = FileStatus.Running;
            // The new holes go back with ERROR, and the uploader sends those parts again.
            Reply(handler, TCMessageType.ACKVerifyCRC, TCMessage.ERROR, item.GetHoles());
        }

        private void CompleteDownload(Socket handler, Partner sender, TCMessage msg)
        {
            FileItem item = FindDownload(sender, (string)msg.Parameters[0]);
            if (item == null || item.Status == FileStatus.Aborted)
            {
                Reply(handler, TCMessageType.ACKFileComplete, TCMessage.FILE_WAS_REMOVED);
                return;
            }
            // An item already Completed gets SUCCESS again, so a request repeated after a lost
            // answer still completes the upload.
            if (item.Status != FileStatus.Completed)
            {
                item.CloseBuffer();
                // If parts are still missing, ERROR with holes makes the uploader send them before
                // it verifies again.
                if (!item.LoadedSegments.CoverSegment(0, item.Length - 1))
                {
                    Reply(handler, TCMessageType.ACKFileComplete, TCMessage.ERROR, item.GetHoles());
                    return;
                }
                item.Status = FileStatus.Copying;
                item.CopyFile();
                item.Status = FileStatus.Completed;
                item.CompletedOn = DateTime.Now;
                ListsChanged = true;
                TCLogger.WriteLine(1, "{0} received from {1}", item.FileName, sender.Name);
                DoNotify("MSG_DOWNLOADCOMPLETED", item.FileName, sender.Name);
            }
            Reply(handler, TCMessageType.ACKFileComplete, TCMessage.SUCCESS);
        }

        #endregion
    }
}
