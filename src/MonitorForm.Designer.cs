namespace TurboCharger
{
    partial class MonitorForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            try
            {
                base.Dispose(disposing);
            }
            catch
            {
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MonitorForm));
            this.txtLog = new System.Windows.Forms.TextBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnStartLog = new System.Windows.Forms.ToolStripButton();
            this.btnPauseLog = new System.Windows.Forms.ToolStripButton();
            this.btnClearLog = new System.Windows.Forms.ToolStripButton();
            this.lstDebugLevel = new System.Windows.Forms.ToolStripComboBox();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtLog
            // 
            this.txtLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLog.Location = new System.Drawing.Point(0, 25);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtLog.Size = new System.Drawing.Size(452, 338);
            this.txtLog.TabIndex = 0;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnStartLog,
            this.btnPauseLog,
            this.btnClearLog,
            this.lstDebugLevel});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(452, 25);
            this.toolStrip1.TabIndex = 1;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnStartLog
            // 
            this.btnStartLog.Checked = true;
            this.btnStartLog.CheckState = System.Windows.Forms.CheckState.Checked;
            this.btnStartLog.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnStartLog.Image = ((System.Drawing.Image)(resources.GetObject("btnStartLog.Image")));
            this.btnStartLog.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnStartLog.Name = "btnStartLog";
            this.btnStartLog.Size = new System.Drawing.Size(23, 22);
            this.btnStartLog.Text = "toolStripButton1";
            this.btnStartLog.ToolTipText = "Start logging";
            this.btnStartLog.Click += new System.EventHandler(this.btnStartLog_Click);
            // 
            // btnPauseLog
            // 
            this.btnPauseLog.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnPauseLog.Image = ((System.Drawing.Image)(resources.GetObject("btnPauseLog.Image")));
            this.btnPauseLog.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPauseLog.Name = "btnPauseLog";
            this.btnPauseLog.Size = new System.Drawing.Size(23, 22);
            this.btnPauseLog.Text = "toolStripButton2";
            this.btnPauseLog.ToolTipText = "Pause logging";
            this.btnPauseLog.Click += new System.EventHandler(this.btnPauseLog_Click);
            // 
            // btnClearLog
            // 
            this.btnClearLog.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnClearLog.Image = ((System.Drawing.Image)(resources.GetObject("btnClearLog.Image")));
            this.btnClearLog.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClearLog.Name = "btnClearLog";
            this.btnClearLog.Size = new System.Drawing.Size(23, 22);
            this.btnClearLog.Text = "Clear the log";
            this.btnClearLog.Click += new System.EventHandler(this.btnClearLog_Click);
            // 
            // lstDebugLevel
            // 
            this.lstDebugLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.lstDebugLevel.Items.AddRange(new object[] {
            "0 - No log file",
            "1 - User actions and errors",
            "2 - Major event",
            "3 - All events"});
            this.lstDebugLevel.Name = "lstDebugLevel";
            this.lstDebugLevel.Size = new System.Drawing.Size(121, 25);
            this.lstDebugLevel.ToolTipText = "Set the monitored log level";
            // 
            // MonitorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(452, 363);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.txtLog);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "MonitorForm";
            this.Text = "TC Monitor";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MonitorForm_FormClosing);
            this.Load += new System.EventHandler(this.MonitorForm_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnStartLog;
        private System.Windows.Forms.ToolStripButton btnPauseLog;
        private System.Windows.Forms.ToolStripButton btnClearLog;
        private System.Windows.Forms.ToolStripComboBox lstDebugLevel;
        private System.Windows.Forms.TextBox txtLog;
    }
}
