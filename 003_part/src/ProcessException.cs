/*
 * Exception raised by ApplicationProcess that can carry a process id or a Process object.
 * Constructors without a message use the base Exception's default message, and ProcessId reads 0
 * and Process null when they are not supplied.
 */
using System;
using System.Diagnostics;
using System.Security.Permissions;

namespace PeriodicChecker
{
	public class ProcessException : Exception
	{
		private int _processId;
		private Process _process;

		public ProcessException(string message) : base(message)
		{
		}

		public ProcessException(int processId)
		{
			_processId = processId;
		}

		public ProcessException(int processId, string message) : base(message)
		{
			_processId = processId;
		}

		public ProcessException(Process process)
		{
			_process = process;
		}

		public ProcessException(Process process, string message) : base(message)
		{
			_process = process;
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
	}
}
