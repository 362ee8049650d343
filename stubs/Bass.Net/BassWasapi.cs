// Stand-in of the audio library's managed wrapper for WASAPI (namespace Un4seen.BassWasapi): only
// the members this project calls, written from those callers; native calls go to stubs/bass.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Un4seen.BassWasapi
{
	public enum BASSWASAPIDeviceType
	{
		BASS_WASAPI_TYPE_SPEAKERS = 1,
		BASS_WASAPI_TYPE_MICROPHONE = 4,
	}

	public class BASS_WASAPI_DEVICEINFO
	{
		public string name;
		public string id;
		public BASSWASAPIDeviceType type;
		public int flags;
		public float minperiod;
		public float defperiod;
		public int mixfreq;
		public int mixchans;

		public bool IsEnabled => (flags & 1) != 0;

		public bool SupportsRecording => (flags & 0x10) != 0;

		public override string ToString() => name;
	}

	public sealed class BassWasapi
	{
		[StructLayout(LayoutKind.Sequential)]
		private struct NativeDeviceInfo
		{
			public IntPtr name;
			public IntPtr id;
			public int type, flags;
			public float minperiod, defperiod;
			public int mixfreq, mixchans;
		}

		/// <summary>
		/// Imports from "bass", while the real wrapper uses its separate WASAPI add-on library.
		/// </summary>
		[DllImport("bass")]
		public static extern int BASS_WASAPI_GetVersion();

		[DllImport("bass")]
		private static extern bool BASS_WASAPI_GetDeviceInfo(int device, out NativeDeviceInfo info);

		public static BASS_WASAPI_DEVICEINFO[] BASS_WASAPI_GetDeviceInfos()
		{
			List<BASS_WASAPI_DEVICEINFO> list = new List<BASS_WASAPI_DEVICEINFO>();
			NativeDeviceInfo i;
			while (BASS_WASAPI_GetDeviceInfo(list.Count, out i))
			{
				list.Add(new BASS_WASAPI_DEVICEINFO { name = Marshal.PtrToStringAnsi(i.name), id = Marshal.PtrToStringAnsi(i.id), type = (BASSWASAPIDeviceType)i.type, flags = i.flags, minperiod = i.minperiod, defperiod = i.defperiod, mixfreq = i.mixfreq, mixchans = i.mixchans });
			}
			return list.ToArray();
		}
	}
}
