using System;

namespace BASS_NFX
{
	/// <summary>
	/// Static entry point exposing the version of this wrapper library.
	/// </summary>
	public class Nfx
	{
		/// <summary>
		/// Version of the BASS_NFX library.
		/// </summary>
		public static int Version
		{
			get
			{
				// Fixed constant compiled into the wrapper, so it reports the managed side only
				// and never queries a native module.
				return 0x02040000;
			}
		}
	}
}
