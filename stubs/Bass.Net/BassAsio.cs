// Stand-in of the audio library's managed wrapper for ASIO (namespace Un4seen.BassAsio): only the
// members this project calls, written from those callers; native calls go to stubs/bass.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Un4seen.BassAsio
{
	[Flags]
	public enum BASSASIOInit
	{
		BASS_ASIO_DEFAULT = 0,
		BASS_ASIO_THREAD = 1,
	}

	public class BASS_ASIO_DEVICEINFO
	{
		public string name;
		public string driver;

		public override string ToString() => name;
	}

	public class BASS_ASIO_INFO
	{
		public string name;
		public int version;
		public int inputs;
		public int outputs;
		public int bufmin;
		public int bufmax;
		public int bufpref;
		public int bufgran;
	}

	public class BASS_ASIO_CHANNELINFO
	{
		public int group;
		public int format;
		public string name;
	}

	public sealed class BassAsio
	{
		[StructLayout(LayoutKind.Sequential)]
		private struct NativeDeviceInfo
		{
			public IntPtr name;
			public IntPtr driver;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct NativeInfo
		{
			public IntPtr name;
			public int version, inputs, outputs, bufmin, bufmax, bufpref, bufgran;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct NativeChannelInfo
		{
			public int group, format;
			public IntPtr name;
		}

		/// <summary>
		/// Every ASIO call here imports from the core "bass" library, unlike the real wrapper,
		/// which binds to its own ASIO add-on library.
		/// </summary>
		[DllImport("bass")]
		public static extern int BASS_ASIO_GetVersion();

		[DllImport("bass")]
		private static extern bool BASS_ASIO_GetDeviceInfo(int device, out NativeDeviceInfo info);

		public static BASS_ASIO_DEVICEINFO[] BASS_ASIO_GetDeviceInfos()
		{
			List<BASS_ASIO_DEVICEINFO> list = new List<BASS_ASIO_DEVICEINFO>();
			NativeDeviceInfo info;
			while (BASS_ASIO_GetDeviceInfo(list.Count, out info))
			{
				list.Add(new BASS_ASIO_DEVICEINFO { name = Marshal.PtrToStringAnsi(info.name), driver = Marshal.PtrToStringAnsi(info.driver) });
			}
			return list.ToArray();
		}

		public static int BASS_ASIO_GetDeviceCount() => BASS_ASIO_GetDeviceInfos().Length;

		[DllImport("bass")]
		public static extern bool BASS_ASIO_Init(int device, BASSASIOInit flags);

		[DllImport("bass")]
		public static extern bool BASS_ASIO_Free();

		[DllImport("bass")]
		public static extern bool BASS_ASIO_SetDevice(int device);

		[DllImport("bass")]
		public static extern bool BASS_ASIO_Stop();

		[DllImport("bass")]
		private static extern bool BASS_ASIO_GetInfo(out NativeInfo info);

		public static BASS_ASIO_INFO BASS_ASIO_GetInfo()
		{
			NativeInfo info;
			if (!BASS_ASIO_GetInfo(out info))
				return null;
			return new BASS_ASIO_INFO { name = Marshal.PtrToStringAnsi(info.name), version = info.version, inputs = info.inputs, outputs = info.outputs, bufmin = info.bufmin, bufmax = info.bufmax, bufpref = info.bufpref, bufgran = info.bufgran };
		}

		[DllImport("bass")]
		private static extern bool BASS_ASIO_ChannelGetInfo(bool input, int channel, out NativeChannelInfo info);

		public static BASS_ASIO_CHANNELINFO BASS_ASIO_ChannelGetInfo(bool input, int channel)
		{
			NativeChannelInfo info;
			if (!BASS_ASIO_ChannelGetInfo(input, channel, out info))
				return null;
			return new BASS_ASIO_CHANNELINFO { group = info.group, format = info.format, name = Marshal.PtrToStringAnsi(info.name) };
		}
	}
}
