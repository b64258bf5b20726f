/*
 * The main borderless, topmost window. It shows one title button per visible row of the shared
 * field table, a text box that edits the focused row's Data column, and Export, Save, Cancel and
 * Help controls. The focused row and the focused title button are its shared state, and switching
 * tabs copies the text box into the old row before loading the new one. Hot keys from the base
 * controller show or hide the window. Left clicks minimize, hide or drag it, and a one-second
 * timer refreshes a clock label and the selected tab's image.
 */
using System;
using System.Threading;
using System.Drawing;
using System.Data;
using System.Reflection;
using System.Resources;
using System.ComponentModel;
using System.Windows.Forms;
using System.Timers;
using HotKeyController;

namespace DailyReportApplication {
	public class MainForm : HotKeyController.HotKeyController
	{
        /// <summary>
        /// Pixel width allowed for each character of a title button's text.
        /// </summary>
        private const int fontSpace = 8;
        private const int buttonSpace = 13;
		private System.ComponentModel.IContainer components;
		private NotifyIcon notifyIcon;
		private ContextMenu contextMenu;
		private MenuItem exitMenuItem;
		private DailyReportApplicationTextBox dailyReportApplicationTextBox;
		private DataRow focusedRow;
		private DailyReportApplicationTitleButton focusedTitleButton;
		private Label noticeLabel;
		/// <summary>
		/// Client-area rectangles: the first two are hit areas that WndProc tests for minimize and
		/// hide, and the rest place the controls built in InitializeEnvironment.
		/// </summary>
		private static Rectangle rectangleMin = new Rectangle(466, 1, 10, 10);
		private static Rectangle rectangleClose = new Rectangle(476, 0, 21, 11);
        private static Rectangle rectangleTitleButton = new Rectangle(12, 27, 72, 20);
        private static Rectangle rectangleTextBox = new Rectangle(13, 50, 473, 311);
        private static Rectangle rectangleButton = new Rectangle(13, 364, 71, 22);
        private static Rectangle rectangleHelp = new Rectangle(448, 368, 40, 16);
        private static Rectangle rectangleNotice = new Rectangle(13, 6, 140, 18);

