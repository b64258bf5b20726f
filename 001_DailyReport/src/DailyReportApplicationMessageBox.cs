/*
 * A borderless, topmost modal message box with a background image, a centered message label and an
 * OK button. One instance is created on first use and then reused: ShowDialog only swaps the
 * message text, OK hides the form, and the next call shows the same form again.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;

namespace DailyReportApplication
{
    public class DailyReportApplicationMessageBox : Form
    {
        private Label messageLabel;
        private static DailyReportApplicationMessageBox instanceMessageBox;

        private DailyReportApplicationMessageBox()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.TopMost = true;
            
            Image image = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream(GetType().Namespace + ".Resource.messageboxbackground.gif"));
            this.BackgroundImage = image;
            // The form takes the size of the background image, so the label and button positions
            // below are laid out against that image.
            this.Size = image.Size;

            messageLabel = new Label();
            messageLabel.Location = new Point(65, 45);
            messageLabel.Size = new Size(180, 25);
            messageLabel.BackColor = Color.Transparent;
            messageLabel.TextAlign = ContentAlignment.MiddleCenter;
            this.Controls.Add(messageLabel);

            DailyReportApplicationButton okButton = new DailyReportApplicationButton();
            okButton.Text = "OK";
	    	okButton.Tag = "OK";
	    	okButton.Location = new Point(110, 90);
            okButton.Click += new EventHandler(OKButton_Click);
            this.Controls.Add(okButton);
        }

	    public static void ShowDialog(string message)
	    {
            if (instanceMessageBox == null)
            {
                instanceMessageBox = new DailyReportApplicationMessageBox();
            }
            
            instanceMessageBox.messageLabel.Text = message;
            // The form runs its own modal loop, so it works even before Application.Run has
            // started, which is how StartUp uses it.
            instanceMessageBox.ShowDialog();
	    }

        private void OKButton_Click(object sender, EventArgs e)
        {
            // Setting DialogResult ends the modal loop that ShowDialog started.
            this.DialogResult = DialogResult.OK;
            this.Hide();
        }

        protected override void WndProc(ref Message m)
		{
			// A left click on the form surface is resent as a caption click, so Windows drags the
			// borderless window. Clicks on the label or the button go to those controls instead.
			if (m.Msg == DailyReportApplicationUnmanagedMethods.WM_LBUTTONDOWN)
			{
				DailyReportApplicationUnmanagedMethods.SendMessage(Handle, DailyReportApplicationUnmanagedMethods.WM_NCLBUTTONDOWN, DailyReportApplicationUnmanagedMethods.HTCAPTION, 0);
			}
			else
			{
				base.WndProc(ref m);
			}
		}
    }
}
