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
	/// The add-on's settings object that MixerThreadTest makes in each thread; it keeps only its
	/// channel count.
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
