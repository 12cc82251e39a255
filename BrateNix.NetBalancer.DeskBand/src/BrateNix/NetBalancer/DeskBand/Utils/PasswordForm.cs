using System;
using System.Windows.Forms;

namespace BrateNix.NetBalancer.DeskBand.Utils
{
    /// <summary>
    /// Asks for the password and hands it to the check; the window stays open while the check refuses it.
    /// </summary>
    public class PasswordForm : Form
    {
        private readonly TextBox password = new TextBox { UseSystemPasswordChar = true, Dock = DockStyle.Top };
        private readonly Label refused = new Label { Dock = DockStyle.Top };

        public PasswordForm(Func<string, bool> check)
        {
            Text = LocalizatorBand.Tr("Password", 0);
            var ok = new Button { Text = LocalizatorBand.Tr("OK", 0), Dock = DockStyle.Bottom };
            ok.Click += (sender, args) =>
            {
                if (check(password.Text)) Close();
                else refused.Text = LocalizatorBand.Tr("The password is incorrect.", 0);
            };
            AcceptButton = ok;
            ClientSize = new System.Drawing.Size(240, 80);
            Controls.AddRange(new Control[] { ok, refused, password });
        }
    }
}
