/*
 * Shows why a checkout failed and offers three ways out: activating a code in a nested
 * LicenseActivation dialog, pointing the licence manager at a network server through an
 * RLM_LICENSE environment entry, or retrying as is. Each path that may have changed the licence
 * closes with OK, so the caller can try the checkout again. SetExtend and HideNetworkOption adjust
 * the layout before the dialog is shown.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using VelbeDor.LicensingRLM.Service;

namespace VelbeDor.Licensing.UI
{
    /// <summary>
    /// Troubleshooting dialog for a failed checkout: lists each module with its error and the
    /// licence manager's message. Retry closes with OK, Close with Cancel; a successful activation
    /// or a network licence server entered here also closes with OK, so the caller retries.
    /// </summary>
    public class LicenseIssueAdvancedWin : Form
    {
        private readonly string[] _modules;
        private readonly string _version;
        private readonly string _licFile;

        private TextBox txtIssues;
        private Label lblExtend;
        private TextBox txtExtendCode;
        private GroupBox grpNetwork;
        private TextBox txtServer;
        private Button btnUseServer;
        private Button btnActivate;
        private Button btnRetry;
        private Button btnClose;

        public LicenseIssueAdvancedWin(int errorCode, string module, string version, string extra, string licFile)
            : this(new int[] { errorCode }, new string[] { module }, version, extra, licFile)
        {
        }

        /// <summary>
        /// errorCodes may hold several passes over modules; the last pass is shown.
        /// </summary>
        public LicenseIssueAdvancedWin(int[] errorCodes, string[] modules, string version, string extra, string licFile)
        {
            _modules = modules;
            _version = version;
            _licFile = licFile;
            InitializeComponent();

            var sb = new StringBuilder();
            // Only the last modules.Length codes are matched to modules. With 6 codes for 3
            // modules, offset is 3 and codes 3 to 5 are shown. With 2 codes for 3 modules, offset
            // is 0 and the third module reads "not tried".
            int offset = Math.Max(0, errorCodes.Length - modules.Length);
            for (int i = 0; i < modules.Length; i++)
            {
                string code = offset + i < errorCodes.Length ? errorCodes[offset + i].ToString() : "not tried";
                sb.AppendLine(modules[i] + " v" + version + ": error " + code);
            }
            sb.AppendLine();
            // This text comes from the licence manager's most recent call, so the dialog should be
            // built right after the failing checkout.
            sb.AppendLine(LicenseManager.GetLastErrorMessage());
            if (!string.IsNullOrEmpty(extra))
            {
                sb.AppendLine(extra);
            }
            sb.AppendLine("Licence file: " + licFile);
            txtIssues.Text = sb.ToString();
        }

        public void HideNetworkOption()
        {
            grpNetwork.Visible = false;
        }

        /// <summary>
        /// Shows the products an extendable licence (options extension_a,b) can be extended for,
        /// with a field for the extension code that Activate then uses.
        /// </summary>
        public void SetExtend(string options)
        {
            // A FormatException from GetData, for null options or an extension_ value with no
            // products, is not caught here and reaches the caller.
            var data = LicenseClient.GetData(options);
            lblExtend.Text = "This licence can be extended for: " + string.Join(", ", data.Products) + ". Extension code:";
            lblExtend.Visible = true;
            txtExtendCode.Visible = true;
            btnActivate.Text = "Activate extension...";
        }

        private void btnActivate_Click(object sender, EventArgs e)
        {
            var dlg = new LicenseActivation(_licFile, _modules, _version);
            // An entered extension code is prefilled into the activation dialog; otherwise the
            // user types a code there.
            if (txtExtendCode.Text.Trim().Length > 0)
            {
                dlg.Authorize(txtExtendCode.Text.Trim());
            }
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void btnUseServer_Click(object sender, EventArgs e)
        {
            string server = txtServer.Text.Trim();
            // Rejects input with no '@' (index -1) or with '@' first (index 0). "5053@licserver"
            // has it at index 4 and passes.
            if (server.IndexOf('@') <= 0)
            {
                MessageBox.Show(this, "Enter the licence server as port@host, e.g. 5053@licserver.", "Network licence");
                return;
            }
            // Passes RLM_LICENSE=port@host to the licence manager; closing with OK tells the
            // caller to retry with that setting.
            LicenseManager.PutEnvironment("RLM_LICENSE=" + server);
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void InitializeComponent()
        {
            this.txtIssues = new TextBox { Multiline = true, ReadOnly = true, TabStop = false, ScrollBars = ScrollBars.Vertical, Location = new Point(12, 12), Size = new Size(536, 150) };
            this.lblExtend = new Label { Location = new Point(12, 170), Size = new Size(400, 20), Visible = false };
            this.txtExtendCode = new TextBox { Location = new Point(412, 168), Size = new Size(136, 20), Visible = false };
            this.grpNetwork = new GroupBox { Text = "Network licence server (port@host)", Location = new Point(12, 196), Size = new Size(536, 54) };
            this.txtServer = new TextBox { Location = new Point(10, 22), Size = new Size(400, 20) };
            this.btnUseServer = new Button { Text = "Use server", Location = new Point(420, 20), Size = new Size(106, 24) };
            this.btnActivate = new Button { Text = "Activate...", Location = new Point(12, 262), Size = new Size(140, 28) };
            this.btnRetry = new Button { Text = "Retry", DialogResult = DialogResult.OK, Location = new Point(344, 262), Size = new Size(98, 28) };
            this.btnClose = new Button { Text = "Close", DialogResult = DialogResult.Cancel, Location = new Point(450, 262), Size = new Size(98, 28) };
            this.btnUseServer.Click += new EventHandler(this.btnUseServer_Click);
            this.btnActivate.Click += new EventHandler(this.btnActivate_Click);
            this.grpNetwork.Controls.AddRange(new Control[] { this.txtServer, this.btnUseServer });
            this.Controls.AddRange(new Control[] { this.txtIssues, this.lblExtend, this.txtExtendCode, this.grpNetwork, this.btnActivate, this.btnRetry, this.btnClose });
            this.AcceptButton = this.btnRetry;
            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(560, 302);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Licence problem";
        }
    }
}
