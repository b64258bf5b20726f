/*
 * Starts the service through mono-service, then uses its event log files and /proc to check what
 * it does. The service must open the window, and must open another one after that window is
 * killed. It must log pause and continue on SIGUSR1 and SIGUSR2, and on SIGTERM it must log its
 * stop and end the window. The logs go to a directory named after this test process's id, so runs
 * from different processes do not share it, and the finally block stops the service whenever the
 * test leaves it running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace DailyReport.Tests
{
    // The service as mono-service runs it: it starts DailyReportApplication.exe beside it (under
    // the display the tests run on) and keeps its event log as files under MONO_EVENTLOG_TYPE.
    public class ServiceTests
    {
        private string _directory = Path.GetDirectoryName(typeof(DailyReportService.DailyReportService).Assembly.Location);
        private string _logs = Path.Combine(Path.GetTempPath(), "DailyReportServiceTests." + Process.GetCurrentProcess().Id);

        [Fact]
        public void Service_StartsKeepsAlivePausesContinuesAndStopsTheWindow()
        {
            string lockFile = Path.Combine(_logs, "service.lock");
            Directory.CreateDirectory(_logs);
            // The lock file given with -l is read afterwards as the service's process id.
            ProcessStartInfo start = new ProcessStartInfo("mono-service", "-l:" + lockFile + " DailyReportService.exe");
            start.WorkingDirectory = _directory;
            start.UseShellExecute = false;
            start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + _logs;
            // Only the launcher is waited for; the service keeps running after it and is reached
            // through its process id.
            Process.Start(start).WaitForExit();
            string service = "";
            try
            {
                Assert.True(Logged("Daily Report Service Start."));
                service = File.ReadAllText(lockFile).Trim();
                int window = Window(0);
                Assert.NotEqual(0, window);

                // Killing the window must make the service start a new one with a different
                // process id.
                Signal("KILL", window.ToString());
                int again = Window(window);
                Assert.NotEqual(0, again);

                Signal("USR1", service);
                Assert.True(Logged("Daily Report Service Paused."));
                Signal("USR2", service);
                Assert.True(Logged("Daily Report Service Continued."));

                Signal("TERM", service);
                // Cleared at once, so the finally block does not signal the stopping service
                // again.
                service = "";
                Assert.True(Logged("Daily Report Service Stopped."));
                Assert.True(PeriodicCheckerTests.Ended(again));
            }
            finally
            {
                if (service.Length > 0)
                    Signal("TERM", service);
            }
        }

        private static void Signal(string signal, string processId)
        {
            // Uses the kill command, with the signal given by name.
            Process.Start("kill", "-" + signal + " " + processId).WaitForExit();
        }

        // a running DailyReportApplication.exe other than the one given, or 0 after 20 s
        private int Window(int other)
        {
            // 200 scans 100 ms apart; entries in /proc whose names are not numbers are not
            // processes and are skipped.
            for (int i = 0; i < 200; i++)
            {
                foreach (string process in Directory.GetDirectories("/proc"))
                {
                    int processId;
                    if (int.TryParse(Path.GetFileName(process), out processId) && processId != other && ReadAll(Path.Combine(process, "cmdline")).Contains("DailyReportApplication.exe"))
                        return processId;
                }
                Thread.Sleep(100);
            }
            return 0;
        }

        private bool Logged(string entry)
        {
            string log = Path.Combine(_logs, "DailyReportLog");
            // Polls for about 10 s, searching every file in the log directory for the entry.
            for (int i = 0; i < 100; i++)
            {
                if (Directory.Exists(log))
                {
                    foreach (string file in Directory.GetFiles(log))
                    {
                        if (ReadAll(file).Contains(entry))
                            return true;
                    }
                }
                Thread.Sleep(100);
            }
            return false;
        }

        private static string ReadAll(string file)
        {
            try
            {
                return File.ReadAllText(file);
            }
            catch (IOException)
            {
                // A file can go away between listing and reading, such as a /proc entry whose
                // process has ended; it then reads as empty.
                return "";
            }
        }
    }
}
