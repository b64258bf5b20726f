/*
 * Carries a process, which may be null, and an alive flag to status event handlers.
 */
using System;
using System.Diagnostics;

namespace PeriodicChecker
{
	public class ProcessStatusEventArgs : EventArgs
	{
		public Process Process;
		public bool Alive;

		public ProcessStatusEventArgs(Process process, bool alive) 
		{
			Process = process;
			Alive = alive;
		}
	}
}
