/*
 * Each test starts from the shipped report file, changes its text where the case needs it, and
 * lets a job read or drive the main form's controls. The job leaves its results in _seen, and the
 * message boxes leave theirs in _message, for the assertions that run after the window's thread
 * has ended. Controls are found by exact type and caption among the form's direct controls.
 * Clicks, hot keys and the tray double-click are raised by invoking protected members through
 * reflection. StoredData reads the report file directly with XPath, so the tests can compare what
 * the window shows with what is stored.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using DailyReportApplication;
using Xunit;

namespace DailyReport.Tests
{
    // Runs the report window as the program does, through StartUp.Main, on a fresh copy of the
    // shipped report file. A WinForms timer does the job inside the window's message loop and
    // leaves through the tray's Exit; another one answers the application's message box.
    public class ReportWindowTests
    {
        private const int WM_HOTKEY = 0x0312;
        /// <summary>
        /// The report file sits beside the application's assembly, where the shipped copy under
        /// Data is also found.
        /// </summary>
        private static string _directory = Path.GetDirectoryName(typeof(StartUp).Assembly.Location);
        private string _reportFile = Path.Combine(_directory, "DailyReport.xml");
        /// <summary>
        /// Today's weekday name, used as a record Name when reading the report.
        /// </summary>
        private string _today = DateTime.Today.DayOfWeek.ToString();
        private MainForm _form;
        private EventHandler _job;
        private Exception _failure;
        private string _message;
        private string _seen;
        private Thread _windowThread;
        private Thread _clockThread;

        public ReportWindowTests()
        {
            // xUnit makes a new instance for each test, so every test starts from a fresh copy.
            CopyShippedReport();
        }

        [Fact]
        public void Start_ShowsTheVisibleRowsByOrderAndTodaysText()
        {
            // Order is a number (System.Int32): 10 sorts after 5
            ReplaceInReport("<Order>1</Order>", "<Order>10</Order>");
            RunWindow(new EventHandler(ReadTabsAndText));
            // Tab captions joined by spaces, then " | " and the text box content, as
            // ReadTabsAndText builds them.
            Assert.Equal("Tuesday Wednesday Thursday Friday Monday | " + StoredData(_today), _seen);
        }

        [Fact]
        public void Start_WithoutTodaysRow_ShowsTheFirstRow()
        {
            // No row is named after today any more, and the window is expected to show Monday's
            // row instead.
            ReplaceInReport("<Name>" + _today + "</Name>", "<Name>Someday</Name>");
            RunWindow(new EventHandler(ReadTabsAndText));
            Assert.EndsWith("| " + StoredData("Monday"), _seen);
        }

        [Fact]
        public void Start_RefusesBadDataAndASecondInstance()
        {
            // An unclosed root element is not well-formed XML, so the start fails with the crash
            // box, which the message timer answers.
            File.WriteAllText(_reportFile, "<DailyReport>");
            RunWindow(null);
            Assert.Equal("DailyReportApplication Crashed.", _message);

            CopyShippedReport();
            // The refusal box of that second start is answered by the message timer, which is
            // still running.
            RunWindow(new EventHandler(StartAgain));
            Assert.Equal("Application is runing now.", _message);
        }

        [Fact]
        public void Tab_KeepsTheEditAndShowsTheClickedRow_AndExitWritesIt()
        {
            RunWindow(new EventHandler(EditThenClickAnotherTab));
            // After the tab click the text box shows the other day's stored text, while today's
            // edit is read from the file only after the window has closed.
            Assert.Equal(StoredData(OtherDay()), _seen);
            Assert.Equal("Edited today.", StoredData(_today));
        }

        [Fact]
        public void Save_WritesTheTextToTheReportFile()
        {
            RunWindow(new EventHandler(EditThenSave));
            // _seen is read from the file while the window is still open, so it shows that Save
            // itself wrote the text.
            Assert.Equal("Saved today.", _seen);
        }

        [Fact]
        public void Cancel_BringsBackTheStoredText()
        {
            RunWindow(new EventHandler(EditThenCancel));
            Assert.Equal(StoredData(_today), _seen);
        }

        [Fact]
        public void Export_FillsTheTemplateWithTheRows_EachTime()
        {
            // DailyReport.txt is a relative path in the working directory; deleting it first keeps
            // a file left by an earlier run from passing the test.
            File.Delete("DailyReport.txt");
            RunWindow(new EventHandler(ExportEditSaveExport));
            Assert.Null(_message);
            Assert.Contains("Monday:\nExported again.\n", _seen);
            Assert.Contains("Tuesday:\n" + StoredData("Tuesday") + "\n", _seen);
            // The output must hold no "{" at all.
            Assert.DoesNotContain("{", _seen);
        }

        [Fact]
        public void Export_WithAMissingRow_Fails()
        {
            // Renaming Monday leaves the template's Monday entry without a row.
            ReplaceInReport("<Name>Monday</Name>", "<Name>Someday</Name>");
            RunWindow(new EventHandler(ClickExport));
            Assert.Equal("Export failed.", _message);
        }

        [Fact]
        public void Help_ShowsTheHotKeys()
        {
            RunWindow(new EventHandler(ClickHelp));
            Assert.Equal("Show Alt+Ctrl+D, hide Alt+Ctrl+H", _message);
        }

        [Fact]
        public void HotKeysAndTray_HideAndShowTheWindow()
        {
            RunWindow(new EventHandler(PressHotKeysThenDoubleClickTray));
            // Hide, show and hide by hot keys, then the tray double-click shows the window again.
            Assert.Equal("hidden shown hidden shown", _seen);
        }

        [Fact]
        public void Clock_ShowsTheDayAndTime_FromTheWindowsThread()
        {
            RunWindow(new EventHandler(WaitForTheClock));
            Assert.StartsWith(_today + " ", _seen);
            // The label's text must change on the window's own thread.
            Assert.Same(_windowThread, _clockThread);
        }

        [Fact]
        public void XmlHelper_RefusesMissingArgumentsAndANegativeColumn()
        {
            // An empty string is refused like null, while a negative column index gives a plain
            // ArgumentException; the last line checks that valid arguments throw nothing.
            Assert.Equal(typeof(ArgumentNullException), Refusal("", "DailyReport/Items/Item", "DailyReport/Records/Record", 0));
            Assert.Equal(typeof(ArgumentNullException), Refusal(_reportFile, null, "DailyReport/Records/Record", 0));
            Assert.Equal(typeof(ArgumentNullException), Refusal(_reportFile, "DailyReport/Items/Item", "", 0));
            Assert.Equal(typeof(ArgumentException), Refusal(_reportFile, "DailyReport/Items/Item", "DailyReport/Records/Record", -1));
            Assert.Null(Refusal(_reportFile, "DailyReport/Items/Item", "DailyReport/Records/Record", 0));
        }

        /// <summary>
        /// Returns the type of the exception the constructor throws, or null when it throws none.
        /// </summary>
        private static Type Refusal(string fileName, string fieldItem, string fieldInfo, int uniqueColumnIndex)
        {
            try
            {
                new XmlHelper(fileName, fieldItem, fieldInfo, uniqueColumnIndex);
            }
            catch (Exception refusal)
            {
                return refusal.GetType();
            }
            return null;
        }

        private void ReadTabsAndText(object sender, EventArgs e)
        {
            string tabs = "";
            // Only the form's direct controls are walked, in collection order, which the first
            // test expects to follow Order.
            foreach (Control control in _form.Controls)
            {
                if (control is DailyReportApplicationTitleButton)
                    tabs += (tabs.Length > 0 ? " " : "") + control.Text;
            }
            _seen = tabs + " | " + TextBox().Text;
        }

        private void StartAgain(object sender, EventArgs e)
        {
            // Main is entered a second time on the same thread while the first window is still
            // open.
            StartUp.Main();
        }

        private void EditThenClickAnotherTab(object sender, EventArgs e)
        {
            TextBox().Text = "Edited today.";
            Click(Find(typeof(DailyReportApplicationTitleButton), OtherDay()));
            _seen = TextBox().Text;
        }

        private void EditThenSave(object sender, EventArgs e)
        {
            TextBox().Text = "Saved today.";
            Click(Find(typeof(DailyReportApplicationButton), "Save"));
            _seen = StoredData(_today);
        }

        private void EditThenCancel(object sender, EventArgs e)
        {
            TextBox().Text = "Not saved.";
            Click(Find(typeof(DailyReportApplicationButton), "Cancel"));
            _seen = TextBox().Text;
        }

        private void ClickExport(object sender, EventArgs e)
        {
            Click(Find(typeof(DailyReportApplicationButton), "Export"));
        }

        // on Monday's row: the template holds the weekdays only
        private void ExportEditSaveExport(object sender, EventArgs e)
        {
            Click(Find(typeof(DailyReportApplicationTitleButton), "Monday"));
            ClickExport(sender, e);
            TextBox().Text = "Exported again.";
            Click(Find(typeof(DailyReportApplicationButton), "Save"));
            ClickExport(sender, e);
            // Read after the second export, so the file must hold the saved text rather than the
            // first export's.
            _seen = File.ReadAllText("DailyReport.txt");
        }

        private void ClickHelp(object sender, EventArgs e)
        {
            Click(Find(typeof(Label), "Help"));
        }

        private void WaitForTheClock(object sender, EventArgs e)
        {
            Control clock = (Control)typeof(MainForm).GetField("noticeLabel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_form);
            clock.TextChanged += new EventHandler(ClockChanged);
            _windowThread = Thread.CurrentThread;
            // DoEvents keeps the message loop turning for 1.5 s, so the clock can update the label
            // while the job still holds the thread.
            DateTime end = DateTime.Now.AddSeconds(1.5);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            _seen = clock.Text;
        }

        private void ClockChanged(object sender, EventArgs e)
        {
            _clockThread = Thread.CurrentThread;
        }

        private void PressHotKeysThenDoubleClickTray(object sender, EventArgs e)
        {
            // ids as MainForm registers them: 0 ShowHotKey, 1 HideHotKey
            PressHotKey(1);
            _seen = Visibility();
            PressHotKey(0);
            _seen += " " + Visibility();
            PressHotKey(1);
            _seen += " " + Visibility();
            // Invoking the protected OnDoubleClick runs the icon's double-click handling as a
            // user's double-click would.
            typeof(NotifyIcon).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(TrayIcon(), new object[] { EventArgs.Empty });
            _seen += " " + Visibility();
        }

        private string Visibility()
        {
            return _form.Visible ? "shown" : "hidden";
        }

        private void PressHotKey(int id)
        {
            // WParam carries the hot-key id and LParam is zero; the message is handed straight to
            // WndProc rather than posted.
            object[] message = new object[] { Message.Create(_form.Handle, WM_HOTKEY, new IntPtr(id), IntPtr.Zero) };
            typeof(MainForm).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_form, message);
        }

        // each run on a thread of its own, as each start of the program is a process of its own:
        // Mono frees StartUp's named mutex only when the thread that owns it ends
        private void RunWindow(EventHandler job)
        {
            _job = job;
            Thread thread = new Thread(new ThreadStart(RunStartUp));
            // WinForms needs a single-threaded apartment for its windows.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Join waits until Main returns, that is, until the window has closed; a failure
            // caught in the job is rethrown here, on the test's thread.
            thread.Join();
            if (_failure != null)
                throw new Exception("the job failed in the window", _failure);
        }

        private void RunStartUp()
        {
            // Both timers are created on this thread before Main, so they tick inside the message
            // loop that Main runs.
            System.Windows.Forms.Timer jobTimer = new System.Windows.Forms.Timer();
            System.Windows.Forms.Timer messageTimer = new System.Windows.Forms.Timer();
            // Cleared for each run, so a test sees only a message from its own run.
            _message = null;
            jobTimer.Interval = 300;
            jobTimer.Tick += new EventHandler(DoJob);
            messageTimer.Interval = 300;
            messageTimer.Tick += new EventHandler(AnswerMessageBox);
            jobTimer.Start();
            messageTimer.Start();
            StartUp.Main();
            jobTimer.Dispose();
            messageTimer.Dispose();
        }

        private void DoJob(object sender, EventArgs e)
        {
            ((System.Windows.Forms.Timer)sender).Stop();
            // The timer has just been stopped, so the job runs at most once per run; the main form
            // is looked up by its name.
            _form = (MainForm)Application.OpenForms["MainForm"];
            // With no main form open, this returns without the job and without Exit.
            if (_form == null)
                return;
            try
            {
                if (_job != null)
                    _job(sender, e);
            }
            catch (Exception failure)
            {
                // The exception is kept rather than thrown, so the window still exits and
                // RunWindow can rethrow it.
                _failure = failure;
            }
            // Exit closes the window; StartUp then writes the rows back
            ((MenuItem)TrayIcon().ContextMenu.MenuItems[0]).PerformClick();
        }

        private void AnswerMessageBox(object sender, EventArgs e)
        {
            foreach (Form form in Application.OpenForms)
            {
                if (form is DailyReportApplicationMessageBox && form.Visible)
                {
                    // The first control holds the box's text, and the second is the button clicked
                    // to close it.
                    _message = form.Controls[0].Text;
                    Click(form.Controls[1]);
                    return;
                }
            }
        }

        private NotifyIcon TrayIcon()
        {
            return (NotifyIcon)typeof(MainForm).GetField("notifyIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_form);
        }

        private Control TextBox()
        {
            return Find(typeof(DailyReportApplicationTextBox), null);
        }

        private Control Find(Type type, string text)
        {
            foreach (Control control in _form.Controls)
            {
                // The type must match exactly, so subclasses do not count; a null text matches any
                // caption.
                if (control.GetType() == type && (text == null || control.Text == text))
                    return control;
            }
            return null;
        }

        private static void Click(Control control)
        {
            // Invokes the protected OnClick, so Click handlers run without mouse input.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        private string OtherDay()
        {
            // Always a weekday other than today.
            return _today == "Monday" ? "Tuesday" : "Monday";
        }

        private void CopyShippedReport()
        {
            File.Copy(Path.Combine(_directory, Path.Combine("Data", "DailyReport.xml")), _reportFile, true);
        }

        private void ReplaceInReport(string oldText, string newText)
        {
            // Replaces every occurrence as plain text, not as XML.
            File.WriteAllText(_reportFile, File.ReadAllText(_reportFile).Replace(oldText, newText));
        }

        private string StoredData(string name)
        {
            XmlDocument document = new XmlDocument();
            document.Load(_reportFile);
            // Selects the Data of the record with the given Name; a name with no record gives no
            // node.
            return document.SelectSingleNode("DailyReport/Records/Record[Name='" + name + "']/Data").InnerText;
        }
    }
}