		public MainForm()
		{
            // Order matters here. InitializeEnvironment needs the FieldTable that StartUp sets up,
            // and it creates the text box that InitializeData fills. The notify icon's visibility
            // reads UserTrayBar, which must also be set before construction.
            InitializeComponent();
            InitializeHotKeys();
			InitializeEnvironment();
            InitializeData();
        }

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose( bool disposing )
		{
            if (disposing)
            {
                DisposeHotKey();
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
		}

        // 该方法需要在使用代码编辑器修改当前对象的情况下进行使用。
        // 不要尝试修改此方法中的代码!!!此方法中的代码完全由代码编辑器管理。
        private void InitializeComponent()
        {
	        this.components = new System.ComponentModel.Container();
	        ResourceManager resources = new ResourceManager(typeof(MainForm));
	    	this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
	    	this.contextMenu = new System.Windows.Forms.ContextMenu();
	    	this.exitMenuItem = new System.Windows.Forms.MenuItem();
	    	// 
	    	// notifyIcon
	    	// 
	    	this.notifyIcon.ContextMenu = this.contextMenu;
	    	this.notifyIcon.Text = "Daily Report Service";
	    	this.notifyIcon.Visible = DailyReportApplicationContext.UserTrayBar;
	    	this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
	    	this.notifyIcon.DoubleClick += new System.EventHandler(this.NotifyIcon_DoubleClick);
	    	// 
	    	// contextMenu
	    	// 
	    	this.contextMenu.MenuItems.AddRange(new MenuItem[] {this.exitMenuItem});
	    	// 
	    	// exitMenuItem
	    	// 
	    	this.exitMenuItem.Index = 0;
	    	this.exitMenuItem.Text = "E&xit";
	    	this.exitMenuItem.Click += new System.EventHandler(this.ExitMenuItem_Click);
	    	// 
	    	// MainForm
	    	// 
	    	this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
	    	this.ClientSize = new System.Drawing.Size(497, 399);
	    	this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
	    	this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
	    	this.MaximizeBox = false;
	    	this.MinimizeBox = false;
	    	this.Name = "MainForm";
	    	this.ShowInTaskbar = true;
	    	this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
	    	this.Text = "Daily Report Service";
	    	this.TopMost = true;
	    	this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
	    	this.HotKeyPressed += new HotKeyController.HotKeyPressedEventHandler(this.MainForm_HotKeyPressed);
        }

        private void InitializeHotKeys()
        {
            // Either Add may throw, and one catch covers both: a failure on the first skips the
            // second, and the form still opens after the message.
            try
            {
                HotKeys.Add(new HotKey("ShowHotKey", DailyReportApplicationContext.ShowHotKey, DailyReportApplicationContext.ShowHotKeyModifier));
                HotKeys.Add(new HotKey("HideHotKey", DailyReportApplicationContext.HideHotKey, DailyReportApplicationContext.HideHotKeyModifier));
            }
            catch
            {
	    		DailyReportApplicationMessageBox.ShowDialog("Regist hot key failed.");
            }
        }

        private void MainForm_HotKeyPressed(object sender, HotKeyPressedEventArgs e)
        {
            // Only the key code is compared, not the modifier, so if both hot keys share a key
            // code, Show wins.
            if (e.PressedHotKey.KeyCode == DailyReportApplicationContext.ShowHotKey)
            {
                this.ShowWindow();
            }
            else if (e.PressedHotKey.KeyCode == DailyReportApplicationContext.HideHotKey)
            {
                this.Hide();
            }
        }

        private void DisposeHotKey()
        {
            HotKeys.RemoveAll();
        }

		private void InitializeEnvironment()
		{
			Image image = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream(GetType().Namespace + ".Resource.background.gif"));
			BackgroundImage = image;
			Size = image.Size;

            // Only visible rows are used, sorted by their Order column, and they give the tab
            // sequence.
            DataRow[] rows = DailyReportApplicationContext.FieldTable.Select("Visible = True", "Order ASC");
            DailyReportApplicationTitleButton titleButton;
            int leftMargin = 0;
            string text = "";
            foreach (DataRow row in rows)
            {
                titleButton = new DailyReportApplicationTitleButton();
                titleButton.Location = new Point(rectangleTitleButton.Left + leftMargin, rectangleTitleButton.Top);
                text = (string)row["Name"];
                // Each button is 8 pixels per character wide, and the next one starts one pixel
                // earlier so the borders overlap. For example, names Monday and Tuesday give
                // buttons at x 12 with width 48 and at x 59 with width 56.
                leftMargin += fontSpace * text.Length;
                leftMargin--;
	    		// The row is stored on the button so that TitleButton_Click can switch to it.
	    		titleButton.Tag = row;
                titleButton.Size = new Size(text.Length * fontSpace, rectangleTitleButton.Height);
                titleButton.Text = text;
                titleButton.Click += new EventHandler(TitleButton_Click);
	    		this.Controls.Add(titleButton);
            }
			
	        DailyReportApplicationTextBox dailyReportApplicationTextBox = new DailyReportApplicationTextBox();
			dailyReportApplicationTextBox.Size = rectangleTextBox.Size;
	    	dailyReportApplicationTextBox.Location = new Point(rectangleTextBox.Left, rectangleTextBox.Top);
	    	Controls.Add(dailyReportApplicationTextBox);
	        this.dailyReportApplicationTextBox = dailyReportApplicationTextBox;
            
	        DailyReportApplicationButton dailyReportApplicationButton = new DailyReportApplicationButton();
            dailyReportApplicationButton.Text = "Export";
	    	dailyReportApplicationButton.Tag = "Export";
	    	dailyReportApplicationButton.Location = new Point(rectangleButton.Left, rectangleButton.Top);
            dailyReportApplicationButton.Click += new EventHandler(Button_Click);
            Controls.Add(dailyReportApplicationButton);

	        dailyReportApplicationButton = new DailyReportApplicationButton();
            dailyReportApplicationButton.Text = "Save";
	    	dailyReportApplicationButton.Tag = "Save";
	    	// Buttons are 71 pixels wide from their constructor, so Export, Save and Cancel sit at
	    	// x 13, 97 and 181.
	    	dailyReportApplicationButton.Location = new Point(dailyReportApplicationButton.Size.Width + buttonSpace + rectangleButton.Left, rectangleButton.Top);
            dailyReportApplicationButton.Click += new EventHandler(Button_Click);
            Controls.Add(dailyReportApplicationButton);

	        dailyReportApplicationButton = new DailyReportApplicationButton();
            dailyReportApplicationButton.Text = "Cancel";
	    	dailyReportApplicationButton.Tag = "Cancel";
            dailyReportApplicationButton.Click += new EventHandler(Button_Click);
	    	dailyReportApplicationButton.Location = new Point((dailyReportApplicationButton.Size.Width + buttonSpace) * 2 + rectangleButton.Left, rectangleButton.Top);
            Controls.Add(dailyReportApplicationButton);

			Label helpLabel = new Label();
	    	helpLabel.BackColor = Color.Transparent;
			helpLabel.Text = "Help";
			helpLabel.Tag = "help";
			helpLabel.Click += new EventHandler(Help_Click);
			helpLabel.Location = new Point(rectangleHelp.Left, rectangleHelp.Top);
			Controls.Add(helpLabel);

			Label noticeLabel = new Label();
			noticeLabel.BackColor = Color.Transparent;
			noticeLabel.Text = "";
			noticeLabel.Tag = "NoticeLabel";
			noticeLabel.Size = rectangleNotice.Size;
			noticeLabel.Font = new Font(FontFamily.GenericSansSerif, 11f, FontStyle.Regular);
			noticeLabel.ForeColor = SystemColors.Desktop;
			noticeLabel.Location = new Point(rectangleNotice.Left, rectangleNotice.Top);
			Controls.Add(noticeLabel);
			
			this.noticeLabel = noticeLabel;
            System.Timers.Timer timer = new System.Timers.Timer();

            timer.Interval = 1000;
            // SynchronizingObject makes Elapsed run on the form's thread, so the handler can
            // safely touch controls.
            timer.SynchronizingObject = this;
            timer.Enabled = true;
            timer.Elapsed += new ElapsedEventHandler(Refresh_NoticeLabel);
            timer.Start();
        }

