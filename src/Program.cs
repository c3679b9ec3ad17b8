/*
 * Starts the app: a first run saves a password, secret question and answer, then a login loop
 * repeats until the password checks out or is cancelled, and only then does the main window open.
 * Ask and ShowDialog build the modal prompts that MainForm also uses.
 */
using System;
using System.Windows.Forms;

namespace Mem
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Lib lib = new Lib();
            if (lib.IsFirst())
            {
                string pwd = Ask("New password", true);
                // A cancel gives null, which skips every later prompt and ends the program before
                // anything is saved.
                string ques = pwd == null ? null : Ask("Secret question", false);
                string ans = ques == null ? null : Ask(ques, false);
                if (ans == null) return;
                lib.AuthSave(pwd, ques, ans);
            }
            while (true)
            {
                string pwd = Ask("Password", true);
                if (pwd == null) return;
                if (lib.AuthCheck(pwd)) break;
                // Declining recovery, cancelling the answer or getting it wrong all lead back to
                // the password prompt.
                if (MessageBox.Show("Wrong password. Recover it with your secret question?", Lib.AppName, MessageBoxButtons.YesNo) != DialogResult.Yes) continue;
                string ques = lib.GetSecretQues();
                string ans = Ask(ques, false);
                if (ans == null) continue;
                string found = lib.RecoverPwd(ques, ans);
                // RecoverPwd gives an empty string for a wrong answer, as the tests show.
                MessageBox.Show(found == "" ? "Wrong answer." : "Your password: " + found, Lib.AppName);
            }
            Application.Run(new MainForm(lib));
        }

        // Asks one line of text; null when cancelled.
        public static string Ask(string prompt, bool mask)
        {
            TextBox text = new TextBox { Width = 300, UseSystemPasswordChar = mask };
            // OK with an empty box returns an empty string, not null.
            return ShowDialog(prompt, new Label { Text = prompt, AutoSize = true }, text) ? text.Text : null;
        }

        // Shows the controls one under another with OK and Cancel; true on OK.
        public static bool ShowDialog(string title, params Control[] controls)
        {
            Form form = new Form { Text = title, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false, StartPosition = FormStartPosition.CenterScreen };
            FlowLayoutPanel panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(8) };
            // Buttons with a DialogResult close the modal form with that result; AcceptButton and
            // CancelButton map Enter and Escape to them.
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            panel.Controls.AddRange(controls);
            panel.Controls.Add(ok);
            panel.Controls.Add(cancel);
            form.Controls.Add(panel);
            form.AcceptButton = ok;
            form.CancelButton = cancel;
            return form.ShowDialog() == DialogResult.OK;
        }
    }
}
