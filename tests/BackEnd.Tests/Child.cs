using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using RalleRix;

namespace BackEnd.Tests
{
	/// <summary>
	/// Runs a job of RalleRix in a child process whose entry is this assembly, so that
	/// Application.StartupPath is this folder and threads left running end with the process.
	/// </summary>
	public static class Child
	{
		public static int Main(string[] args)
		{
			switch (args[0])
			{
				case "audioinit":
					new AudioTest().AudioInit();
					Console.WriteLine(string.Join("|", AudioTest.Devices.Select(d => d.name).Concat(AudioTest.RecordingDevices.Select(d => d.name)).Concat(AudioTest.AsioDevices.Select(d => d.name))));
					Console.WriteLine(string.Join("|", AudioTest.DeviceInfo.Count(i => i != null), AudioTest.RecordingDeviceInfo.Count(i => i != null), AudioTest.AsioDeviceInfo.Count(i => i != null), AudioTest.LoadedBassPlugInInfo.Count));
					Console.WriteLine(string.Join("|", AudioTest.AsioOutputChannelInfo[0].Concat(AudioTest.AsioInputChannelInfo[0]).Select(c => c.name).Concat(AudioTest.RecordingDeviceInputs[0])));
					Console.WriteLine(string.Join("|", AudioTest.WasapiOutputDevices.Concat(AudioTest.WasapiInputDevices)));
					Console.WriteLine(AudioTest.FileFilter);
					AudioTest.AudioFree();
					break;
				case "mixerthread":
					Thread run = new Thread(new MixerThreadTest().Run) { IsBackground = true };
					run.Start();
					FieldInfo errors = typeof(MixerThreadTest).GetField("_errorCounter", BindingFlags.NonPublic | BindingFlags.Static);
					Thread.Sleep(4000);
					Console.WriteLine(run.IsAlive + " " + errors.GetValue(null));
					Console.WriteLine(run.Join(15000));
					Thread.Sleep(300);
					Console.WriteLine(errors.GetValue(null));
					Environment.Exit(0);
					break;
				case "speakers":
					new MixerSpeakerTest().Run();
					break;
				case "debuglog":
					DebugHelper.DebugInitialize();
					throw new InvalidOperationException("boom");
			}
			return 0;
		}

		/// <summary>
		/// Runs this assembly under mono for the job, in workDir (default: this folder), with the
		/// stand-in device writing to outputDir when given; returns what it printed.
		/// </summary>
		public static string Run(string job, string outputDir = null, string workDir = null)
		{
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BackEnd.Tests.exe");
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + job)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				WorkingDirectory = workDir ?? AppDomain.CurrentDomain.BaseDirectory,
			};
			if (outputDir != null)
				info.EnvironmentVariables["BASS_STUB_OUTPUT_DIR"] = outputDir;
			using (Process p = Process.Start(info))
			{
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return output;
			}
		}
	}
}
