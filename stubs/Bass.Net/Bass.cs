// Stand-in of the audio library's managed wrapper (namespace Un4seen.Bass): only the members this
// project calls, written from those callers; native calls go to stubs/bass through DllImport("bass").
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Un4seen.Bass
{
	[Flags]
	public enum BASSFlag
	{
		BASS_DEFAULT = 0,
		BASS_SAMPLE_FLOAT = 0x100,
		BASS_MIXER_RESUME = 0x1000,
		BASS_MIXER_FILTER = 0x1000,
		BASS_MIXER_BUFFER = 0x2000,
		BASS_MIXER_NONSTOP = 0x20000,
		BASS_STREAM_DECODE = 0x200000,
		BASS_MIXER_DOWNMIX = 0x400000,
		BASS_SPEAKER_FRONT = 0x1000000,
		BASS_SPEAKER_REAR = 0x2000000,
		BASS_SPEAKER_CENLFE = 0x3000000,
		BASS_SPEAKER_REAR2 = 0x4000000,
	}

	[Flags]
	public enum BASSInit
	{
		BASS_DEVICE_DEFAULT = 0,
		BASS_DEVICE_SPEAKERS = 8,
	}

	[Flags]
	public enum BASSInput
	{
		BASS_INPUT_NONE = 0,
		BASS_INPUT_OFF = 0x10000,
		BASS_INPUT_ON = 0x20000,
	}

	public enum BASSConfig
	{
		BASS_CONFIG_BUFFER = 0,
		BASS_CONFIG_UPDATEPERIOD = 1,
		BASS_CONFIG_CURVE_VOL = 7,
		BASS_CONFIG_CURVE_PAN = 8,
		BASS_CONFIG_FLOATDSP = 9,
		BASS_CONFIG_NET_PLAYLIST = 21,
		BASS_CONFIG_UPDATETHREADS = 24,
		BASS_CONFIG_VISTA_TRUEPOS = 30,
		BASS_CONFIG_CD_AUTOSPEED = 0x10003,
	}

	/// <summary>
	/// Effect types; MixerThreadTest casts its type number directly.
	/// </summary>
	public enum BASSFXType
	{
	}

	public enum BASSError
	{
		BASS_OK = 0,
	}

	/// <summary>
	/// One output or recording device.
	/// </summary>
	public class BASS_DEVICEINFO
	{
		public string name;
		public string driver;
		public int flags;

		public bool IsEnabled => (flags & 1) != 0;

		public override string ToString() => name;
	}

	[StructLayout(LayoutKind.Sequential)]
	public class BASS_INFO
	{
		public int flags;
		public int minbuf;
		public int dsver;
		public int latency;
		public int initflags;
		public int speakers;
		public int freq;
	}

	[StructLayout(LayoutKind.Sequential)]
	public class BASS_RECORDINFO
	{
		public int flags;
		public int formats;
		public int inputs;
		public int singlein;
		public int freq;
	}

	public class BASS_PLUGINFORM
	{
		public int ctype;
		public string name;
		public string exts;
	}

	public class BASS_PLUGININFO
	{
		public int version;
		public BASS_PLUGINFORM[] formats;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct NativeDeviceInfo
	{
		public IntPtr name;
		public IntPtr driver;
		public int flags;
	}

	/// <summary>
	/// The core library's calls.
	/// </summary>
	public sealed class Bass
	{
		public const int BASSVERSION = 0x204;

		[DllImport("bass")]
		public static extern int BASS_GetVersion();

		[DllImport("bass")]
		public static extern BASSError BASS_ErrorGetCode();

		[DllImport("bass", EntryPoint = "BASS_SetConfig")]
		public static extern bool BASS_SetConfig(BASSConfig option, int newValue);

		public static bool BASS_SetConfig(BASSConfig option, bool newValue)
		{
			return BASS_SetConfig(option, newValue ? 1 : 0);
		}

		[DllImport("bass")]
		public static extern bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win);

		[DllImport("bass")]
		public static extern bool BASS_Free();

		[DllImport("bass")]
		public static extern bool BASS_SetDevice(int device);

		[DllImport("bass")]
		public static extern bool BASS_GetInfo([In, Out] BASS_INFO info);

		public static BASS_INFO BASS_GetInfo()
		{
			BASS_INFO info = new BASS_INFO();
			return BASS_GetInfo(info) ? info : null;
		}

		[DllImport("bass")]
		private static extern bool BASS_GetDeviceInfo(int device, out NativeDeviceInfo info);

		[DllImport("bass")]
		private static extern bool BASS_RecordGetDeviceInfo(int device, out NativeDeviceInfo info);

		internal delegate bool DeviceInfoGetter(int device, out NativeDeviceInfo info);

		/// <summary>
		/// Reads device infos from 0 up until the getter fails.
		/// </summary>
		internal static BASS_DEVICEINFO[] GetDeviceInfos(DeviceInfoGetter getter)
		{
			List<BASS_DEVICEINFO> list = new List<BASS_DEVICEINFO>();
			NativeDeviceInfo info;
			while (getter(list.Count, out info))
			{
				list.Add(new BASS_DEVICEINFO { name = Marshal.PtrToStringAnsi(info.name), driver = Marshal.PtrToStringAnsi(info.driver), flags = info.flags });
			}
			return list.ToArray();
		}

		public static BASS_DEVICEINFO[] BASS_GetDeviceInfos() => GetDeviceInfos(BASS_GetDeviceInfo);

		public static int BASS_GetDeviceCount() => BASS_GetDeviceInfos().Length;

		public static BASS_DEVICEINFO[] BASS_RecordGetDeviceInfos() => GetDeviceInfos(BASS_RecordGetDeviceInfo);

		public static int BASS_RecordGetDeviceCount() => BASS_RecordGetDeviceInfos().Length;

		[DllImport("bass")]
		public static extern bool BASS_RecordInit(int device);

		[DllImport("bass")]
		public static extern bool BASS_RecordFree();

		[DllImport("bass")]
		public static extern bool BASS_RecordSetDevice(int device);

		[DllImport("bass")]
		public static extern bool BASS_RecordGetInfo([In, Out] BASS_RECORDINFO info);

		public static BASS_RECORDINFO BASS_RecordGetInfo()
		{
			BASS_RECORDINFO info = new BASS_RECORDINFO();
			return BASS_RecordGetInfo(info) ? info : null;
		}

		[DllImport("bass", EntryPoint = "BASS_RecordGetInputName")]
		private static extern IntPtr BASS_RecordGetInputNamePtr(int input);

		public static string BASS_RecordGetInputName(int input) => Marshal.PtrToStringAnsi(BASS_RecordGetInputNamePtr(input));

		[DllImport("bass", EntryPoint = "BASS_RecordGetInput")]
		private static extern int BASS_RecordGetInputFlags(int input, IntPtr volume);

		public static BASSInput BASS_RecordGetInput(int input)
		{
			int flags = BASS_RecordGetInputFlags(input, IntPtr.Zero);
			return flags == -1 ? BASSInput.BASS_INPUT_NONE : (BASSInput)(flags & 0xFF0000);
		}

		[DllImport("bass", EntryPoint = "BASS_PluginLoad")]
		private static extern int BASS_PluginLoad(string file, int flags);

		public static int BASS_PluginLoad(string file) => BASS_PluginLoad(file, 0);

		[DllImport("bass")]
		public static extern bool BASS_PluginFree(int handle);

		/// <summary>
		/// Loads every *.dll in the folder whose name (without extension) is not in exclude; null
		/// when the folder is missing or nothing loads.
		/// </summary>
		public static Dictionary<int, string> BASS_PluginLoadDirectory(string dir, List<string> exclude)
		{
			if (!Directory.Exists(dir))
				return null;
			Dictionary<int, string> loaded = new Dictionary<int, string>();
			foreach (string file in Directory.GetFiles(dir, "*.dll"))
			{
				string name = Path.GetFileNameWithoutExtension(file);
				if (exclude != null && exclude.Exists(e => string.Equals(e, name, StringComparison.OrdinalIgnoreCase)))
					continue;
				int handle = BASS_PluginLoad(file);
				if (handle != 0)
					loaded.Add(handle, file);
			}
			return loaded.Count > 0 ? loaded : null;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct NativePluginInfo
		{
			public int version;
			public int formatc;
			public IntPtr formats;
		}

		[DllImport("bass", EntryPoint = "BASS_PluginGetInfo")]
		private static extern IntPtr BASS_PluginGetInfoPtr(int handle);

		public static BASS_PLUGININFO BASS_PluginGetInfo(int handle)
		{
			IntPtr p = BASS_PluginGetInfoPtr(handle);
			if (p == IntPtr.Zero)
				return null;
			NativePluginInfo info = (NativePluginInfo)Marshal.PtrToStructure(p, typeof(NativePluginInfo));
			BASS_PLUGININFO result = new BASS_PLUGININFO { version = info.version, formats = new BASS_PLUGINFORM[info.formatc] };
			int size = 8 + 2 * IntPtr.Size;
			for (int i = 0; i < info.formatc; i++)
			{
				IntPtr f = info.formats + i * size;
				result.formats[i] = new BASS_PLUGINFORM
				{
					ctype = Marshal.ReadInt32(f),
					name = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(f + IntPtr.Size)),
					exts = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(f + 2 * IntPtr.Size)),
				};
			}
			return result;
		}

		[DllImport("bass", EntryPoint = "BASS_StreamCreateFile")]
		private static extern int BASS_StreamCreateFile(bool mem, string file, long offset, long length, BASSFlag flags);

		public static int BASS_StreamCreateFile(string file, long offset, long length, BASSFlag flags)
		{
			return BASS_StreamCreateFile(false, file, offset, length, flags);
		}

		[DllImport("bass")]
		public static extern bool BASS_StreamFree(int handle);

		[DllImport("bass")]
		public static extern int BASS_ChannelGetData(int handle, [In, Out] byte[] buffer, int length);

		[DllImport("bass")]
		public static extern bool BASS_ChannelPlay(int handle, bool restart);

		[DllImport("bass")]
		public static extern int BASS_ChannelSetFX(int handle, BASSFXType type, int priority);

		[DllImport("bass")]
		public static extern bool BASS_ChannelRemoveFX(int handle, int fx);
	}

	/// <summary>
	/// Helpers with no native twin.
	/// </summary>
	public sealed class Utils
	{
		public static int HighWord(int dWord) => (dWord >> 16) & 0xFFFF;

		/// <summary>
		/// Builds an open-file filter: first all extensions together under allFormatName, then one
		/// entry a format; with includeBASS the core library's own WAV comes first.
		/// </summary>
		public static string BASSAddOnGetSupportedFileFilter(Dictionary<int, string> plugins, string allFormatName, bool includeBASS)
		{
			List<string> all = new List<string>();
			StringBuilder entries = new StringBuilder();
			// With includeBASS this stub adds only WAV, while Bass.Net also lists the other
			// formats the core library reads itself, such as MP3, MP2, MP1, OGG and AIFF.
			if (includeBASS)
			{
				all.Add("*.wav");
				entries.Append("|WAVE Audio (*.wav)|*.wav");
			}
			if (plugins != null)
			{
				foreach (int handle in plugins.Keys)
				{
					BASS_PLUGININFO info = Bass.BASS_PluginGetInfo(handle);
					if (info == null)
						continue;
					foreach (BASS_PLUGINFORM form in info.formats)
					{
						all.Add(form.exts);
						entries.Append($"|{form.name} ({form.exts})|{form.exts}");
					}
				}
			}
			return allFormatName + "|" + string.Join(";", all) + entries;
		}
	}
}
