// Stands in for Windows PowerShell's engine, which has no build for Mono: it hands the script on to pwsh.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace Microsoft.PowerShell
{
	public enum ExecutionPolicy
	{
		Bypass
	}
}

namespace System.Management.Automation.Runspaces
{
	public enum PSThreadOptions
	{
		UseCurrentThread
	}

	public class InitialSessionState
	{
		public Microsoft.PowerShell.ExecutionPolicy ExecutionPolicy;
		public ApartmentState ApartmentState;
		public PSThreadOptions ThreadOptions;

		public static InitialSessionState CreateDefault()
		{
			return new InitialSessionState();
		}
	}

	public static class RunspaceFactory
	{
		/// <summary>
		/// The state is ignored here, unlike PowerShell's RunspaceFactory, which builds the
		/// runspace from it; Open and Dispose below also do nothing.
		/// </summary>
		public static Runspace CreateRunspace(InitialSessionState state)
		{
			return new Runspace();
		}
	}

	public class Runspace : IDisposable
	{
		public ApartmentState ApartmentState;
		public PSThreadOptions ThreadOptions;

		public void Open()
		{
		}

		public void Dispose()
		{
		}
	}
}

namespace System.Management.Automation
{
	public class ExitException : Exception
	{
	}

	public class ErrorRecord
	{
		public Exception Exception;
		public string ScriptStackTrace;

		public override string ToString()
		{
			return Exception.Message;
		}
	}

	public class PSDataStreams
	{
		public List<ErrorRecord> Error = new List<ErrorRecord>();
	}

	public class PowerShell : IDisposable
	{
		public Runspaces.Runspace Runspace;
		public PSDataStreams Streams = new PSDataStreams();
		private string command;
		private string parameters = "";

		public bool HadErrors
		{
			get { return Streams.Error.Count > 0; }
		}

		public static PowerShell Create()
		{
			return new PowerShell();
		}

		/// <summary>
		/// Returns nothing and replaces any earlier command, unlike PowerShell's AddCommand, which
		/// returns the PowerShell object and appends to its pipeline.
		/// </summary>
		public void AddCommand(string name)
		{
			command = name;
		}

		public void AddParameter(string name)
		{
			parameters += " -" + name;
		}

		public void Invoke()
		{
			// $Error holds the script's errors, newest first: each goes out as text and stack trace, ended by NULs.
			string text = "try { & '" + command.Replace("'", "''") + "'" + parameters + " 2>$null } catch { }\n" +
				"$Error.Reverse(); foreach ($e in $Error) { [Console]::Error.Write(\"$e`0$($e.ScriptStackTrace)`0\") }";
			// Mono splits Arguments its own way; base64 passes whole.
			ProcessStartInfo start = new ProcessStartInfo("pwsh", "-NoProfile -OutputFormat Text -EncodedCommand " +
				Convert.ToBase64String(Encoding.Unicode.GetBytes(text)));
			start.UseShellExecute = false;
			start.RedirectStandardError = true;
			using (Process process = Process.Start(start))
			{
				string[] parts = process.StandardError.ReadToEnd().Split('\0');
				process.WaitForExit();
				for (int index = 0; index + 1 < parts.Length; index += 2)
				{
					Streams.Error.Add(new ErrorRecord { Exception = new Exception(parts[index]), ScriptStackTrace = parts[index + 1] });
				}
			}
		}

		public void Dispose()
		{
		}
	}
}
