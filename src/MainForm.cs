/*
 * Main window: the upper grid binds the partner list and the lower one the file queue, and menu
 * handlers change partners and queued items, then save both lists and wake the protocol. The
 * constructor loads partners before the queue, because the queue is loaded against them, and hands
 * both lists to TCProtocol, which runs from OnLoad until OnFormClosing. A one-second timer
 * refreshes the grids and status bar and saves the lists whenever Protocol.ListsChanged is set,
 * which also retries a failed save. Delete and abort keep the previous status in DeletedStatus so
 * that one undo can restore it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace TurboCharger
{
    /// <summary>
    /// The partner list over the transfer queue; the commands are in the menu.
    /// </summary>
    public class MainForm : Form
    {
        public const string PARTNERS_FILE = "partners.txt";
        public const string QUEUE_FILE = "queue.txt";

        private System.ComponentModel.IContainer components;
        private MenuStrip menuStrip;
        private SplitContainer splitContainer;
        private PartnerListControl lstPartners;
        private FileListControl lstFiles;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel lblStatus;
        private Timer timer;
        private NotifyIcon notifyIcon;

        private PartnerList Partners = new PartnerList();
        private FileList Files = new FileList();
        private TCProtocol Protocol;
        /// <summary>
        /// Single-level undo: each new delete replaces it, and undo clears it.
        /// </summary>
        private Partner lastDeletedPartner;
        /// <summary>
        /// Holds the items from the last abort only; the next abort replaces the list and undo
        /// empties it.
        /// </summary>
        private List<FileItem> lastAbortedFiles = new List<FileItem>();

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menuStrip = new MenuStrip();
            this.splitContainer = new SplitContainer();
            this.lstPartners = new PartnerListControl();
            this.lstFiles = new FileListControl();
            this.statusStrip = new StatusStrip();
            this.lblStatus = new ToolStripStatusLabel();
            this.timer = new Timer(this.components);
            this.notifyIcon = new NotifyIcon(this.components);
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            ToolStripMenuItem menu = AddMenu("MNU_FILE");
            menu.DropDownItems.Add("LBL_SETTINGS", null, new EventHandler(this.mnuSettings_Click));
            menu.DropDownItems.Add("Monitor", null, new EventHandler(this.mnuMonitor_Click));
            menu.DropDownItems.Add("MNU_OPENRECEIVEDFILES", null, new EventHandler(this.mnuOpenReceivedFiles_Click));
            menu.DropDownItems.Add("Exit", null, new EventHandler(this.mnuExit_Click));
            menu = AddMenu("MNU_PARTNERS");
            menu.DropDownItems.Add("LBL_ADD_FRIEND", null, new EventHandler(this.mnuAddPartner_Click));
            menu.DropDownItems.Add("MNU_EDIT_FRIEND", null, new EventHandler(this.mnuEditPartner_Click));
            menu.DropDownItems.Add("MNU_DELETE_FRIEND", null, new EventHandler(this.mnuDeletePartner_Click));
            menu.DropDownItems.Add("MNU_SUSPEND_FRIEND", null, new EventHandler(this.mnuSuspendPartner_Click));
            menu.DropDownItems.Add("MNU_UNDO_DELETE", null, new EventHandler(this.mnuUndoDeletePartner_Click));
            menu = AddMenu("MNU_QUEUE");
            menu.DropDownItems.Add("MNU_SEND_FILE_TO_FRIEND", null, new EventHandler(this.mnuSendFile_Click));
            menu.DropDownItems.Add("MNU_PAUSETRANSFER", null, new EventHandler(this.mnuPause_Click));
            menu.DropDownItems.Add("MNU_RESUMETRANSFER", null, new EventHandler(this.mnuResume_Click));
            menu.DropDownItems.Add("Abort transfer", null, new EventHandler(this.mnuAbort_Click));
            menu.DropDownItems.Add("Quick view", null, new EventHandler(this.mnuQuickView_Click));
            menu.DropDownItems.Add("MNU_UNDO_DELETE", null, new EventHandler(this.mnuUndoAbort_Click));
            this.menuStrip.Name = "menuStrip";
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = DockStyle.Fill;
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Orientation = Orientation.Horizontal;
            this.splitContainer.Panel1.Controls.Add(this.lstPartners);
            this.splitContainer.Panel2.Controls.Add(this.lstFiles);
            // 
            // lstPartners
            // 
            SetupGrid(this.lstPartners, "lstPartners");
            this.lstPartners.AutoGenerateColumns = false;
            AddColumn(this.lstPartners, "Name", "TXT_PARTNER", "Name");
            AddColumn(this.lstPartners, "StatusText", "TXT_STATUS", "StatusText");
            AddColumn(this.lstPartners, "Address", "TXT_ADDRESS", "Address");
            AddColumn(this.lstPartners, "LastSeen", "TXT_LASTSEEN", "LastSeen");
            AddColumn(this.lstPartners, "ClientVersion", "Version", "ClientVersion");
            AddColumn(this.lstPartners, "ConnectedSince", "Connected since", "ConnectedSince");
            // 
            // lstFiles: columns named after FileItem's properties, Status showing StatusText
            // 
            SetupGrid(this.lstFiles, "lstFiles");
            AddColumn(this.lstFiles, "Rank", "TXT_RANK", "");
            AddColumn(this.lstFiles, "FileName", "TXT_FILENAME", "");
            AddColumn(this.lstFiles, "PartnerName", "TXT_PARTNER", "");
            AddColumn(this.lstFiles, "Type", "TXT_TYPE", "");
            AddColumn(this.lstFiles, "Status", "TXT_STATUS", "StatusText");
            AddColumn(this.lstFiles, "FileLength", "TXT_SIZE", "");
            AddColumn(this.lstFiles, "Percentage", "TXT_PERCENT", "");
            AddColumn(this.lstFiles, "Speed", "TXT_SPEED", "");
            AddColumn(this.lstFiles, "EstimatedTime", "TXT_TIME", "");
            AddColumn(this.lstFiles, "Comment", "TXT_COMMENT", "");
            // 
            // statusStrip
            // 
            this.statusStrip.Items.Add(this.lblStatus);
            this.statusStrip.Name = "statusStrip";
            // 
            // timer
            // 
            this.timer.Interval = 1000;
            this.timer.Tick += new EventHandler(this.timer_Tick);
            // 
            // notifyIcon
            // 
            this.notifyIcon.Icon = this.Icon;
            this.notifyIcon.Text = Application.ProductName;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(520, 350);
            this.Controls.Add(this.splitContainer);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.menuStrip);
            this.MainMenuStrip = this.menuStrip;
            this.Name = "MainForm";
            this.Text = Application.ProductName + " - " + TCSettings.Name;
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private ToolStripMenuItem AddMenu(string text)
        {
            ToolStripMenuItem menu = new ToolStripMenuItem(text);
            this.menuStrip.Items.Add(menu);
            return menu;
        }

        private static void SetupGrid(DataGridView grid, string name)
        {
            grid.Name = name;
            grid.Dock = DockStyle.Fill;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.ReadOnly = true;
            grid.RowHeadersVisible = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        }

        private static void AddColumn(DataGridView grid, string name, string header, string property)
        {
            DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
            column.Name = name;
            column.HeaderText = header;
            column.DataPropertyName = property;
            grid.Columns.Add(column);
        }

        public MainForm()
        {
            InitializeComponent();
            Translator.Translate(this);

            try
            {
                // Files.Load below receives Partners, so partners must be loaded first.
                Partners.Load(FilePath(PARTNERS_FILE));
            }
            catch (Exception e)
            {
                // The partners read before the fault stay, and the user learns of the rest.
                TCLogger.WriteError(e);
                MessageBox.Show("Partner file is corrupt!", "Loading partners", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Unlike the partner file, errors here are not caught in this method.
            Files.Load(Partners, FilePath(QUEUE_FILE));
            Files.ClearUnusedTempFiles();
            // The grid shows the same PartnerList object that TCProtocol gets below, so changes
            // made by either side appear in the grid.
            lstPartners.DataSource = Partners;
            lstFiles.Bind(Files);

            Protocol = new TCProtocol(Partners, Files);
            Protocol.UI = this;
            Protocol.Notify += new Action<string>(Protocol_Notify);
        }

        private static string FilePath(string fileName)
        {
            // Both lists are kept beside the executable, joined with a backslash.
            return Application.StartupPath + "\\" + fileName;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The saved size and splitter position are applied here in OnLoad rather than in the
            // constructor.
            this.Size = Properties.Settings.Default.MainFormSize;
            splitContainer.SplitterDistance = Properties.Settings.Default.MainFormListSplitter;
            lstPartners.ApplySettings();
            lstFiles.ApplySettings();
            notifyIcon.Visible = true;
            // The protocol and the timer start only after the grids are set up.
            Protocol.Start();
            timer.Start();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // The timer stops first so that no tick saves the lists while they are being shut
            // down.
            timer.Stop();
            // Transfers are stopped before the buffers are closed and the lists saved, so the
            // saved queue reflects a settled state.
            Protocol.Stop();
            foreach (FileItem item in Files)
                item.CloseBuffer();
            SaveLists();
            notifyIcon.Visible = false;

            lstPartners.SaveSettings();
            lstFiles.SaveSettings();
            // The size is stored only in the Normal state, so a minimized or maximized size never
            // becomes the startup size.
            if (this.WindowState == FormWindowState.Normal)
                Properties.Settings.Default.MainFormSize = this.Size;
            Properties.Settings.Default.MainFormListSplitter = splitContainer.SplitterDistance;
            Properties.Settings.Default.Save();
        }

        private void SaveLists()
        {
            try
            {
                // If saving the partners throws, the queue is not saved in that attempt either.
                Partners.Save(FilePath(PARTNERS_FILE));
                Files.Save(FilePath(QUEUE_FILE));
            }
            catch (Exception e)
            {
                // A transfer may change an item while it is written; it is saved again later.
                TCLogger.WriteError(e);
                // The next timer tick sees the flag and calls SaveLists again.
                Protocol.ListsChanged = true;
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Calling ResetItem on every index makes the partner grid re-read each row, so
            // changing fields are shown once a second.
            for (int i = 0; i < Partners.Count; i++)
                Partners.ResetItem(i);
            lstPartners.UpdateColors();
            lstFiles.UpdateGrid();
            lstFiles.UpdateColors();
            lblStatus.Text = string.Format("{0}/s   Up: {1}   Down: {2}",
                ConnectionManager.FormatLength(ConnectionManager.CurrentOutgoingSpeed()),
                ConnectionManager.FormatLength(ConnectionManager.TotalUploadedBytes),
                ConnectionManager.FormatLength(ConnectionManager.TotalDownloadedBytes));
            if (Protocol.ListsChanged)
            {
                // The flag is cleared before saving, so a failed save that sets it again is
                // retried on the next tick.
                Protocol.ListsChanged = false;
                SaveLists();
            }
        }

        private void Protocol_Notify(string text)
        {
            if (TCSettings.DisplayPopup)
                BeginInvoke(new MethodInvoker(delegate { notifyIcon.ShowBalloonTip(5000, Application.ProductName, text, ToolTipIcon.Info); }));
        }

        private void PartnersChanged()
        {
            // Shared tail of the menu handlers: the change is written to disk, then the protocol
            // is woken to act on it.
            SaveLists();
            Protocol.WakeUp();
        }

        private Partner SelectedPartner()
        {
            Partner partner = null;
            if (lstPartners.CurrentRow != null)
                partner = lstPartners.CurrentRow.DataBoundItem as Partner;
            // Reports the missing selection itself, so callers only need to return on null.
            if (partner == null)
                MessageBox.Show(Translator.Translate("MSG_SELECTPARTNER"));
            return partner;
        }

        private List<FileItem> SelectedFiles()
        {
            List<FileItem> items = new List<FileItem>();
            // Items come from each row's Tag rather than from data binding; with no selected rows
            // the list is empty.
            foreach (DataGridViewRow row in lstFiles.SelectedRows)
                items.Add((FileItem)row.Tag);
            return items;
        }

        #region File menu

        private void mnuSettings_Click(object sender, EventArgs e)
        {
            using (SettingsForm settings = new SettingsForm())
            {
                string oldName = TCSettings.Name;
                settings.SetConfig();
                // Cancelling leaves the settings and the connection untouched.
                if (settings.ShowDialog(this) != DialogResult.OK)
                    return;
                settings.GetConfig();
                TCSettings.Save(Program.SETTINGS_FILE);
                // A new debug level applies to logging at once.
                TCLogger.TRACE_LEVEL = TCSettings.DebugLevel;
                if (TCSettings.Name != oldName)
                {
                    // Partners know this side by its name: the uploads end and every partner
                    // registers again.
                    foreach (FileItem item in Files)
                    {
                        // Only unfinished uploads are aborted; downloads are left unchanged.
                        if (item.Uploading && !item.IsFinished())
                            item.Status = FileStatus.Aborted;
                    }
                    foreach (Partner partner in Partners)
                    {
                        // Removed partners keep their status, so they stay deleted.
                        if (!partner.IsDeleted())
                            partner.Status = PartnerStatus.Unregistered;
                    }
                    this.Text = Application.ProductName + " - " + TCSettings.Name;
                }
                // A new port or mode applies at once.
                ConnectionManager.StopConnection();
                ConnectionManager.StartConnection();
                PartnersChanged();
            }
        }

        private void mnuMonitor_Click(object sender, EventArgs e)
        {
            // Only one monitor window is kept: a second request brings the existing window to the
            // front.
            if (TCLogger.MonitoringForm != null)
            {
                TCLogger.MonitoringForm.Activate();
                return;
            }
            MonitorForm monitor = new MonitorForm();
            monitor.Show();
            TCLogger.MonitoringForm = monitor;
        }

        private void mnuOpenReceivedFiles_Click(object sender, EventArgs e)
        {
            try
            {
                // The folder is created first so that opening it does not fail on the first use.
                Directory.CreateDirectory(TCSettings.ReceivedFolder);
                Process.Start(TCSettings.ReceivedFolder);
            }
            catch (Exception ex)
            {
                TCLogger.WriteError(ex);
            }
        }

        private void mnuExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        #endregion

        #region Partners menu

        private void mnuAddPartner_Click(object sender, EventArgs e)
        {
            using (AddPartnerForm form = new AddPartnerForm())
            {
                if (form.ShowDialog(this) != DialogResult.OK)
                    return;
                foreach (Partner p in Partners)
                {
                    // Only partners that are not deleted, are active and have the same IP and port
                    // count as duplicates, so a deleted entry does not block re-adding the
                    // address.
                    if (!p.IsDeleted() && p.ActiveIP && p.IP == form.IP && p.Port == form.Port)
                    {
                        MessageBox.Show(Translator.Translate("MSG_IPALREADYREGISTERED"));
                        return;
                    }
                }
                Partner partner = new Partner();
                partner.IP = form.IP;
                partner.Port = form.Port;
                partner.ActiveIP = true;
                // A new partner starts unregistered and active; the protocol is woken by
                // PartnersChanged to contact it.
                partner.Status = PartnerStatus.Unregistered;
                Partners.Add(partner);
                TCLogger.WriteLine(1, "Friend added: {0}", partner.Address);
                PartnersChanged();
            }
        }

        private void mnuEditPartner_Click(object sender, EventArgs e)
        {
            Partner partner = SelectedPartner();
            if (partner == null)
                return;
            using (AddPartnerForm form = new AddPartnerForm())
            {
                form.EditPartner(partner);
                if (form.ShowDialog(this) != DialogResult.OK)
                    return;
                partner.IP = form.IP;
                partner.Port = form.Port;
                // The form reports passive mode, which is stored inverted as ActiveIP.
                partner.ActiveIP = !form.Passive;
                partner.Status = PartnerStatus.Unregistered;
                // Dropping the current link and marking the partner unregistered makes it register
                // again at the new address.
                ConnectionManager.Disconnect(partner);
                PartnersChanged();
            }
        }

        private void mnuDeletePartner_Click(object sender, EventArgs e)
        {
            Partner partner = SelectedPartner();
            if (partner == null || MessageBox.Show(Translator.TranslateFormat("MSG_DELETEPARTNER", partner.Name),
                Translator.Translate("MSG_DELETEPARTNERTITLE"), MessageBoxButtons.YesNo) != DialogResult.Yes)
                return;
            // The delete is only a status change; the old status is kept so that undo can restore
            // it.
            partner.DeletedStatus = partner.Status;
            partner.Status = PartnerStatus.Removed;
            lastDeletedPartner = partner;
            TCLogger.WriteLine(1, "Friend deleted: {0}", partner.Name);
            PartnersChanged();
        }

        private void mnuSuspendPartner_Click(object sender, EventArgs e)
        {
            Partner partner = SelectedPartner();
            // Toggles, so choosing the command twice restores the previous state.
            if (partner != null)
                partner.Suspended = !partner.Suspended;
        }

        private void mnuUndoDeletePartner_Click(object sender, EventArgs e)
        {
            if (lastDeletedPartner == null)
                return;
            // Returns the partner to the status it had before the delete.
            lastDeletedPartner.Status = lastDeletedPartner.DeletedStatus;
            lastDeletedPartner = null;
            PartnersChanged();
        }

        #endregion

        #region Queue menu

        private void mnuSendFile_Click(object sender, EventArgs e)
        {
            Partner partner = SelectedPartner();
            if (partner == null)
                return;
            using (SendFileForm form = new SendFileForm(partner))
            {
                if (form.ShowDialog(this) != DialogResult.OK)
                    return;
                foreach (string path in form.FileNames)
                {
                    FileItem item = new FileItem();
                    item.Uploading = true;
                    item.SourcePath = path;
                    item.Target = partner;
                    // The length and the last-write time are taken now, when the file is queued.
                    item.Length = new FileInfo(path).Length;
                    item.ModifiedTime = File.GetLastWriteTime(path);
                    item.Comment = form.Comment;
                    item.FileID = Guid.NewGuid().ToString();
                    item.Status = FileStatus.NewToSend;
                    Files.Add(item);
                    TCLogger.WriteLine(1, "Queued {0} for {1}", path, partner.Name);
                }
                PartnersChanged();
            }
        }

        private void mnuPause_Click(object sender, EventArgs e)
        {
            foreach (FileItem item in SelectedFiles())
                item.Paused = true;
        }

        private void mnuResume_Click(object sender, EventArgs e)
        {
            foreach (FileItem item in SelectedFiles())
                item.Paused = false;
            Protocol.WakeUp();
        }

        private void mnuAbort_Click(object sender, EventArgs e)
        {
            List<FileItem> items = SelectedFiles();
            // The prompt appears only when at least one row is selected.
            if (items.Count == 0 || MessageBox.Show(Translator.TranslateFormat("MSG_ABORTFILES", items.Count),
                Translator.Translate("MSG_ABORTFILESTITLE"), MessageBoxButtons.YesNo) != DialogResult.Yes)
                return;
            foreach (FileItem item in items)
            {
                item.DeletedStatus = item.Status;
                item.Status = FileStatus.Aborted;
                // Downloads also lose their buffer and temp file and restart loading; uploads only
                // change status.
                if (!item.Uploading)
                {
                    item.CloseBuffer();
                    item.DeleteTempFile();
                    item.RestartLoading();
                }
            }
            lastAbortedFiles = items;
            SaveLists();
        }

        private void mnuUndoAbort_Click(object sender, EventArgs e)
        {
            // Puts back the status each item had before the abort; with an empty list this only
            // saves and wakes the protocol.
            foreach (FileItem item in lastAbortedFiles)
                item.Status = item.DeletedStatus;
            lastAbortedFiles = new List<FileItem>();
            PartnersChanged();
        }

        private void mnuQuickView_Click(object sender, EventArgs e)
        {
            foreach (FileItem item in SelectedFiles())
            {
                // Quick view is offered only for incoming files; each selected upload shows its
                // own message.
                if (item.Uploading)
                    MessageBox.Show(Translator.Translate("MSG_QUICKVIEWNOTPOSSIBLE"));
                else
                    item.QuickView();
            }
        }

        #endregion
    }
}
