/*
 * Keeps an external program running: it starts the program, polls it with a PeriodicChecker every
 * checkPeriod milliseconds, and restarts it when a check finds it gone. The process status event
 * turns polling on after a start and off after a kill.
 */
using System;

namespace PeriodicChecker
{
	public class LoadApplication : IDisposable
	{
		private int _checkPeriod;
		private ApplicationProcess _applicationProcess = null;
		private PeriodicChecker _periodicChecker = null;

		public LoadApplication(string applicationName, string applicationArgs, bool withPath, bool acceptAttach, int checkPeriod)
		{
			_checkPeriod = checkPeriod;
			_applicationProcess = new ApplicationProcess(applicationName, 
				applicationArgs, withPath, false, acceptAttach);

			_periodicChecker = new PeriodicChecker(_applicationProcess);
			_applicationProcess.ProcessStatusChangedEvent += 
				new ApplicationProcess.ProcessStatusEventHandler(_applicationProcess_ProcessStatusChangedEvent);
			_periodicChecker.ProcessCrashedEvent += 
				new PeriodicChecker.ProcessStatusEventHandler(_periodicChecker_ProcessCrashedEvent);
			// Startup raises the status event, which already starts the checker; the explicit
			// Start below still runs when an attached process made startup do nothing.
			_applicationProcess.StartupProcess();
			_periodicChecker.Start(_checkPeriod);
		}

		public LoadApplication(string applicationName, string applicationArgs, int checkPeriod) : 
			this(applicationName, applicationArgs, false, false, checkPeriod)
		{
		}

		public LoadApplication(string applicationName, int checkPeriod) : 
			this(applicationName, "", checkPeriod)
		{
		}

		public void Dispose()
		{
			// The process is killed before the checker's timer is released; any exception during
			// teardown is swallowed.
			try
			{
				if (_applicationProcess != null)
				{
					_applicationProcess.Dispose();
					_applicationProcess = null;
				}

				if (_periodicChecker != null)
				{
					_periodicChecker.Dispose();
					_periodicChecker = null;
				}
			}
			catch {}
		}

		private void _applicationProcess_ProcessStatusChangedEvent(object sender, ProcessStatusEventArgs e)
		{
			if (_periodicChecker != null)
			{
				if (e.Alive)
					_periodicChecker.Start(_checkPeriod);
				else
					_periodicChecker.Stop();
			}
		}

		private void _periodicChecker_ProcessCrashedEvent(object sender, ProcessStatusEventArgs e)
		{
			// The casts rely on the sender being the PeriodicChecker built around an
			// ApplicationProcess in the constructor.
			ApplicationProcess ap = (ApplicationProcess) ((PeriodicChecker) sender).CheckedApplication;

			// Dispose kills any instance still found by id, and that kill's event stops polling;
			// StartupProcess then starts a new instance if none is marked alive, and its event
			// starts polling again.
			ap.Dispose();
			ap.StartupProcess();
		}
	}
}
