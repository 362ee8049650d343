/*
 * Checks the restarter end to end: it stores update state under the current user's registry key,
 * starts the updater and the restarter, and reads the restarter's output. It then waits for a
 * fresh log file and compares its text with the arguments and working directory expected for each
 * IsUpdating value.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace BackEnd.Tests
{
	public class RestarterTests
	{
		/// <summary>
		/// Swaps the test project's path segment for the restarter's folder and trims a trailing
		/// '/', so the folder matches the cwd written in the log.
		/// </summary>
		static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "BackEnd.Tests"), "003_VelriFenRestarter").TrimEnd('/');

		[Theory]
		[InlineData("TRUE", "args=[--minimized --profile=studio]")]
		[InlineData("FALSE", "args=[]")]
		public void RestartsTheApplicationAfterTheUpdater(string isUpdating, string expected)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\cylero\VelriFen ONAIR"))
			{
				key.SetValue("IsUpdating", isUpdating);
				key.SetValue("StartupArguments", "--minimized --profile=studio");
			}
			string log = Path.Combine(Folder, "VelriFen ONAIR.log");
			// Removing the old log means the wait loop below only sees a file written by this run.
			File.Delete(log);
			string output;
			using (Process updater = Process.Start(Path.Combine(Folder, "VelriFen Updater"), "2"))
			using (Process restarter = Process.Start(new ProcessStartInfo(Path.Combine(Folder, "VelriFenRestarter")) { UseShellExecute = false, RedirectStandardOutput = true }))
			{
				// Reading all output before WaitForExit keeps a full redirected pipe from blocking
				// the child forever.
				output = restarter.StandardOutput.ReadToEnd();
				restarter.WaitForExit();
			}
			// Polls up to 50 times at 100 ms, so about five seconds.
			for (int i = 0; i < 50 && !File.Exists(log); i++)
				Thread.Sleep(100);
			Assert.Contains("Updater finished.", output);
			Assert.Contains("VelriFen ONAIR restarted.", output);
			Assert.Equal($"{expected} cwd=[{Folder}]", File.ReadAllText(log).Trim());
		}
	}
}
