/*
 * A settings dialog whose controls mirror the static TCSettings values. SetConfig copies
 * TCSettings into the controls, filling in defaults where values are null, and should run before
 * the form is shown. btnOK_Click checks the input and closes the form with DialogResult.OK.
 * GetConfig then writes the controls back into TCSettings, clamping numbers to fixed ranges, and
 * applies the autostart choice. The CheckedChanged handlers keep dependent inputs enabled or
 * visible to match their radio buttons and check boxes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace TurboCharger
{
	public class SettingsForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton optPassive;
		private System.Windows.Forms.RadioButton optActiveIP;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button btnOK;
		/// <summary>
		/// Closes the form through its DialogResult.Cancel property without any Click handler, so
		/// GetConfig is not reached from this button.
		/// </summary>
		private System.Windows.Forms.Button button4;
		/// <summary>
		/// Holds the IP and port inputs; optActiveIP_CheckedChanged enables it only while
		/// optActiveIP is checked.
		/// </summary>
		private System.Windows.Forms.Panel pnlIP;
		private System.Windows.Forms.MaskedTextBox txtPort;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtIP;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button btnSetReceivedFolder;
        private System.Windows.Forms.TextBox txtReceivedFolder;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Button btnSetTempFolder;
        private System.Windows.Forms.TextBox txtTempFolder;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.MaskedTextBox txtFastPackets;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.MaskedTextBox txtPacketSize;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.ComboBox cmbDebugLevel;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.CheckBox chkAutoStart;
		private System.Windows.Forms.CheckBox chkDisplayPopups;
		private System.Windows.Forms.CheckBox chkRecommendationWarning;
		private System.Windows.Forms.ComboBox cmbUploadLimit;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.CheckBox chkCheckUpdate;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.ComboBox cmbLanguage;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.MaskedTextBox txtWriteBuffer;
		private System.Windows.Forms.CheckBox chkWriteBuffer;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label lblBandwidthKB;
		private System.Windows.Forms.MaskedTextBox txtBandwidthLimit;
		private System.Windows.Forms.RadioButton optSetBandwidthLimit;
		private System.Windows.Forms.RadioButton optNoBandwidthLimit;
		private System.Windows.Forms.CheckBox chkUpdateMyIP;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// The null check is needed because InitializeComponent never assigns components.
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsForm));
			this.label1 = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.pnlIP = new System.Windows.Forms.Panel();
			this.txtIP = new System.Windows.Forms.TextBox();
			this.txtPort = new System.Windows.Forms.MaskedTextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.optPassive = new System.Windows.Forms.RadioButton();
			this.optActiveIP = new System.Windows.Forms.RadioButton();
			this.label3 = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.button4 = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnSetReceivedFolder = new System.Windows.Forms.Button();
			this.txtReceivedFolder = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.btnSetTempFolder = new System.Windows.Forms.Button();
			this.txtTempFolder = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.label13 = new System.Windows.Forms.Label();
			this.txtWriteBuffer = new System.Windows.Forms.MaskedTextBox();
			this.chkWriteBuffer = new System.Windows.Forms.CheckBox();
			this.chkCheckUpdate = new System.Windows.Forms.CheckBox();
			this.cmbUploadLimit = new System.Windows.Forms.ComboBox();
			this.label11 = new System.Windows.Forms.Label();
			this.chkRecommendationWarning = new System.Windows.Forms.CheckBox();
			this.chkDisplayPopups = new System.Windows.Forms.CheckBox();
			this.chkAutoStart = new System.Windows.Forms.CheckBox();
			this.cmbDebugLevel = new System.Windows.Forms.ComboBox();
			this.label10 = new System.Windows.Forms.Label();
			this.txtFastPackets = new System.Windows.Forms.MaskedTextBox();
			this.label9 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.txtPacketSize = new System.Windows.Forms.MaskedTextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.label12 = new System.Windows.Forms.Label();
			this.cmbLanguage = new System.Windows.Forms.ComboBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.lblBandwidthKB = new System.Windows.Forms.Label();
			this.txtBandwidthLimit = new System.Windows.Forms.MaskedTextBox();
			this.optSetBandwidthLimit = new System.Windows.Forms.RadioButton();
			this.optNoBandwidthLimit = new System.Windows.Forms.RadioButton();
			this.chkUpdateMyIP = new System.Windows.Forms.CheckBox();
			this.groupBox1.SuspendLayout();
			this.pnlIP.SuspendLayout();
			this.panel1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(10, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(63, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "LBL_NAME";
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point(71, 12);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(121, 20);
			this.txtName.TabIndex = 1;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.pnlIP);
			this.groupBox1.Controls.Add(this.optPassive);
			this.groupBox1.Controls.Add(this.optActiveIP);
			this.groupBox1.Location = new System.Drawing.Point(8, 44);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(222, 117);
			this.groupBox1.TabIndex = 2;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "LBL_CONNECTION";
			// 
			// pnlIP
			// 
			this.pnlIP.Controls.Add(this.txtIP);
			this.pnlIP.Controls.Add(this.txtPort);
			this.pnlIP.Controls.Add(this.label6);
			this.pnlIP.Controls.Add(this.label2);
			this.pnlIP.Location = new System.Drawing.Point(14, 40);
			this.pnlIP.Name = "pnlIP";
			this.pnlIP.Size = new System.Drawing.Size(202, 48);
			this.pnlIP.TabIndex = 4;
			// 
			// txtIP
			// 
			this.txtIP.Location = new System.Drawing.Point(108, 0);
			this.txtIP.Name = "txtIP";
			this.txtIP.Size = new System.Drawing.Size(91, 20);
			this.txtIP.TabIndex = 3;
			// 
			// txtPort
			// 
			this.txtPort.Location = new System.Drawing.Point(108, 25);
			this.txtPort.Mask = "00000";
			this.txtPort.Name = "txtPort";
			this.txtPort.Size = new System.Drawing.Size(57, 20);
			this.txtPort.TabIndex = 4;
			this.txtPort.ValidatingType = typeof(int);
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(73, 25);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(62, 13);
			this.label6.TabIndex = 6;
			this.label6.Text = "LBL_PORT";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(4, 3);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(94, 13);
			this.label2.TabIndex = 4;
			this.label2.Text = "LBL_IPADDRESS";
			// 
			// optPassive
			// 
			this.optPassive.AutoSize = true;
			this.optPassive.Location = new System.Drawing.Point(13, 94);
			this.optPassive.Name = "optPassive";
			this.optPassive.Size = new System.Drawing.Size(105, 17);
			this.optPassive.TabIndex = 5;
			this.optPassive.Text = "LBL_PASSIVEIP";
			this.optPassive.UseVisualStyleBackColor = true;
			this.optPassive.CheckedChanged += new System.EventHandler(this.optPassive_CheckedChanged);
			// 
			// optActiveIP
			// 
			this.optActiveIP.AutoSize = true;
			this.optActiveIP.Checked = true;
			this.optActiveIP.Location = new System.Drawing.Point(13, 17);
			this.optActiveIP.Name = "optActiveIP";
			this.optActiveIP.Size = new System.Drawing.Size(98, 17);
			this.optActiveIP.TabIndex = 2;
			this.optActiveIP.TabStop = true;
			this.optActiveIP.Text = "LBL_ACTIVEIP";
			this.optActiveIP.UseVisualStyleBackColor = true;
			this.optActiveIP.CheckedChanged += new System.EventHandler(this.optActiveIP_CheckedChanged);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(9, 164);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(419, 26);
			this.label3.TabIndex = 3;
			this.label3.Text = "LBL_NOTEPORTFORWARDING";
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(40, 430);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(80, 43);
			this.btnOK.TabIndex = 17;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// button4
			// 
			this.button4.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button4.Location = new System.Drawing.Point(298, 430);
			this.button4.Name = "button4";
			this.button4.Size = new System.Drawing.Size(86, 43);
			this.button4.TabIndex = 18;
			this.button4.Text = "LBL_CANCEL";
			this.button4.UseVisualStyleBackColor = true;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.btnSetReceivedFolder);
			this.panel1.Controls.Add(this.txtReceivedFolder);
			this.panel1.Controls.Add(this.label5);
			this.panel1.Controls.Add(this.btnSetTempFolder);
			this.panel1.Controls.Add(this.txtTempFolder);
			this.panel1.Controls.Add(this.label4);
			this.panel1.Location = new System.Drawing.Point(236, 44);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(223, 98);
			this.panel1.TabIndex = 12;
			// 
			// btnSetReceivedFolder
			// 
			this.btnSetReceivedFolder.Location = new System.Drawing.Point(188, 66);
			this.btnSetReceivedFolder.Name = "btnSetReceivedFolder";
			this.btnSetReceivedFolder.Size = new System.Drawing.Size(22, 19);
			this.btnSetReceivedFolder.TabIndex = 9;
			this.btnSetReceivedFolder.Text = "...";
			this.btnSetReceivedFolder.UseVisualStyleBackColor = true;
			this.btnSetReceivedFolder.Click += new System.EventHandler(this.btnSetReceivedFolder_Click);
			// 
			// txtReceivedFolder
			// 
			this.txtReceivedFolder.Location = new System.Drawing.Point(4, 65);
			this.txtReceivedFolder.Name = "txtReceivedFolder";
			this.txtReceivedFolder.Size = new System.Drawing.Size(188, 20);
			this.txtReceivedFolder.TabIndex = 8;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(0, 49);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(129, 13);
			this.label5.TabIndex = 13;
			this.label5.Text = "LBL_RECEIVEDFOLDER";
			// 
			// btnSetTempFolder
			// 
			this.btnSetTempFolder.Location = new System.Drawing.Point(188, 20);
			this.btnSetTempFolder.Name = "btnSetTempFolder";
			this.btnSetTempFolder.Size = new System.Drawing.Size(23, 19);
			this.btnSetTempFolder.TabIndex = 7;
			this.btnSetTempFolder.Text = "...";
			this.btnSetTempFolder.UseVisualStyleBackColor = true;
			this.btnSetTempFolder.Click += new System.EventHandler(this.btnSetTempFolder_Click);
			// 
			// txtTempFolder
			// 
			this.txtTempFolder.Location = new System.Drawing.Point(3, 20);
			this.txtTempFolder.Name = "txtTempFolder";
			this.txtTempFolder.Size = new System.Drawing.Size(189, 20);
			this.txtTempFolder.TabIndex = 6;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(0, 6);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(105, 13);
			this.label4.TabIndex = 10;
			this.label4.Text = "LBL_TEMPFOLDER";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.label13);
			this.groupBox2.Controls.Add(this.txtWriteBuffer);
			this.groupBox2.Controls.Add(this.chkWriteBuffer);
			this.groupBox2.Controls.Add(this.chkCheckUpdate);
			this.groupBox2.Controls.Add(this.cmbUploadLimit);
			this.groupBox2.Controls.Add(this.label11);
			this.groupBox2.Controls.Add(this.chkRecommendationWarning);
			this.groupBox2.Controls.Add(this.chkDisplayPopups);
			this.groupBox2.Controls.Add(this.chkAutoStart);
			this.groupBox2.Controls.Add(this.cmbDebugLevel);
			this.groupBox2.Controls.Add(this.label10);
			this.groupBox2.Controls.Add(this.txtFastPackets);
			this.groupBox2.Controls.Add(this.label9);
			this.groupBox2.Controls.Add(this.label8);
			this.groupBox2.Controls.Add(this.txtPacketSize);
			this.groupBox2.Controls.Add(this.label7);
			this.groupBox2.Location = new System.Drawing.Point(11, 185);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(438, 157);
			this.groupBox2.TabIndex = 13;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "LBL_ADVANCEDSETTINGS";
			// 
			// label13
			// 
			this.label13.AutoSize = true;
			this.label13.Location = new System.Drawing.Point(154, 124);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(19, 13);
			this.label13.TabIndex = 20;
			this.label13.Text = "kb";
			// 
			// txtWriteBuffer
			// 
			this.txtWriteBuffer.Location = new System.Drawing.Point(103, 121);
			this.txtWriteBuffer.Mask = "00000";
			this.txtWriteBuffer.Name = "txtWriteBuffer";
			this.txtWriteBuffer.Size = new System.Drawing.Size(43, 20);
			this.txtWriteBuffer.TabIndex = 19;
			this.txtWriteBuffer.ValidatingType = typeof(int);
			// 
			// chkWriteBuffer
			// 
			this.chkWriteBuffer.AutoSize = true;
			this.chkWriteBuffer.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.chkWriteBuffer.Location = new System.Drawing.Point(11, 123);
			this.chkWriteBuffer.Name = "chkWriteBuffer";
			this.chkWriteBuffer.Size = new System.Drawing.Size(82, 17);
			this.chkWriteBuffer.TabIndex = 18;
			this.chkWriteBuffer.Text = "Write Buffer";
			this.chkWriteBuffer.UseVisualStyleBackColor = true;
			this.chkWriteBuffer.CheckedChanged += new System.EventHandler(this.chkWriteBuffer_CheckedChanged);
			// 
			// chkCheckUpdate
			// 
			this.chkCheckUpdate.AutoSize = true;
			this.chkCheckUpdate.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.chkCheckUpdate.Location = new System.Drawing.Point(210, 104);
			this.chkCheckUpdate.Name = "chkCheckUpdate";
			this.chkCheckUpdate.Size = new System.Drawing.Size(135, 17);
			this.chkCheckUpdate.TabIndex = 17;
			this.chkCheckUpdate.Text = "LBL_CHECKVERSION";
			this.chkCheckUpdate.UseVisualStyleBackColor = true;
			// 
			// cmbUploadLimit
			// 
			this.cmbUploadLimit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbUploadLimit.FormattingEnabled = true;
			this.cmbUploadLimit.Items.AddRange(new object[] {
            "",
            "8 KByte/sec",
            "16 KB/s",
            "20 KB/s",
            "32 KB/s",
            "48 KB/s",
            "64 KB/s",
            "80 KB/s",
            "120 KB/s"});
			this.cmbUploadLimit.Location = new System.Drawing.Point(98, 16);
			this.cmbUploadLimit.Name = "cmbUploadLimit";
			this.cmbUploadLimit.Size = new System.Drawing.Size(83, 21);
			this.cmbUploadLimit.TabIndex = 10;
			this.cmbUploadLimit.SelectedIndexChanged += new System.EventHandler(this.cmbUploadLimit_SelectedIndexChanged);
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new System.Drawing.Point(8, 19);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(112, 13);
			this.label11.TabIndex = 10;
			this.label11.Text = "LBL_UPLOADSPEED";
			// 
			// chkRecommendationWarning
			// 
			this.chkRecommendationWarning.AutoSize = true;
			this.chkRecommendationWarning.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.chkRecommendationWarning.Location = new System.Drawing.Point(210, 75);
			this.chkRecommendationWarning.Name = "chkRecommendationWarning";
			this.chkRecommendationWarning.Size = new System.Drawing.Size(175, 17);
			this.chkRecommendationWarning.TabIndex = 16;
			this.chkRecommendationWarning.Text = "LBL_RECOMMENDWARNING";
			this.chkRecommendationWarning.UseVisualStyleBackColor = true;
			// 
			// chkDisplayPopups
			// 
			this.chkDisplayPopups.AutoSize = true;
			this.chkDisplayPopups.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.chkDisplayPopups.Location = new System.Drawing.Point(304, 48);
			this.chkDisplayPopups.Name = "chkDisplayPopups";
			this.chkDisplayPopups.Size = new System.Drawing.Size(140, 17);
			this.chkDisplayPopups.TabIndex = 14;
			this.chkDisplayPopups.Text = "LBL_DISPLAYPOPUPS";
			this.chkDisplayPopups.UseVisualStyleBackColor = true;
			// 
			// chkAutoStart
			// 
			this.chkAutoStart.AutoSize = true;
			this.chkAutoStart.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.chkAutoStart.Location = new System.Drawing.Point(210, 48);
			this.chkAutoStart.Name = "chkAutoStart";
			this.chkAutoStart.Size = new System.Drawing.Size(71, 17);
			this.chkAutoStart.TabIndex = 13;
			this.chkAutoStart.Text = "Autostart:";
			this.chkAutoStart.UseVisualStyleBackColor = true;
			// 
			// cmbDebugLevel
			// 
			this.cmbDebugLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbDebugLevel.FormattingEnabled = true;
			this.cmbDebugLevel.Items.AddRange(new object[] {
            "0 - No log file",
            "1 - User actions and errors",
            "2 - Major event",
            "3 - All events"});
			this.cmbDebugLevel.Location = new System.Drawing.Point(280, 16);
			this.cmbDebugLevel.Name = "cmbDebugLevel";
			this.cmbDebugLevel.Size = new System.Drawing.Size(137, 21);
			this.cmbDebugLevel.TabIndex = 11;
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(209, 17);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(103, 13);
			this.label10.TabIndex = 5;
			this.label10.Text = "LBL_DEBUGLEVEL";
			// 
			// txtFastPackets
			// 
			this.txtFastPackets.Location = new System.Drawing.Point(98, 71);
			this.txtFastPackets.Mask = "00";
			this.txtFastPackets.Name = "txtFastPackets";
			this.txtFastPackets.Size = new System.Drawing.Size(30, 20);
			this.txtFastPackets.TabIndex = 15;
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(7, 71);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(108, 13);
			this.label9.TabIndex = 3;
			this.label9.Text = "LBL_FASTPACKETS";
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(143, 45);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(27, 13);
			this.label8.TabIndex = 2;
			this.label8.Text = "byte";
			// 
			// txtPacketSize
			// 
			this.txtPacketSize.Location = new System.Drawing.Point(97, 43);
			this.txtPacketSize.Mask = "00000";
			this.txtPacketSize.Name = "txtPacketSize";
			this.txtPacketSize.Size = new System.Drawing.Size(43, 20);
			this.txtPacketSize.TabIndex = 12;
			this.txtPacketSize.ValidatingType = typeof(int);
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(7, 45);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(98, 13);
			this.label7.TabIndex = 0;
			this.label7.Text = "LBL_PACKETSIZE";
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Location = new System.Drawing.Point(231, 14);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(91, 13);
			this.label12.TabIndex = 19;
			this.label12.Text = "LBL_LANGUAGE";
			// 
			// cmbLanguage
			// 
			this.cmbLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbLanguage.FormattingEnabled = true;
			this.cmbLanguage.Items.AddRange(new object[] {
            "Hungarian",
            "English"});
			this.cmbLanguage.Location = new System.Drawing.Point(298, 14);
			this.cmbLanguage.Name = "cmbLanguage";
			this.cmbLanguage.Size = new System.Drawing.Size(114, 21);
			this.cmbLanguage.TabIndex = 20;
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.lblBandwidthKB);
			this.groupBox3.Controls.Add(this.txtBandwidthLimit);
			this.groupBox3.Controls.Add(this.optSetBandwidthLimit);
			this.groupBox3.Controls.Add(this.optNoBandwidthLimit);
			this.groupBox3.Location = new System.Drawing.Point(13, 348);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(202, 69);
			this.groupBox3.TabIndex = 21;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Upload Limit";
			// 
			// lblBandwidthKB
			// 
			this.lblBandwidthKB.AutoSize = true;
			this.lblBandwidthKB.Location = new System.Drawing.Point(130, 42);
			this.lblBandwidthKB.Name = "lblBandwidthKB";
			this.lblBandwidthKB.Size = new System.Drawing.Size(43, 13);
			this.lblBandwidthKB.TabIndex = 21;
			this.lblBandwidthKB.Text = "KB/sec";
			// 
			// txtBandwidthLimit
			// 
			this.txtBandwidthLimit.Location = new System.Drawing.Point(86, 39);
			this.txtBandwidthLimit.Mask = "00000";
			this.txtBandwidthLimit.Name = "txtBandwidthLimit";
			this.txtBandwidthLimit.Size = new System.Drawing.Size(43, 20);
			this.txtBandwidthLimit.TabIndex = 20;
			this.txtBandwidthLimit.Text = "0";
			this.txtBandwidthLimit.ValidatingType = typeof(int);
			// 
			// optSetBandwidthLimit
			// 
			this.optSetBandwidthLimit.AutoSize = true;
			this.optSetBandwidthLimit.Location = new System.Drawing.Point(10, 42);
			this.optSetBandwidthLimit.Name = "optSetBandwidthLimit";
			this.optSetBandwidthLimit.Size = new System.Drawing.Size(70, 17);
			this.optSetBandwidthLimit.TabIndex = 1;
			this.optSetBandwidthLimit.TabStop = true;
			this.optSetBandwidthLimit.Text = "Limited to";
			this.optSetBandwidthLimit.UseVisualStyleBackColor = true;
			// 
			// optNoBandwidthLimit
			// 
			this.optNoBandwidthLimit.AutoSize = true;
			this.optNoBandwidthLimit.Location = new System.Drawing.Point(10, 19);
			this.optNoBandwidthLimit.Name = "optNoBandwidthLimit";
			this.optNoBandwidthLimit.Size = new System.Drawing.Size(63, 17);
			this.optNoBandwidthLimit.TabIndex = 0;
			this.optNoBandwidthLimit.TabStop = true;
			this.optNoBandwidthLimit.Text = "No Limit";
			this.optNoBandwidthLimit.UseVisualStyleBackColor = true;
			this.optNoBandwidthLimit.CheckedChanged += new System.EventHandler(this.optNoBandwidthLimit_CheckedChanged);
			// 
			// chkUpdateMyIP
			// 
			this.chkUpdateMyIP.AutoSize = true;
			this.chkUpdateMyIP.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.chkUpdateMyIP.Location = new System.Drawing.Point(249, 367);
			this.chkUpdateMyIP.Name = "chkUpdateMyIP";
			this.chkUpdateMyIP.Size = new System.Drawing.Size(113, 17);
			this.chkUpdateMyIP.TabIndex = 22;
			this.chkUpdateMyIP.Text = "Auto update my IP";
			this.chkUpdateMyIP.UseVisualStyleBackColor = true;
			// 
			// SettingsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(461, 489);
			this.Controls.Add(this.chkUpdateMyIP);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.cmbLanguage);
			this.Controls.Add(this.label12);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.button4);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.txtName);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "SettingsForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "LBL_SETTINGS";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.pnlIP.ResumeLayout(false);
			this.pnlIP.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public SettingsForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Runs after InitializeComponent, since it takes the form with all its controls
			// already created.
			Translator.Translate(this);

			// Matches the 20-character cut applied to the Windows user name in SetConfig.
			txtName.MaxLength=20;
		}

		/// <summary>
		/// In passive mode, IP and Port keep their previous values. Packet size is clamped to
		/// 1000..65000 (70000 becomes 65000), and fast packets to 0..20.
		/// </summary>
		public void GetConfig()
		{
			TCSettings.Name=txtName.Text;

			if(this.optActiveIP.Checked)
			{
				TCSettings.ActiveIP=true;
				TCSettings.IP=txtIP.Text;
				TCSettings.Port=Convert.ToInt32(txtPort.Text);
			}
			else
			{
				TCSettings.ActiveIP=false;
			}
			TCSettings.ReceivedFolder=this.txtReceivedFolder.Text;
			TCSettings.TempFolder=this.txtTempFolder.Text;
			TCSettings.PacketSize=Convert.ToInt32(this.txtPacketSize.Text);
			if(TCSettings.PacketSize>65000)
				TCSettings.PacketSize=65000;
			if(TCSettings.PacketSize<1000)
				TCSettings.PacketSize=1000;
			TCSettings.FastPackets=Convert.ToInt32(this.txtFastPackets.Text);
			if(TCSettings.FastPackets>20)
				TCSettings.FastPackets=20;
			if(TCSettings.FastPackets<0)
				TCSettings.FastPackets=0;

			// Writes back to the combo too, so a form with no selection records level 0.
			if(this.cmbDebugLevel.SelectedIndex<0)
				this.cmbDebugLevel.SelectedIndex=0;
			TCSettings.DebugLevel=this.cmbDebugLevel.SelectedIndex;
			TCSettings.AutoRun=this.chkAutoStart.Checked;
			TCSettings.DisplayPopup=this.chkDisplayPopups.Checked;
			TCSettings.RecommendationWarning=this.chkRecommendationWarning.Checked;
			TCSettings.CheckUpdate=this.chkCheckUpdate.Checked;
			// Stores the upper-cased first two letters of the item, so "Hungarian" becomes "HU"
			// and "English" becomes "EN"; SetConfig matches on the same rule.
			TCSettings.Language=this.cmbLanguage.SelectedItem.ToString().Substring(0,2).ToUpper();
			if(this.chkWriteBuffer.Checked)
			{
				TCSettings.WriteBuffer=Convert.ToInt32(txtWriteBuffer.Text);
				// The buffer is entered in KB. If it holds no more than one packet, it is stored
				// as 0, the same as unchecked; for example 1 KB (1024 bytes) with a 1400-byte
				// packet gives 0.
				if(TCSettings.WriteBuffer*1024<=TCSettings.PacketSize)
					TCSettings.WriteBuffer=0;
			}
			else
			{
				TCSettings.WriteBuffer=0;
			}
			if(optNoBandwidthLimit.Checked)
				TCSettings.BandwidthLimit=0;
			else
			{
				TCSettings.BandwidthLimit=Convert.ToInt32(txtBandwidthLimit.Text);
				if(TCSettings.BandwidthLimit<0)
					TCSettings.BandwidthLimit=0;
			}
			TCSettings.UpdateMyIP=chkUpdateMyIP.Checked;
			TCSettings.ConfigureAutostart(TCSettings.AutoRun);
		}

		/// <summary>
		/// Null Name, ReceivedFolder or TempFolder get defaults: the Windows user name cut to 20
		/// characters, or Received and Temp folders under the application's startup folder.
		/// </summary>
		public void SetConfig()
		{
			if(TCSettings.Name==null)
			{
				string UserName=Environment.UserName;
				if(UserName.Length>20)
					UserName=UserName.Substring(0,20);
				this.txtName.Text=UserName;
			}
			else
				this.txtName.Text=TCSettings.Name;
			if(TCSettings.ActiveIP==true)
			{
				this.optActiveIP.Checked=true;
				this.txtIP.Text=TCSettings.IP.Replace(" ","").Replace(",",".");
			}
			else
			{
				this.optPassive.Checked=true;
				this.txtIP.Text="";
			}
			this.txtPort.Text=TCSettings.Port.ToString();
			if(TCSettings.ReceivedFolder==null)
			{
				this.txtReceivedFolder.Text=Application.StartupPath+"\\Received";
			}
			else
			{
				this.txtReceivedFolder.Text=TCSettings.ReceivedFolder;
			}
			if(TCSettings.TempFolder==null)
			{
				txtTempFolder.Text=Application.StartupPath+"\\Temp";
			}
			else
			{
				txtTempFolder.Text=TCSettings.TempFolder;
			}
			this.txtPacketSize.Text=TCSettings.PacketSize.ToString();
			this.txtFastPackets.Text=TCSettings.FastPackets.ToString();
			this.cmbDebugLevel.SelectedIndex=TCSettings.DebugLevel;
			this.chkAutoStart.Checked=TCSettings.AutoRun;
			this.chkDisplayPopups.Checked=TCSettings.DisplayPopup;
			chkRecommendationWarning.Checked=TCSettings.RecommendationWarning;
			chkCheckUpdate.Checked=TCSettings.CheckUpdate;
			chkUpdateMyIP.Checked=TCSettings.UpdateMyIP;
			
			// Selects the first item whose two-letter prefix equals Language; with no match, the
			// selection is left as it was.
			foreach(object Item in cmbLanguage.Items)
				if(Item.ToString().Substring(0,2).ToUpper()==TCSettings.Language)
				{
					cmbLanguage.SelectedItem=Item;
					break;
				}
			
			
			// A zero or negative buffer means off; the box is still pre-filled with 1024 so that
			// ticking the check box gives a starting value.
			if(TCSettings.WriteBuffer<=0)
			{
				chkWriteBuffer.Checked=false;
				txtWriteBuffer.Text="1024";
			}
			else
			{
				chkWriteBuffer.Checked=true;
				txtWriteBuffer.Text=TCSettings.WriteBuffer.ToString();
			}
			// Neither radio button starts checked, so this always picks one. Changing either one
			// toggles optNoBandwidthLimit and fires its handler, which sets the visibility of the
			// limit box.
			if(TCSettings.BandwidthLimit==0)
				optNoBandwidthLimit.Checked=true;
			else
			{
				optSetBandwidthLimit.Checked=true;
				txtBandwidthLimit.Text=TCSettings.BandwidthLimit.ToString();
			}
		}

		private void optActiveIP_CheckedChanged(object sender, System.EventArgs e)
		{
			this.pnlIP.Enabled=this.optActiveIP.Checked;
		}

		/// <summary>
		/// In a group of two, checking either button changes optActiveIP, so both handlers share
		/// one rule.
		/// </summary>
		private void optPassive_CheckedChanged(object sender, System.EventArgs e)
		{
			optActiveIP_CheckedChanged(sender,e);
		}


		/// <summary>
		/// Each failed check returns before DialogResult is set, so the form stays open. The
		/// name-change prompt appears only when a non-empty name was saved before and the text
		/// differs from it.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			if(this.optActiveIP.Checked && !TCHelper.ValidateIP(txtIP.Text.Replace(" ","")))
			{
				MessageBox.Show("The IP address is not valid");
				return;
			}
			// GetConfig reads these boxes as numbers, and an emptied box is none.
			if(this.optActiveIP.Checked && txtPort.Text=="" || txtPacketSize.Text=="" || txtFastPackets.Text=="" ||
				chkWriteBuffer.Checked && txtWriteBuffer.Text=="" || !optNoBandwidthLimit.Checked && txtBandwidthLimit.Text=="")
			{
				MessageBox.Show("A number is missing");
				return;
			}
			if(TCSettings.Name!=string.Empty && TCSettings.Name!=null && this.txtName.Text!=TCSettings.Name)
			{
				if(MessageBox.Show("Are you sure you want to change the name? All uploads will be aborted and must register again with your partners.","Change name",MessageBoxButtons.YesNo)!=DialogResult.Yes)
					return;
			}
			this.DialogResult=DialogResult.OK;
			Close();
		}

		/// <summary>
		/// Reads the number before the first space ("8 KByte/sec" gives 8). The blank first item
		/// has no space, so it returns early. Example: packet 8000, limit 8 gives 8000/1024/8 =
		/// 0.977, times 1.1 = 1.074; 9/1.074 truncates to 8, minus one gives 7, floored at 0.
		/// </summary>
		private void cmbUploadLimit_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			int Pos=cmbUploadLimit.Text.IndexOf(" ");
			if(Pos<1)
				return;
			double Limit=Convert.ToDouble(cmbUploadLimit.Text.Substring(0,Pos));
			double PacketSize=Convert.ToDouble(txtPacketSize.Text);
			double BPS=PacketSize/1024/Limit;
			BPS=BPS*1.1;
			int FastPackets=(int)(9.0/BPS);
			FastPackets--;
			if(FastPackets<0)
				FastPackets=0;
			txtFastPackets.Text=FastPackets.ToString();
		}

		private void btnSetTempFolder_Click(object sender, System.EventArgs e)
		{
			SelectFolder(txtTempFolder);
		}

		private void btnSetReceivedFolder_Click(object sender, System.EventArgs e)
		{
			SelectFolder(txtReceivedFolder);
		}

		/// <summary>
		/// Opens the browser at the box's current path and changes the text only on OK. The using
		/// block disposes the dialog whichever way it closes.
		/// </summary>
		private void SelectFolder(TextBox folder)
		{
			using(FolderBrowserDialog dialog=new FolderBrowserDialog())
			{
				dialog.SelectedPath=folder.Text;
				if(dialog.ShowDialog(this)==DialogResult.OK)
					folder.Text=dialog.SelectedPath;
			}
		}

		private void chkWriteBuffer_CheckedChanged(object sender, System.EventArgs e)
		{
			txtWriteBuffer.Enabled=chkWriteBuffer.Checked;
		}

		/// <summary>
		/// Only optNoBandwidthLimit has a handler, but toggling either radio in the group changes
		/// its Checked state, so this covers both.
		/// </summary>
		private void optNoBandwidthLimit_CheckedChanged(object sender, System.EventArgs e)
		{
			txtBandwidthLimit.Visible=optSetBandwidthLimit.Checked;
			lblBandwidthKB.Visible=optSetBandwidthLimit.Checked;
		}

	}
}
