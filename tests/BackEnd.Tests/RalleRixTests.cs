using System;
using System.IO;
using System.Linq;
using Xunit;

namespace BackEnd.Tests
{
	public class RalleRixTests
	{
		[Fact]
		public void AudioInitProbesEveryStandInDevice()
		{
			string[] lines = Child.Run("audioinit").Split('\n');
			Assert.Equal("No sound|Default|Line in (stand-in)|ASIO stand-in", lines[0]);
			Assert.Equal("2|1|1|2", lines[1]);
			Assert.Equal("Out 1|Out 2|In 1|In 2|Line in", lines[2]);
			Assert.Equal("Speakers (stand-in) (SPEAKERS)|Microphone (stand-in) (MICROPHONE)", lines[3]);
			Assert.StartsWith("All supported Audio Files|*.wav;", lines[4]);
			Assert.Contains("*.flac", lines[4]);
			Assert.Contains("*.wma", lines[4]);
		}

		[Fact]
		public void MixerThreadTestKeepsPullingWithoutErrorsThenEndsItsWorkers()
		{
			// The expected text says the worker is still alive with 0 errors after 4 s, that it
			// joins within 15 s, and that the error counter is still 0 300 ms later.
			Assert.Equal("True 0\nTrue\n0", Child.Run("mixerthread").Trim());
		}
	

		/// <summary>
		/// RMS of each speaker pair of a 32-bit float WAV the stand-in device wrote, in a window.
		/// </summary>
		static double[] PairLevels(string wav, double from, double to)
		{
			byte[] data = File.ReadAllBytes(wav);
			// A canonical WAV header holds the channel count at byte 22 and the sample rate at
			// byte 24; samples start at byte 44.
			int chans = BitConverter.ToInt16(data, 22), rate = BitConverter.ToInt32(data, 24);
			double[] sum = new double[chans / 2];
			int first = (int)(from * rate), last = (int)(to * rate);
			for (int f = first; f < last; f++)
				for (int c = 0; c < chans; c++)
				{
					double v = BitConverter.ToSingle(data, 44 + (f * chans + c) * 4);
					sum[c / 2] += v * v;
				}
			// Each pair adds two squared samples per frame, hence the divisor 2 * (last - first);
			// 8 channels give 4 pairs.
			return sum.Select(s => Math.Sqrt(s / (2 * (last - first)))).ToArray();
		}

		[Fact]
		public void MixerSpeakerTestPlaysEachPairInTurn()
		{
			string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
			Child.Run("speakers", dir);
			string wav = Path.Combine(dir, "device1.wav");
			// 32 bytes per frame are 8 float channels, and 118 * 4410 such frames are 11.8 s at
			// 44100 Hz.
			Assert.True(new FileInfo(wav).Length > 44 + 118 * 4410 * 32);
			for (int pair = 0; pair < 4; pair++)
			{
				// Pair p is expected to sound alone for the 3 s from 3p s on. The window drops 0.3
				// s at each end of that slot, for example 6.3 to 8.7 s for the third pair.
				double[] levels = PairLevels(wav, pair * 3 + 0.3, pair * 3 + 2.7);
				for (int p = 0; p < 4; p++)
					Assert.True(p == pair ? levels[p] > 0.05 : levels[p] == 0, $"pair {p + 1} at {pair * 3} s: {levels[p]}");
			}
		}

		[Fact]
		public void MixerSpeakerTestWithoutTheFilePlaysSilence()
		{
			string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
			// The empty temp folder is also the working directory, so the job starts where no
			// audio file lies, and the device must write only silence.
			Child.Run("speakers", dir, dir);
			Assert.All(PairLevels(Path.Combine(dir, "device1.wav"), 0, 11.5), level => Assert.Equal(0, level));
		}

		[Fact]
		public void DebugHelperLogsUnhandledExceptions()
		{
			string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BackEnd.Tests.log");
			// Deleting the log first keeps a log from an earlier run from passing the check.
			File.Delete(log);
			Child.Run("debuglog");
			Assert.Contains("Unhandled Exception = boom", File.ReadAllText(log));
		}
	}
}
