/*
 * Entry point for the application. It allows one running instance through a named mutex, loads the
 * settings into DailyReportApplicationContext, runs MainForm, and writes the field table once the
 * form's loop ends. Exceptions are reported through the custom message box.
 */
using System;
using System.Threading;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Timers;
using HotKeyController; 

namespace DailyReportApplication
{
	public class StartUp
    {
        [STAThread]
        public static void Main()
        {
            bool createdNew;
            Mutex mutex = null;
            try
            {
                // createdNew comes back false when another process already holds this name, and
                // this instance then ends with a notice.
                mutex = new Mutex(true, "DailyReportService", out createdNew);
            }
            catch
            {
	    		DailyReportApplicationMessageBox.ShowDialog("DailyReportApplication Crashed.");
                return;
            }
            if (!createdNew)
            {
	    		DailyReportApplicationMessageBox.ShowDialog("Application is runing now.");
                return;
            }
            try
            {
                ConfigurationSettings.GetConfig("appSettings");
	    	    string fileName = ConfigurationSettings.AppSettings["FileName"];
	    	    string fieldInfo = ConfigurationSettings.AppSettings["FieldInfo"];
	    	    string fieldItem = ConfigurationSettings.AppSettings["FieldItem"];
	    	    string uniqueColumnIndex = ConfigurationSettings.AppSettings["UniqueColumnIndex"];
	    	    // Each hot key setting is two integers joined by a plus, key code first: "120+2"
	    	    // gives key code 120 and modifier value 2.
	    	    string[] showHotKey = ConfigurationSettings.AppSettings["ShowHotKey"].Split('+');
	    	    string[] hideHotKey = ConfigurationSettings.AppSettings["HideHotKey"].Split('+');

                // The data file is resolved next to the executable. The context must be filled
                // before MainForm is built, because its constructor reads it.
                DailyReportApplicationContext.SetDailyReportApplicationContext(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + fileName, fieldItem, fieldInfo, int.Parse(uniqueColumnIndex));
                DailyReportApplicationContext.ShowHotKey = (Keys)int.Parse(showHotKey[0]);
                DailyReportApplicationContext.ShowHotKeyModifier = (HotKey.HotKeyModifiers)int.Parse(showHotKey[1]);
                DailyReportApplicationContext.HideHotKey = (Keys)int.Parse(hideHotKey[0]);
                DailyReportApplicationContext.HideHotKeyModifier = (HotKey.HotKeyModifiers)int.Parse(hideHotKey[1]);
                DailyReportApplicationContext.UserTrayBar = bool.Parse(ConfigurationSettings.AppSettings["UserTrayBar"]);
                
	        	MainForm form = new MainForm();
				Application.Run(form);
				// Reached only after Application.Run returns, that is, once the main form has
				// closed.
				DailyReportApplicationContext.InfoHelper.WriteFieldTable();
            }
            catch
            {
	    		DailyReportApplicationMessageBox.ShowDialog("DailyReportApplication Crashed.");
            }
            finally
            {
                // Releases the mutex handle whether the run succeeded or failed.
                mutex.Close();
            }
		}
	}
}
