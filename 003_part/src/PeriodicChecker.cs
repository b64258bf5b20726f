/*
 * Polls an ICheckAlive target on a System.Timers timer. It raises ProcessIdleEvent when a check
 * passes and ProcessCrashedEvent when one fails. Start sets the interval in milliseconds and
 * starts ticking, Stop halts it, and Alive only mirrors those calls.
 */
using System;
using System.Timers;

namespace PeriodicChecker
{
	public class PeriodicChecker : IDisposable
	{
		private Timer _checker;
		private bool _alive;
		private ICheckAlive _checkedApplication;

		public delegate void ProcessStatusEventHandler(object sender, ProcessStatusEventArgs e);
		
		public PeriodicChecker(ICheckAlive checkedApplication)
		{
			_checkedApplication = checkedApplication;
			_checker = new Timer();
			_checker.Elapsed += new ElapsedEventHandler(_checker_Elapsed);
		}

		public void Dispose()
		{
			// Only the timer is released; the checked application is left untouched.
			if (_checker != null)
			{
				_checker.Dispose();
				_checker = null;
			}
		}

		internal ICheckAlive CheckedApplication
		{
			get
			{
				return _checkedApplication;
			}
		}

		public event ProcessStatusEventHandler ProcessCrashedEvent;

		private void OnProcessCrashedEvent(object sender, ProcessStatusEventArgs e)
		{
			if (ProcessCrashedEvent != null)
				ProcessCrashedEvent(sender, e);
		}

		public event ProcessStatusEventHandler ProcessIdleEvent;

		private void OnProcessIdleEvent(object sender, ProcessStatusEventArgs e)
		{
			if (ProcessIdleEvent != null)
				ProcessIdleEvent(sender, e);
		}

		public bool Alive
		{
			get
			{
				return _alive;
			}
		}

		private void _checker_Elapsed(object sender, ElapsedEventArgs e)
		{
			// Ticks run on thread-pool threads, and the lock keeps them from checking at once, so
			// a slow restart inside a crash handler holds back the next check.
			lock (this)
			{
				if (_checkedApplication != null)
				{
					if (_checkedApplication.CheckAlive())
						OnProcessIdleEvent(this, new ProcessStatusEventArgs(null, true));
					else
						OnProcessCrashedEvent(this, new ProcessStatusEventArgs(null, false));
				}
			}
		}

		public void Stop()
		{
			_checker.Stop();
			_alive = false;
		}

		public void Start(int period)
		{
			// The timer rejects a period of zero or less with ArgumentException; AutoReset keeps
			// its current value, true by default, so ticks repeat.
			_checker.Interval = period;
			_checker.Start();
			_alive = true;
		}

		public void Start(int period, bool autoReset)
		{
			_checker.Interval = period;
			// With autoReset false the timer fires once and stops, while Alive stays true.
			_checker.AutoReset = autoReset;
			_checker.Start();
			_alive = true;
		}
	}
}
