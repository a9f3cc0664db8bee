/*
 * Shows a dialog that collects a partner's address, port and passive flag, for adding a partner
 * or, after EditPartner prefills it, for editing one. The Add/OK button checks the port, then the
 * address, and only then sets DialogResult to OK and closes. IP and Passive are assigned before
 * these checks, so they can hold rejected input while the dialog stays open.
 */
using System;
using System.Windows.Forms;

namespace TurboCharger
{
    public partial class AddPartnerForm : Form
    {
        public int Port;
        public string IP;
        public bool Passive;

        public AddPartnerForm()
        {
            InitializeComponent();
            // Translation runs after InitializeComponent so that the controls it translates
            // already exist.
            Translator.Translate(this);
        }

        public void EditPartner(Partner partner)
        {
            this.Text = "Edit partner " + partner.Name;
            btnOK.Text = "OK";
            chkPassive.Visible = true;
            // The passive box is shown only when editing. Checking it raises CheckedChanged, which
            // hides the address and port boxes.
            chkPassive.Checked = !partner.ActiveIP;
            txtPort.Text = partner.Port.ToString();
            if (!partner.ActiveIP)
            {
                txtIP.Text = "59991";
            }
            else
            {
                txtIP.Text = partner.IP;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            this.IP = txtIP.Text;
            this.Passive = this.chkPassive.Checked;
            try
            {
                // Convert.ToInt32 throws on text that is not an integer. The message box then
                // leaves the dialog open with DialogResult unchanged.
                this.Port = Convert.ToInt32(this.txtPort.Text);
            }
            catch
            {
                MessageBox.Show("The port number is not valid");
                return;
            }
            if (!TCHelper.ValidateIP(this.IP))
            {
                MessageBox.Show("The IP address is not valid");
                return;
            }
            DialogResult = DialogResult.OK;
            this.Close();
        }

        private void txtIP_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter (char 13) in the address box runs the same checks as the button.
            if (e.KeyChar == (char)13) btnOK_Click(sender, e);
        }

        private void chkPassive_CheckedChanged(object sender, EventArgs e)
        {
            txtIP.Visible = !this.chkPassive.Checked;
            txtPort.Visible = !this.chkPassive.Checked;
        }
    }
}
