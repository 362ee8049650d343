using System;

namespace Un4seen.Bass.AddOn.Nfx
{
	/// <summary>
	/// The name under which RalleRix reaches this library.
	/// </summary>
	public sealed class BassNfx
	{
		/// <summary>
		/// The library's version, as Nfx.Version reports it.
		/// </summary>
		public static int BASS_NFX_GetVersion()
		{
			return BASS_NFX.Nfx.Version;
		}
	}

	/// <summary>
	/// Per-thread processing settings of the add-on; only its channel count is kept.
	/// </summary>
	public class BASS_NFX_PLM
	{
		public int chans;

		public BASS_NFX_PLM(int chans)
		{
			this.chans = chans;
		}
	}
}
