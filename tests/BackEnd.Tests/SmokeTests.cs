using Xunit;

namespace BackEnd.Tests
{
	public class SmokeTests
	{
		[Fact]
		public void Version()
		{
			Assert.Equal(0x0204, Un4seen.Bass.Utils.HighWord(Un4seen.Bass.AddOn.Nfx.BassNfx.BASS_NFX_GetVersion()));
		}
	}
}
