/*
 * Takes an authorization code and activates it. While Activate runs, this form is the licence
 * manager's view, so AuthorizeStandalone and Checkout report into the status label and ask their
 * questions in a box owned by this form. The previous view and suppression flag are restored
 * whatever happens.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace VelbeDor.Licensing.UI
{
    /// <summary>
    /// Activation dialog: Activate sends the code to the licence service through
    /// LicenseManager.AuthorizeStandalone, then checks out the module(s). It closes with OK when
    /// both succeed, and otherwise shows why and stays open.
    /// </summary>
    public class LicenseActivation : Form, IView
    {
        private readonly string _licFile;
        private readonly string[] _modules;
        private readonly string _version;

        private TextBox txtCode;
        private Label lblStatus;
        private Button btnActivate;
        private Button btnCancel;

        public LicenseActivation(string licFile, string module, string version)
            : this(licFile, new string[] { module }, version)
        {
        }

        public LicenseActivation(string licFile, string[] modules, string version)
        {
            _licFile = licFile;
            _modules = modules;
            _version = version;
            InitializeComponent();
            // The title lists every module, e.g. modules {A, B} and version 2 give "Activate A, B
            // v2".
            this.Text = "Activate " + string.Join(", ", modules) + " v" + version;
        }

        /// <summary>
        /// Fills in the authorization code.
        /// </summary>
        public void Authorize(string code)
        {
            txtCode.Text = code;
        }

        private void btnActivate_Click(object sender, EventArgs e)
        {
            // Messages from the licence manager come to this window while it activates, even when
            // the checkout that opened it has suppressed dialogs.
            var oldView = LicenseManager.view;
            // Saved so the finally block can restore exactly what the caller had set, including a
            // null view.
            var oldSuppressed = LicenseManager.dialogsSuppressed;
            LicenseManager.SetView(this);
            LicenseManager.SetDialogsSuppressed(false);
            bool ok;
            try
            {
                lblStatus.Text = "Activating...";
                // Any stops at the first module that checks out, so later modules are not checked
                // out here. A module that fails shows its error in lblStatus before the next is
                // tried. A refused activation skips the checkouts entirely.
                ok = LicenseManager.AuthorizeStandalone(txtCode.Text.Trim(), _licFile)
                    && _modules.Any(m => LicenseManager.Checkout(m, _version, _licFile));
            }
            finally
            {
                LicenseManager.SetView(oldView);
                LicenseManager.SetDialogsSuppressed(oldSuppressed);
            }
            // On failure the form stays open with the last error already in lblStatus.
            if (ok)
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        public void ShowMessage(string msg)
        {
            lblStatus.ForeColor = SystemColors.ControlText;
            lblStatus.Text = msg;
        }

        public void ShowError(string msg)
        {
            lblStatus.ForeColor = Color.DarkRed;
            lblStatus.Text = msg;
        }

        public bool AskYesNo(string msg)
        {
            // The box is owned by this form, so it opens modal over the dialog.
            return MessageBox.Show(this, msg, this.Text, MessageBoxButtons.YesNo) == DialogResult.Yes;
        }

        private void InitializeComponent()
        {
            var lblCode = new Label { Text = "Authorization code:", Location = new Point(12, 16), Size = new Size(120, 20) };
            this.txtCode = new TextBox { Location = new Point(136, 13), Size = new Size(312, 20) };
            this.lblStatus = new Label { Location = new Point(12, 44), Size = new Size(436, 60) };
            this.btnActivate = new Button { Text = "Activate", Location = new Point(244, 112), Size = new Size(98, 28) };
            this.btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(350, 112), Size = new Size(98, 28) };
            this.btnActivate.Click += new EventHandler(this.btnActivate_Click);
            this.Controls.AddRange(new Control[] { lblCode, this.txtCode, this.lblStatus, this.btnActivate, this.btnCancel });
            this.AcceptButton = this.btnActivate;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(460, 152);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
        }
    }
}
