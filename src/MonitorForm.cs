/*
 * Shows log messages in a window and filters them by the start/pause buttons and the chosen level.
 * TCLogger holds this form in MonitoringForm and calls AppendLog. Closing the form clears that
 * reference.
 */
using System;
using System.Windows.Forms;

namespace TurboCharger
{
    public partial class MonitorForm : Form
    {
        public MonitorForm()
        {
            InitializeComponent();
            // The last item is selected, so every level from 0 to 3 passes the filter.
            lstDebugLevel.SelectedIndex = lstDebugLevel.Items.Count - 1;
        }

        private void MonitorForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            TCLogger.MonitoringForm = null;
        }

        private void btnStartLog_Click(object sender, EventArgs e)
        {
            btnStartLog.Checked = true;
            btnPauseLog.Checked = false;
        }

        private void btnPauseLog_Click(object sender, EventArgs e)
        {
            btnStartLog.Checked = false;
            btnPauseLog.Checked = true;
        }

        private void btnClearLog_Click(object sender, EventArgs e)
        {
            txtLog.Text = "";
        }

        public void AppendLog(int traceLevel,string message)
        {
            // The list index is the threshold. For example, index 1 passes messages of level 0 or
            // 1.
            if (btnStartLog.Checked && traceLevel <= lstDebugLevel.SelectedIndex)
            {
                lock (txtLog)
                {
                    // AppendText is used only when the caret is within two characters of the end
                    // of the text. Otherwise the whole Text is reassigned.
                    if (txtLog.SelectionStart >= txtLog.Text.Length - 2)
                    {
                        txtLog.AppendText(message + Environment.NewLine);
                    }
                    else txtLog.Text += message + Environment.NewLine;
                }
            }
        }

        private void MonitorForm_Load(object sender, EventArgs e)
        {

        }
    }
}
