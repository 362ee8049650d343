/*
 * Console entry point: starts tracing, waits for a key, then runs the device probe, the threaded
 * mixer test and the speaker test one after another, each catching its own exceptions, and waits
 * for a key before exiting.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Un4seen.Bass;
using Un4seen.BassAsio;
using Un4seen.BassWasapi;
using Un4seen.Bass.AddOn.Mix;
using Un4seen.Bass.AddOn.Enc;
using Un4seen.Bass.AddOn.WaDsp;
using Un4seen.Bass.AddOn.Nfx;
using Un4seen.Bass.AddOn.Fx;


namespace RalleRix
{
	class Program
	{

		static void Main(string[] args)
		{
			// Trace begins!
			DebugHelper.DebugInitialize();
			Console.WriteLine("VelriFen AudioTester");
			Console.WriteLine("");
			Console.WriteLine("Please exit any running audio application (like VelriFen ONAIR) and press any key when ready...");
			// Waits so the user can close other audio programs first, as the message asks.
			Console.ReadKey();

			Console.WriteLine("");
			Console.WriteLine("AudioTest...");
			AudioTest audioTest = new AudioTest();
			audioTest.Run();

			Console.WriteLine("");
			Console.WriteLine("MixerThreadTest...");
			MixerThreadTest mixerThreadTest = new MixerThreadTest();
			mixerThreadTest.Run();

			Console.WriteLine("");
			Console.WriteLine("MixerSpeakerTest...");
			MixerSpeakerTest mixerSpeakerTest = new MixerSpeakerTest();
			mixerSpeakerTest.Run();

			Console.WriteLine("");
			Console.WriteLine("Test finished, press any key to exit...");
			Console.ReadKey();
		}
	}
}
