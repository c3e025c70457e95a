/*
 * Runs the bundled core\Ixvitec.ps1 script in an in-process PowerShell runspace and turns the
 * result into an exit code. Main checks that the script exists, forwards a -StartHidden switch,
 * and runs the script on its own STA thread. The first script error record is appended to a log in
 * the user's application data folder. A failure to start also shows a message box and returns 1.
 */
using System;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading;
using System.Windows.Forms;

internal static class IxvitecLauncher
{
	[STAThread]
	private static int Main(string[] args)
	{
		string appRoot = AppDomain.CurrentDomain.BaseDirectory;
		string scriptPath = Path.Combine(appRoot, "core\\Ixvitec.ps1");
		if (!File.Exists(scriptPath))
		{
			MessageBox.Show(
				"Some of Ixvitec Learn's files are missing.\r\n\r\n" +
				"Please install Ixvitec Learn again.",
				"Ixvitec Learn",
				MessageBoxButtons.OK,
				MessageBoxIcon.Warning);
			return 1;
		}
		// Any argument matching -StartHidden in any letter case sets the flag; other arguments are
		// ignored.
		bool hidden = false;
		foreach (string argument in args)
		{
			if (string.Equals(argument, "-StartHidden", StringComparison.OrdinalIgnoreCase))
			{
				hidden = true;
			}
		}
		// Relative paths used by the script then resolve against the install folder.
		Directory.SetCurrentDirectory(appRoot);
		try
		{
			InitialSessionState state = InitialSessionState.CreateDefault();
			state.ExecutionPolicy = Microsoft.PowerShell.ExecutionPolicy.Bypass;
			state.ApartmentState = ApartmentState.STA;
			// UseCurrentThread with STA keeps the script on this [STAThread] thread, so any
			// Windows Forms UI it creates gets the apartment it needs.
			state.ThreadOptions = PSThreadOptions.UseCurrentThread;
			Runspace runspace = RunspaceFactory.CreateRunspace(state);
			try
			{
				runspace.ApartmentState = ApartmentState.STA;
				runspace.ThreadOptions = PSThreadOptions.UseCurrentThread;
				runspace.Open();
				using (PowerShell shell = PowerShell.Create())
				{
					shell.Runspace = runspace;
					shell.AddCommand(scriptPath);
					if (hidden)
					{
						shell.AddParameter("StartHidden");
					}
					shell.Invoke();
					// Only the first error record is logged, and one wrapping an ExitException is
					// skipped.
					if (shell.HadErrors && shell.Streams.Error.Count > 0)
					{
						ErrorRecord error = shell.Streams.Error[0];
						if (error != null && error.Exception != null && !(error.Exception is ExitException))
						{
							Log(error.ToString() + "\r\n" + error.ScriptStackTrace);
						}
					}
				}
			}
			finally
			{
				if (runspace != null)
				{
					runspace.Dispose();
				}
			}
		}
		catch (ExitException)
		{
		}
		catch (Exception error)
		{
			Log(error.ToString());
			MessageBox.Show(
				"Ixvitec Learn couldn't start:\r\n\r\n" + error.Message,
				"Ixvitec Learn",
				MessageBoxButtons.OK,
				MessageBoxIcon.Warning);
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Appends a local-time entry to launcher.log, creating the folder first; any failure while
	/// logging is swallowed.
	/// </summary>
	private static void Log(string text)
	{
		try
		{
			string folder = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
				"Ixvitec");
			Directory.CreateDirectory(folder);
			File.AppendAllText(
				Path.Combine(folder, "launcher.log"),
				DateTime.Now.ToString("s") + "  Ixvitec Learn\r\n" + text + "\r\n\r\n");
		}
		catch
		{
		}
	}
}