        private void InitializeData()
        {
            // DayOfWeek prints the English weekday name, so on Fridays a row named Friday is
            // picked; otherwise the first row of the table is used. No title button is marked as
            // selected until one is clicked.
            DataRow[] rows = DailyReportApplicationContext.FieldTable.Select("Name = '" + DateTime.Today.DayOfWeek.ToString() + "'");
            if (rows != null && rows.Length > 0)
            {
                focusedRow = rows[0];
            }
            else
            {
                focusedRow = DailyReportApplicationContext.FieldTable.Rows[0];
            }

            if (focusedRow != null)
            {
                dailyReportApplicationTextBox.Text = (string)focusedRow["Data"];
            }
        }

		protected override void WndProc(ref Message m)
		{
			// Convert cursor-relative to client-relative coordinates.
			Point screenPoint = Control.MousePosition;
			Point clientPoint = this.PointToClient(screenPoint);

			// A left click on the form surface minimizes inside the minimize area and only hides
			// the window inside the close area; exit goes through the tray menu. Anywhere else,
			// the click starts a drag as a caption click. Clicks on child controls are delivered
			// to those controls, not here.
			if (m.Msg == DailyReportApplicationUnmanagedMethods.WM_LBUTTONDOWN)
			{
				if (rectangleMin.Contains(clientPoint))
				{
	                this.WindowState = FormWindowState.Minimized;
				}
				else if (rectangleClose.Contains(clientPoint))
				{
	                this.Hide();
				}
				else
				{
					DailyReportApplicationUnmanagedMethods.SendMessage(Handle, DailyReportApplicationUnmanagedMethods.WM_NCLBUTTONDOWN, DailyReportApplicationUnmanagedMethods.HTCAPTION, 0);
				}
			}
			else
			{
				base.WndProc(ref m);
			}
		}

