/*
 * Wraps one external program: it finds the program, starts it, kills it and reports whether it
 * still runs. The state lives in _processId, _process and _alive. GetProcess looks the process up
 * again by id and, when acceptAttach is set, falls back to AttachApplicationProcess, which adopts
 * the first running process whose name matches the executable's file name. StartupProcess and
 * ShutdownProcess raise ProcessStatusChangedEvent so a listener can follow starts and kills.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.IO;

namespace PeriodicChecker
{
	/// <summary>
	/// PeriodicChecker polls this contract; true means the watched program is still running.
	/// </summary>
	public interface ICheckAlive
	{
		bool CheckAlive();
	}

	public class ApplicationProcess : ICheckAlive, IDisposable
	{
		/// <summary>
		/// -1 means no known process; the id is set from a started or attached process.
		/// </summary>
		private int _processId;
		private Process _process;
		private bool _alive;
		private bool _acceptAttach;
		private string _applicationName;
		private string _applicationArgs;

		public delegate void ProcessStatusEventHandler(object sender, ProcessStatusEventArgs e);

		public bool Alive
		{
			get
			{
				return _alive;
			}
		}

		public int ProcessId
		{
			get
			{
				return _processId;
			}
		}

		public Process Process
		{
			get
			{
				return _process;
			}
		}

		/// <summary>
		/// When withPath is false, the trimmed name is joined to the running assembly's folder, so
		/// "app.exe" becomes that folder, a separator, then "app.exe". Attaching runs before
		/// startup, so a running match sets _alive and StartupProcess then starts nothing.
		/// </summary>
		public ApplicationProcess(string applicationName, string applicationArgs, bool withPath, bool autoStartup, bool acceptAttach)
		{
			string dir;

			_processId = -1;
			dir = "";
			_acceptAttach = acceptAttach;
			
			if (!withPath)
			{
				dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				dir += Path.DirectorySeparatorChar;
			}

			_applicationName = dir + applicationName.Trim();
			_applicationArgs = applicationArgs;

			if (acceptAttach)
				AttachApplicationProcess();

			if (autoStartup)
				StartupProcess();
		}

		public ApplicationProcess(string applicationName, string applicationArgs, bool withPath) :
			this(applicationName, applicationArgs, withPath, false, false)
		{
		}

		public ApplicationProcess(string applicationName, string applicationArgs) :
			this(applicationName, applicationArgs, false)
		{
		}

		private Process GetProcess()
		{
			// An exited process or a failed lookup lands in the catch, which clears all three
			// fields; after that, a by-name search may adopt another instance if attaching is
			// allowed.
			if (_processId >= 0)
				try
				{
					_process = Process.GetProcessById(_processId);
					if (_process.HasExited)
						throw new ProcessException(_process);
					_alive = false;

					if (_process != null)
						_alive = true;
				}
				catch
				{
					_processId = -1;
					_process = null;
					_alive = false;
				}

			if (!_alive && _acceptAttach)
				AttachApplicationProcess();

			return _process;
		}

		private void AttachApplicationProcess() 
		{
			Process[] processCollection;
			string fname;
			int index;

			fname = _applicationName;
			// Strips the folder and a trailing .exe of any case, since GetProcessesByName takes
			// the bare name, e.g. "...\Tool.EXE" gives "Tool".
			index = fname.LastIndexOf(Path.DirectorySeparatorChar);
			
			if (index != -1)
				fname = fname.Substring(index + 1);

			if (fname.ToLower().EndsWith(".exe"))
				fname = fname.Remove(fname.Length - 4, 4);

			processCollection = Process.GetProcessesByName(fname);
			
			// With several matches, the first one returned is adopted.
			if (processCollection.Length > 0)
			{
				_process = processCollection[0];
				_processId = processCollection[0].Id;
				_alive = true;
				return;
			}

			_process = null;
			_processId = -1;
			_alive = false;
		}

		public event ProcessStatusEventHandler ProcessStatusChangedEvent;
		
		private void OnProcessStatusChanged(object sender, ProcessStatusEventArgs e)
		{
			if (ProcessStatusChangedEvent != null)
				ProcessStatusChangedEvent(sender, e);
		}

		public Process StartupProcess()
		{
			try
			{
				// While a process is marked alive, nothing is started and the current one is
				// returned.
				if (!_alive)
				{
					ProcessStartInfo psi = new ProcessStartInfo();
					psi.FileName = _applicationName;
					psi.Arguments = _applicationArgs;
					psi.CreateNoWindow = false;
					psi.UseShellExecute = true;

					_process = Process.Start(psi);
					_processId = _process.Id;
					_alive = true;
					OnProcessStatusChanged(this, new ProcessStatusEventArgs(_process, true));
				}

				return _process;
			}
			catch
			{
				throw new ProcessException("Error no startup process");
			}
		}

		public void ShutdownProcess()
		{
			if (_alive)
			{
				// The flag is cleared first, then GetProcess looks the process up by id again, so
				// the kill and the event happen only when a process is still found.
				_alive = false;

				if (GetProcess() != null)
				{
					_process.Kill();
					OnProcessStatusChanged(this, new ProcessStatusEventArgs(null, false));
				}
			}
		}

		public void Dispose()
		{
			ShutdownProcess();
		}

		public bool CheckAlive()
		{
			// Any exception during the lookup counts as not alive.
			try
			{
				if (GetProcess() == null)
					return false;

				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
