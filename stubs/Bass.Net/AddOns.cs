// Stand-in of the audio library's managed wrapper for its add-ons (mixer, encoder, WADSP, FX): only
// the members this project calls, written from those callers; native calls go to stubs/bass.
using System;
using System.Runtime.InteropServices;

namespace Un4seen.Bass.AddOn.Mix
{
	public sealed class BassMix
	{
		/// <summary>
		/// This stub imports from the core "bass" library, while the real wrapper binds each add-on
		/// to its own native library.
		/// </summary>
		[DllImport("bass")]
		public static extern int BASS_Mixer_GetVersion();

		[DllImport("bass")]
		public static extern int BASS_Mixer_StreamCreate(int freq, int chans, BASSFlag flags);

		[DllImport("bass")]
		public static extern bool BASS_Mixer_StreamAddChannel(int handle, int channel, BASSFlag flags);

		[DllImport("bass")]
		public static extern bool BASS_Mixer_ChannelRemove(int handle);

		[DllImport("bass")]
		public static extern int BASS_Split_StreamCreate(int channel, BASSFlag flags, int[] chanmap);
	}
}

namespace Un4seen.Bass.AddOn.Enc
{
	public sealed class BassEnc
	{
		[DllImport("bass")]
		public static extern int BASS_Encode_GetVersion();
	}
}

namespace Un4seen.Bass.AddOn.WaDsp
{
	public sealed class BassWaDsp
	{
		[DllImport("bass")]
		public static extern int BASS_WADSP_GetVersion();

		[DllImport("bass")]
		public static extern bool BASS_WADSP_Init(IntPtr win);

		[DllImport("bass")]
		public static extern bool BASS_WADSP_Free();
	}
}

namespace Un4seen.Bass.AddOn.Fx
{
	public sealed class BassFx
	{
		[DllImport("bass")]
		public static extern int BASS_FX_GetVersion();
	}
}

namespace Un4seen.Bass.AddOn.Wma
{
	[Flags]
	public enum BASSWMAEncode
	{
		BASS_WMA_ENCODE_DEFAULT = 0,
	}

	public sealed class BassWma
	{
		[DllImport("bass")]
		public static extern int BASS_WMA_EncodeOpenFile(int freq, int chans, BASSWMAEncode flags, int bitrate, string file);

		[DllImport("bass")]
		public static extern bool BASS_WMA_EncodeClose(int handle);
	}
}