        private void TitleButton_Click(object sender, EventArgs e)
        {
	    	// The text box is copied into the old row before switching, so edits survive tab
	    	// changes in memory. They reach the file only on Save, Export or exit.
	    	focusedRow["Data"] = dailyReportApplicationTextBox.Text;
            DailyReportApplicationTitleButton titleButton = (DailyReportApplicationTitleButton)sender;
            this.focusedRow = (DataRow)titleButton.Tag;
            this.dailyReportApplicationTextBox.Text = (string)focusedRow["Data"];
            this.dailyReportApplicationTextBox.Refresh();

            if (this.focusedTitleButton != null)
            {
                // Clicking the selected button again resets it too; the timer then reapplies the
                // focus image.
                this.focusedTitleButton.SetNormalStatus();
            }
            this.focusedTitleButton = titleButton;
        }

	    private void Button_Click(object sender, EventArgs e)
		{
		    DailyReportApplicationButton button = (DailyReportApplicationButton)sender;

		    // The Tag set in InitializeEnvironment selects the action.
		    switch (button.Tag.ToString())
			{
			case "Save":
			    this.focusedRow["Data"] = dailyReportApplicationTextBox.Text;
			    // Save commits the box to the row, then writes the whole field table through
			    // InfoHelper.
			    DailyReportApplicationContext.InfoHelper.WriteFieldTable();
			    break;
			case "Cancel":
			    // Cancel restores the row's last stored text, which includes any edits carried
			    // over by tab switches.
			    dailyReportApplicationTextBox.Text = (string)this.focusedRow["Data"];
			    break;
			case "Export":
				try
				{
	                // Export reads the field table rather than the text box, so text typed for the
	                // current tab since the last switch or Save is not exported. Any exception
	                // shows a failure message.
	                DailyReportApplicationFormater.Export();
				}
				catch
				{
	    			DailyReportApplicationMessageBox.ShowDialog("Export failed.");
				}
			    break;
			default:
			    break;
			}
		}

		private void Help_Click(object sender, EventArgs e)
		{
			DailyReportApplicationMessageBox.ShowDialog("Show " + HotKeyText(DailyReportApplicationContext.ShowHotKeyModifier, DailyReportApplicationContext.ShowHotKey) + ", hide " + HotKeyText(DailyReportApplicationContext.HideHotKeyModifier, DailyReportApplicationContext.HideHotKey));
		}

		private static string HotKeyText(HotKey.HotKeyModifiers modifiers, Keys keyCode)
		{
			// When the modifier value prints as a comma-separated list, "Control, Shift" with F9
			// becomes "Control, Shift+F9" and then "Ctrl+Shift+F9".
			return (modifiers + "+" + keyCode).Replace(", ", "+").Replace("Control", "Ctrl");
		}

        private void Refresh_NoticeLabel(object sender, System.Timers.ElapsedEventArgs e)
        {
            noticeLabel.Text = DateTime.Today.DayOfWeek.ToString() + " " + DateTime.Now.ToLongTimeString();

            if (this.focusedTitleButton != null)
            {
                // Reapplied every second, which overrides any hover or normal image the mouse left
                // on the selected button.
                this.focusedTitleButton.SetFocusStatus();
            }
        }

		private void ExitMenuItem_Click(object sender, EventArgs e)
		{
		    // Closing ends Application.Run, after which StartUp writes the field table.
		    this.Close();
		}

        private void NotifyIcon_DoubleClick(object sender, System.EventArgs e)
        {
            this.ShowWindow();
        }

        private void ShowWindow()
        {
            this.Show();
            // Show alone leaves a minimized window minimized, so the state is restored explicitly.
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.WindowState = FormWindowState.Normal;
            }
            this.Activate();
        }
	}
}
