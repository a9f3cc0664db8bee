/*
 * Dialog that collects the files and the comment to send to one partner. btnChangeFiles_Click
 * replaces FileNames and the list from a multi-select file dialog, and OK stays disabled until at
 * least one file is chosen.
 */
using System;
using System.Windows.Forms;

namespace TurboCharger
{
    /// <summary>
    /// Picks the files and the comment that are sent to one partner.
    /// </summary>
    public class SendFileForm : Form
    {
        private Label lblFiles;
        private ListBox lstFiles;
        private Button btnChangeFiles;
        private Label lblComment;
        private TextBox txtComment;
        private Button btnOK;
        private Button btnCancel;

        /// <summary>
        /// Starts as an empty array, so reading it before any choice yields no files.
        /// </summary>
        public string[] FileNames = new string[0];

        public string Comment
        {
            get { return txtComment.Text; }
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lblFiles = new Label();
            this.lstFiles = new ListBox();
            this.btnChangeFiles = new Button();
            this.lblComment = new Label();
            this.txtComment = new TextBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // lblFiles
            // 
            this.lblFiles.AutoSize = true;
            this.lblFiles.Location = new System.Drawing.Point(9, 9);
            this.lblFiles.Name = "lblFiles";
            this.lblFiles.Text = "LBL_FILES";
            // 
            // lstFiles
            // 
            this.lstFiles.Location = new System.Drawing.Point(12, 27);
            this.lstFiles.Name = "lstFiles";
            this.lstFiles.Size = new System.Drawing.Size(290, 95);
            // 
            // btnChangeFiles
            // 
            this.btnChangeFiles.Location = new System.Drawing.Point(308, 27);
            this.btnChangeFiles.Name = "btnChangeFiles";
            this.btnChangeFiles.Size = new System.Drawing.Size(110, 25);
            this.btnChangeFiles.Text = "LBL_CHANGEFILES";
            this.btnChangeFiles.Click += new EventHandler(this.btnChangeFiles_Click);
            // 
            // lblComment
            // 
            this.lblComment.AutoSize = true;
            this.lblComment.Location = new System.Drawing.Point(9, 130);
            this.lblComment.Name = "lblComment";
            this.lblComment.Text = "LBL_COMMENT";
            // 
            // txtComment
            // 
            this.txtComment.Location = new System.Drawing.Point(12, 148);
            this.txtComment.Multiline = true;
            this.txtComment.Name = "txtComment";
            this.txtComment.Size = new System.Drawing.Size(406, 60);
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Enabled = false;
            this.btnOK.Location = new System.Drawing.Point(246, 218);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(80, 30);
            this.btnOK.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(338, 218);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 30);
            this.btnCancel.Text = "LBL_CANCEL";
            // 
            // SendFileForm
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(430, 260);
            this.Controls.Add(this.lblFiles);
            this.Controls.Add(this.lstFiles);
            this.Controls.Add(this.btnChangeFiles);
            this.Controls.Add(this.lblComment);
            this.Controls.Add(this.txtComment);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SendFileForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        public SendFileForm(Partner partner)
        {
            InitializeComponent();
            Translator.Translate(this);
            // Set after Translator.Translate(this), so the title that carries the partner's name
            // is the one that remains.
            this.Text = Translator.TranslateFormat("LBL_SENDFILESTO", partner.Name);
        }

        private void btnChangeFiles_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Multiselect = true;
                // Cancelling the file dialog keeps the earlier selection.
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                // Each confirmed choice replaces the whole earlier selection rather than adding to
                // it.
                FileNames = dialog.FileNames;
                lstFiles.Items.Clear();
                lstFiles.Items.AddRange(FileNames);
                btnOK.Enabled = FileNames.Length > 0;
            }
        }
    }
}
