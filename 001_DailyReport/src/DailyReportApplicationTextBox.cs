/*
 * A bordered, multiline text box with no scroll bars; MainForm uses it to edit each field's text.
 */
using System.Windows.Forms;

namespace DailyReportApplication
{
    public class DailyReportApplicationTextBox : TextBox
    {
        public DailyReportApplicationTextBox()
        {
            this.BorderStyle = BorderStyle.FixedSingle;
            this.Multiline = true;
            this.ScrollBars = ScrollBars.None;
        }
    }
}
