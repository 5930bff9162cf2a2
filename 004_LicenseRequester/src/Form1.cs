using System.Drawing;
using System.Windows.Forms;

namespace LicenseRequester
{
    /// <summary>
    /// Message window: the text and an OK button.
    /// </summary>
    public class Form1 : Form
    {
        public Form1(string msg)
        {
            var text = new TextBox { Multiline = true, ReadOnly = true, TabStop = false, Text = msg, ScrollBars = ScrollBars.Vertical, Location = new Point(12, 12), Size = new Size(436, 150) };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(350, 172), Size = new Size(98, 28) };
            this.Controls.AddRange(new Control[] { text, ok });
            this.AcceptButton = ok;
            this.CancelButton = ok;
            this.ClientSize = new Size(460, 212);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "License Requester";
        }
    }
}
