/*
 * Runs as a Windows service that logs lifecycle changes to an event log and, on start, keeps one
 * LoadApplication for DailyReportApplication.exe in a name-keyed table, built from the
 * AcceptAttach and CheckPeriod app settings. Stop disposes and removes that entry, so a later
 * start builds a fresh one; pause and continue only log.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using PeriodicChecker;
using System.Configuration;

namespace DailyReportService
{ 
    /// <summary>
    /// DailyReportService 類別。
    /// </summary>
    public class DailyReportService : ServiceBase
    {        
        /// <summary>
        /// 設定服務所需的設計工具變數。
        /// </summary>
        private EventLog _dailyReportEventLog;
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Holds LoadApplication objects by name; OnStart adds and OnStop removes the single key
        /// used here.
        /// </summary>
        private System.Collections.Hashtable _applications = new System.Collections.Hashtable();

        /// <summary>
        /// 一般服務的主要進入點。
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
        
            // 單一個程序可以有多種服務。
            // 若要在相同的程序中執行其它服務，
            // 請將一個新的項目新增至下面的陣列。
            ServicesToRun = new ServiceBase[] 
            { 
                new DailyReportService()
            };

            // Blocks, handing control to the service control manager until the service ends.
            ServiceBase.Run(ServicesToRun);
        }

        /// <summary>
        /// 初始化元件必要的方法 - 您不需要修改
        /// 這個方法的程式碼內容。
        /// </summary>
        public DailyReportService()
        {            
            InitializeComponent();
        }
   
        private void InitializeComponent()
        {
            _dailyReportEventLog = new System.Diagnostics.EventLog();
            ((System.ComponentModel.ISupportInitialize)(this._dailyReportEventLog)).BeginInit();
            // 
            // _dailyReportEventLog
            // 
            this._dailyReportEventLog.Log = "DailyReportLog";
            this._dailyReportEventLog.Source = "DailyReportSource";
            // 
            // _dailyReportService
            // 
            this.CanHandlePowerEvent = true;
            this.CanPauseAndContinue = true;
            this.CanShutdown = true;
            this.ServiceName = "DailyReportService";
            ((System.ComponentModel.ISupportInitialize)(this._dailyReportEventLog)).EndInit();
        }
     
        /// <summary>
        /// 清除任何使用中的資源。
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                if ( components != null )
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// 設定要啟動的具體動作。
        /// </summary>
       protected override void OnStart(string[] args)
       {
           _dailyReportEventLog.WriteEntry( "Daily Report Service Start." );

           // Hashtable.Add throws on a duplicate key, so this check stops a repeated start from
           // failing or adding a second entry.
           if( !_applications.Contains( "DailyReportApplication" ) )
           {
               ConfigurationSettings.GetConfig( "appSettings" );
               // Both settings must be present and parseable; a missing key or text such as "yes"
               // throws from bool.Parse or int.Parse, and no entry is added.
               _applications.Add( "DailyReportApplication", new LoadApplication( "DailyReportApplication.exe", "", false, bool.Parse( ConfigurationSettings.AppSettings[ "AcceptAttach" ] ), int.Parse( ConfigurationSettings.AppSettings[ "CheckPeriod" ] ) ) );
           }
        }
 
        /// <summary>
        /// 設定要停止服務的具體動作。
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop ();

            _dailyReportEventLog.WriteEntry( "Daily Report Service Stopped." );

            if( _applications.Contains( "DailyReportApplication" ) )
            {
                ( ( LoadApplication )_applications[ "DailyReportApplication" ] ).Dispose();
                // Removing after Dispose lets the next OnStart pass its key check and build a new
                // instance.
                _applications.Remove( "DailyReportApplication" );
            }
        }

        protected override void OnContinue()
        {
            base.OnContinue();

            _dailyReportEventLog.WriteEntry("Daily Report Service Continued.");
        }

        /// <summary>
        /// Pausing leaves the LoadApplication entry in place and only writes a log entry.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();

            _dailyReportEventLog.WriteEntry("Daily Report Service Paused.");
        }        
    }    
}
