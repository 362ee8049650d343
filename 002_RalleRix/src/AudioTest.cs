/*
 * Probes the audio setup through BASS and its add-ons. AudioInit checks the library versions,
 * loads plug-ins and sets global BASS options. It then opens each DirectSound, ASIO and recording
 * device in turn, stores its capabilities in the static arrays and closes it again, and sorts the
 * WASAPI devices into input and output lists. AudioFree undoes this: it frees the Winamp DSP layer
 * and the plug-ins, then frees every BASS, ASIO and recording device by index. Run calls the two
 * in that order; all results live in static fields, so each AudioInit call overwrites them.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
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
	#region class WASAPI_DEVICE
	/// <summary>
	/// Pairs a WASAPI device's info with its position in the array from BASS_WASAPI_GetDeviceInfos;
	/// AudioInit passes the loop index as that position.
	/// </summary>
	public class WASAPI_DEVICE
	{
		public BASS_WASAPI_DEVICEINFO WasapiDeviceInfo;
		public int Device;

		public WASAPI_DEVICE(BASS_WASAPI_DEVICEINFO wasapiDeviceInfo, int device)
		{
			WasapiDeviceInfo = wasapiDeviceInfo;
			Device = device;
		}

		public override string ToString()
		{
			// Shows the device name followed, in parentheses, by the text of its type value with
			// the first 17 characters cut off.
			return $"{WasapiDeviceInfo.name} ({WasapiDeviceInfo.type.ToString().Substring(17)})";
		}
	}
	#endregion

	#region class AudioTest
	class AudioTest
	{
		public static BASS_DEVICEINFO[] Devices;
		public static BASS_INFO[] DeviceInfo;
		public static BASS_WASAPI_DEVICEINFO[] WasapiDevices;
		public static BASS_ASIO_DEVICEINFO[] AsioDevices;
		public static BASS_ASIO_INFO[] AsioDeviceInfo;
		/// <summary>
		/// One channel-info array per ASIO device, outputs here and inputs below; the inner array
		/// stays null for a device that failed to open.
		/// </summary>
		public static BASS_ASIO_CHANNELINFO[][] AsioOutputChannelInfo;
		public static BASS_ASIO_CHANNELINFO[][] AsioInputChannelInfo;
		public static BASS_DEVICEINFO[] RecordingDevices;
		public static BASS_RECORDINFO[] RecordingDeviceInfo;
		public static string[][] RecordingDeviceInputs;
		public static int[] RecordingDefaultInput;
		/// <summary>
		/// Maps each loaded plug-in handle to its file path; null until AudioInit loads plug-ins,
		/// and null again after AudioFree frees them.
		/// </summary>
		public static Dictionary<int, string> LoadedBassPlugIns = null;
		public static List<BASS_PLUGININFO> LoadedBassPlugInInfo = null;
		public static List<WASAPI_DEVICE> WasapiOutputDevices = new List<WASAPI_DEVICE>();
		public static List<WASAPI_DEVICE> WasapiInputDevices = new List<WASAPI_DEVICE>();

		public static string FileFilter = string.Empty;

		public AudioTest()
		{
		}

		public void Run()
		{
			try
			{
				// Test
				Bass.BASS_ErrorGetCode();
				// Any exception from initialisation or cleanup is logged and swallowed, so the later
				// tests still run.
				Thread.Sleep(1000);
				Console.WriteLine("");

				// AudioFree runs even when AudioInit returned early, which is why it checks each
				// static field for null before freeing.
				AudioInit();
				AudioFree();
			}
			catch (Exception e)
			{
				DebugHelper.DebugExceptionHandler(this, e);
			}
		}

		public void AudioInit()
		{
			// Any library whose major version does not match ends AudioInit here, before plug-ins
			// are loaded or devices probed, and the device arrays stay null.
			if (Utils.HighWord(Bass.BASS_GetVersion()) != Bass.BASSVERSION) // Wrong Version
				return;
			if (Utils.HighWord(BassAsio.BASS_ASIO_GetVersion()) != 258) // Wrong Version
				return;
			if (Utils.HighWord(BassWasapi.BASS_WASAPI_GetVersion()) != Bass.BASSVERSION) // Wrong Version
				return;
			if (Utils.HighWord(BassFx.BASS_FX_GetVersion()) != Bass.BASSVERSION) // Wrong Version
				return;
			if (Utils.HighWord(BassMix.BASS_Mixer_GetVersion()) != Bass.BASSVERSION) // Wrong Version
				return;
			if (Utils.HighWord(BassEnc.BASS_Encode_GetVersion()) != Bass.BASSVERSION) // Wrong Version
				return;
			if (Utils.HighWord(BassWaDsp.BASS_WADSP_GetVersion()) != Bass.BASSVERSION) // Wrong Version
				return;

			// basswma is loaded from the program folder on its own and is excluded from the AddOns
			// folder scan below, so only this copy is loaded.
			string basswma_file = System.IO.Path.Combine(Application.StartupPath, "basswma.dll");

			int basswma_plugin = Bass.BASS_PluginLoad(basswma_file);

			// PlugIns in the "AddOns" directory which should not be loaded (without the ".dll")
			var addon_directory_plugins_to_skip = new List<string> { "basswma" };


			string add_ons = System.IO.Path.Combine(Application.StartupPath, "AddOns");



			// allow to play supported "AddOns" file formats
			LoadedBassPlugIns = Bass.BASS_PluginLoadDirectory(add_ons, addon_directory_plugins_to_skip);
			if (LoadedBassPlugIns != null)
			{
				if (basswma_plugin > 0)
					LoadedBassPlugIns.Add(basswma_plugin, basswma_file); // so it is freed together with the other PlugIns
				LoadedBassPlugInInfo = new List<BASS_PLUGININFO>(LoadedBassPlugIns.Count);
				FileFilter = Utils.BASSAddOnGetSupportedFileFilter(LoadedBassPlugIns, "All supported Audio Files", true);
				foreach (int p in LoadedBassPlugIns.Keys)
				{
					LoadedBassPlugInInfo.Add(Bass.BASS_PluginGetInfo(p));
				}
			}


			// This check comes after the plug-ins are loaded, so an early return here still leaves
			// them listed for AudioFree to free.
			if (Utils.HighWord(BassNfx.BASS_NFX_GetVersion()) != Bass.BASSVERSION) // Wrong Version
				return;

			// Sets a 200 ms playback buffer refreshed every 20 ms by two update threads, before
			// any device is opened below.
			Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_BUFFER, 200);
			Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_UPDATEPERIOD, 20);
			Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_UPDATETHREADS, 2);
			Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_FLOATDSP, true);
			Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_NET_PLAYLIST, 1);
			Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_CD_AUTOSPEED, true);
			Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_VISTA_TRUEPOS, true);
			Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_CURVE_VOL, false); // linear volume curve
			Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_CURVE_PAN, false); // linear panning curve

			// Global Device List & Services
			bool dsound;
			int i;
			int numdevices;           // Number of Devices in each System
			bool ds8_present = false; // Present DS Version 8 or higher?
			bool ds7_present = false; // Present DS Version 7 or higher?

			Devices = Bass.BASS_GetDeviceInfos();
			AsioDevices = BassAsio.BASS_ASIO_GetDeviceInfos();
			WasapiDevices = BassWasapi.BASS_WASAPI_GetDeviceInfos();
			RecordingDevices = Bass.BASS_RecordGetDeviceInfos();

			dsound = false;
			i = 0;
			numdevices = Devices.Length;
			// Initialising all Directsound Devices
			DeviceInfo = new BASS_INFO[numdevices];
			ds8_present = true;
			ds7_present = true;
			// Each DirectSound device is opened, queried and closed in turn, because BASS_GetInfo
			// reports on the current device only. An exception on one device is swallowed, so the
			// remaining devices are still probed.
			for (int d = 0; d < numdevices; d++)
			{

				bool bassinit = true;
				try
				{
					bassinit = Bass.BASS_Init(d, 44100, BASSInit.BASS_DEVICE_DEFAULT, IntPtr.Zero);
					if (!bassinit || !Devices[d].IsEnabled)
					{
						DeviceInfo[d] = null;
						Devices[d].name = $"ERROR N/A: {Devices[d].name}";
					}
					else
					{
						DeviceInfo[d] = Bass.BASS_GetInfo();
						dsound = true;
						if (DeviceInfo[d].dsver > 8)
							ds8_present = true;
						if (DeviceInfo[d].dsver > 7)
							ds7_present = true;
					}

					// An opened device 0 stays open after this loop; every other opened device is
					// freed here, and AudioFree later frees all of them by index.
					if (bassinit && d != 0)
						Bass.BASS_Free();
				}
				catch
				{
				}
			}
			i += numdevices;


			numdevices = AsioDevices.Length;
			AsioDeviceInfo = new BASS_ASIO_INFO[numdevices];
			AsioOutputChannelInfo = new BASS_ASIO_CHANNELINFO[numdevices][];
			AsioInputChannelInfo = new BASS_ASIO_CHANNELINFO[numdevices][];
			for (int d = 0; d < numdevices; d++)
			{

				bool bassinit = true;
				try
				{
					// BASS_ASIO_ChannelGetInfo reads from the device just initialised, so both
					// channel lists are filled before BASS_ASIO_Free below; a device with 8
					// outputs and 2 inputs yields arrays of 8 and 2 entries.
					bassinit = BassAsio.BASS_ASIO_Init(d, BASSASIOInit.BASS_ASIO_THREAD);
					if (!bassinit)
					{
						AsioDeviceInfo[d] = null;
						AsioDevices[d].name = $"ERROR N/A: {AsioDevices[d].name}";
					}
					else
					{
						AsioDeviceInfo[d] = BassAsio.BASS_ASIO_GetInfo();
						dsound = true;
						AsioOutputChannelInfo[d] = new BASS_ASIO_CHANNELINFO[AsioDeviceInfo[d].outputs];
						for (int i2 = 0; i2 < AsioDeviceInfo[d].outputs; i2++)
							AsioOutputChannelInfo[d][i2] = BassAsio.BASS_ASIO_ChannelGetInfo(false, i2);
						AsioInputChannelInfo[d] = new BASS_ASIO_CHANNELINFO[AsioDeviceInfo[d].inputs];
						for (int i2 = 0; i2 < AsioDeviceInfo[d].inputs; i2++)
							AsioInputChannelInfo[d][i2] = BassAsio.BASS_ASIO_ChannelGetInfo(true, i2);
					}

					if (bassinit)
						BassAsio.BASS_ASIO_Free();
				}
				catch
				{
				}
			}
			i += numdevices;


			numdevices = RecordingDevices.Length;
			RecordingDeviceInfo = new BASS_RECORDINFO[numdevices];
			RecordingDeviceInputs = new string[numdevices][];
			RecordingDefaultInput = new int[numdevices];
			for (int d = 0; d < numdevices; d++)
			{

				bool bassinit = true;
				try
				{
					bassinit = Bass.BASS_RecordInit(d);
					if (!bassinit || !RecordingDevices[d].IsEnabled)
					{
						RecordingDeviceInfo[d] = null;
						RecordingDevices[d].name = $"ERROR N/A: {RecordingDevices[d].name}";
					}
					else
					{
						RecordingDeviceInfo[d] = Bass.BASS_RecordGetInfo();
						RecordingDeviceInputs[d] = new string[RecordingDeviceInfo[d].inputs];
						for (int i2 = 0; i2 < RecordingDeviceInfo[d].inputs; i2++)
						{
							RecordingDeviceInputs[d][i2] = Bass.BASS_RecordGetInputName(i2);
							// Keeps the last input not reported as off; the value stays 0 when every
							// input is off.
							if ((Bass.BASS_RecordGetInput(i2) & BASSInput.BASS_INPUT_OFF) == 0)
								RecordingDefaultInput[d] = i2;
						}
					}

					if (bassinit)
						Bass.BASS_RecordFree();
				}
				catch
				{
				}
			}
			i += numdevices;


			numdevices = WasapiDevices.Length;
			// Both lists are cleared first, so a second AudioInit rebuilds them without
			// duplicates. WASAPI devices are only read from the info list, never opened, so
			// nothing here needs freeing.
			WasapiInputDevices.Clear();
			WasapiOutputDevices.Clear();
			for (int d = 0; d < numdevices; d++)
			{

				try
				{
					if (!WasapiDevices[d].IsEnabled) // mark disabled devices and skip it
						WasapiDevices[d].name = $"ERROR N/A: {WasapiDevices[d].name}";
					else
					{
						// A device that supports recording goes to the input list only; every
						// other enabled device goes to the output list, each keeping its index d.
						if (WasapiDevices[d].SupportsRecording) // file appropriate device as input or output
							WasapiInputDevices.Add(new WASAPI_DEVICE(WasapiDevices[d], d));
						else
							WasapiOutputDevices.Add(new WASAPI_DEVICE(WasapiDevices[d], d));
					}
				}
				catch
				{
				}
			}

			BassWaDsp.BASS_WADSP_Init(IntPtr.Zero);

		}

		/// <summary>
		/// Frees in the reverse of AudioInit's setup: DSP layer, plug-ins, then devices. The device
		/// loops use the counts BASS reports now rather than the array lengths, and each runs only
		/// if AudioInit got as far as reading that device list.
		/// </summary>
		public static void AudioFree()
		{
			// Release BASS
			BassWaDsp.BASS_WADSP_Free();

			if (LoadedBassPlugIns != null)
			{
				foreach (int p in LoadedBassPlugIns.Keys)
					Bass.BASS_PluginFree(p);
				LoadedBassPlugIns.Clear();
				LoadedBassPlugIns = null;
			}

			if (LoadedBassPlugInInfo != null)
			{
				LoadedBassPlugInInfo.Clear();
				LoadedBassPlugInInfo = null;
			}

			int numdevices = 0;

			// free all temporary devices
			if (AsioDevices != null)
			{
				numdevices = BassAsio.BASS_ASIO_GetDeviceCount();
				for (int i = 0; i < numdevices; i++)
				{
					BassAsio.BASS_ASIO_SetDevice(i);
					BassAsio.BASS_ASIO_Stop();
					BassAsio.BASS_ASIO_Free();
				}
			}

			if (Devices != null)
			{
				numdevices = Bass.BASS_GetDeviceCount();
				for (int i = 0; i < numdevices; i++)
				{
					Bass.BASS_SetDevice(i);
					Bass.BASS_Free();
				}
			}

			if (RecordingDevices != null)
			{
				numdevices = Bass.BASS_RecordGetDeviceCount();
				for (int i = 0; i < numdevices; i++)
				{
					Bass.BASS_RecordSetDevice(i);
					Bass.BASS_RecordFree();
				}
			}
		}
	}
	#endregion
}
