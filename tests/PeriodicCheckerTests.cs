/*
 * Runs LoadApplication, ApplicationProcess and PeriodicChecker against a real process, kills it,
 * then polls until the watcher has started another process or the old one is gone.
 * LoadApplication's private _applicationProcess is read by reflection, so the tests can see which
 * process id is being watched. The checker's events only set wait handles, and the test thread
 * waits on those with timeouts. StartedAgain and Ended poll /proc, so these tests need Linux;
 * ServiceTests also uses Ended.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using PeriodicChecker;
using Xunit;

namespace DailyReport.Tests
{
    // The library on a native program: a copy of /bin/sleep under a name no other process has,
    // since ApplicationProcess attaches by process name.
    public class PeriodicCheckerTests
    {
        private const int CheckPeriod = 200;
        /// <summary>
        /// A fixed path, so the copy made by the first test is reused by later ones.
        /// </summary>
        private string _program = Path.Combine(Path.GetTempPath(), "pcsleep");
        private AutoResetEvent _idle = new AutoResetEvent(false);
        private AutoResetEvent _crashed = new AutoResetEvent(false);

        public PeriodicCheckerTests()
        {
            // Copied only when missing, since File.Copy without overwrite throws on an existing
            // file.
            if (!File.Exists(_program))
                File.Copy("/bin/sleep", _program);
        }

        [Fact]
        public void LoadApplication_StartsTheProgramAgainAfterItDies_AndDisposeEndsIt()
        {
            // sleep 600 keeps the program alive for ten minutes, so any change of process id
            // within a test comes from the kill.
            LoadApplication load = new LoadApplication(_program, "600", true, false, CheckPeriod);
            ApplicationProcess process = Watched(load);
            int first = process.ProcessId;
            Process.GetProcessById(first).Kill();
            Assert.True(StartedAgain(process, first));
            int second = process.ProcessId;
            // The process started after the kill, not the first one, is the one Dispose has to
            // end.
            load.Dispose();
            Assert.True(Ended(second));
        }

        [Fact]
        public void LoadApplication_AttachesToARunningProgram_AndStartsItAgainAfterItDies()
        {
            Process running = Process.Start(_program, "600");
            // The program is started before LoadApplication exists, and the watcher has to pick up
            // that same process id instead of starting its own.
            LoadApplication load = new LoadApplication(_program, "600", true, true, CheckPeriod);
            try
            {
                ApplicationProcess process = Watched(load);
                Assert.Equal(running.Id, process.ProcessId);
                running.Kill();
                Assert.True(StartedAgain(process, running.Id));
            }
            finally
            {
                load.Dispose();
            }
        }

        [Fact]
        public void PeriodicChecker_RaisesIdleWhileTheProgramRunsAndCrashedWhenItDied()
        {
            ApplicationProcess process = new ApplicationProcess(_program, "600", true, true, false);
            PeriodicChecker.PeriodicChecker checker = new PeriodicChecker.PeriodicChecker(process);
            // Both handlers are attached before Start, so no check can run before someone listens.
            checker.ProcessIdleEvent += new PeriodicChecker.PeriodicChecker.ProcessStatusEventHandler(OnIdle);
            checker.ProcessCrashedEvent += new PeriodicChecker.PeriodicChecker.ProcessStatusEventHandler(OnCrashed);
            checker.Start(CheckPeriod);
            try
            {
                Assert.True(_idle.WaitOne(5000));
                // A zero timeout only reads the handle's state: no crash may have been reported
                // while the program still runs.
                Assert.False(_crashed.WaitOne(0));
                process.Process.Kill();
                Assert.True(_crashed.WaitOne(5000));
            }
            finally
            {
                checker.Dispose();
                process.Dispose();
            }
        }

        [Fact]
        public void StartupProcess_OfAMissingProgram_ThrowsProcessException()
        {
            ApplicationProcess process = new ApplicationProcess("/nonexistent/program", "", true);
            // StartupProcess returns a value, so its method group fits Func<object>; starting a
            // path with no file must surface as ProcessException.
            Assert.Throws<ProcessException>(new Func<object>(process.StartupProcess));
        }

        private void OnIdle(object sender, ProcessStatusEventArgs e)
        {
            _idle.Set();
        }

        private void OnCrashed(object sender, ProcessStatusEventArgs e)
        {
            _crashed.Set();
        }

        private static ApplicationProcess Watched(LoadApplication load)
        {
            return (ApplicationProcess)typeof(LoadApplication).GetField("_applicationProcess", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(load);
        }

        private static bool StartedAgain(ApplicationProcess process, int deadProcessId)
        {
            // 50 tries 100 ms apart give about 5 s; a new id only counts while /proc still has an
            // entry for it.
            for (int i = 0; i < 50; i++)
            {
                if (process.ProcessId > 0 && process.ProcessId != deadProcessId && Directory.Exists("/proc/" + process.ProcessId))
                    return true;
                Thread.Sleep(100);
            }
            return false;
        }

        internal static bool Ended(int processId)
        {
            for (int i = 0; i < 50; i++)
            {
                if (!Directory.Exists("/proc/" + processId))
                    return true;
                Thread.Sleep(100);
            }
            return false;
        }
    }
}
