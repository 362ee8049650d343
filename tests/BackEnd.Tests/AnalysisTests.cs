/*
 * Checks the tempo detector, the beat detector and the encoding DSP on a click track. xUnit makes
 * a new instance for every test, so the constructor writes the WAV again and opens a fresh
 * decoding stream each time, and no test starts at a position another test left behind.
 */
using System;
using System.IO;
using System.Linq;
using BASS_NFX;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Wma;
using Xunit;

namespace BackEnd.Tests
{
	/// <summary>
	/// EasyBPMProc, EasyBeatProc and EasyWMAEncoding on a decoding stream of a click track at
	/// 120 BPM (a 10 ms click every 0.5 s, 8 s, mono) that the test writes.
	/// </summary>
	public class AnalysisTests : OnNoSoundDevice
	{
		/// <summary>
		/// 8 * 44100 samples are 8 s of mono at 44100 Hz. A sample is loud when i % 22050 &lt; 441,
		/// so each half second starts with 441 samples (10 ms) alternating +20000 and -20000;
		/// sample 22060, for example, is 20000. That gives 16 clicks, at 0, 0.5, ..., 7.5 s.
		/// </summary>
		readonly short[] clicks = Enumerable.Range(0, 8 * 44100).Select(i => (short)(i % 22050 < 441 ? (i % 2 == 0 ? 20000 : -20000) : 0)).ToArray();
		readonly int source;

		public AnalysisTests()
		{
			source = Bass.BASS_StreamCreateFile(Wav.Write(clicks, 1, 44100), 0, 0, BASSFlag.BASS_STREAM_DECODE);
		}

		[Fact]
		public void ClickTrackGivesItsTempoAndBeats()
		{
			using (EasyBPMProc bpm = new EasyBPMProc())
			using (EasyBeatProc beats = new EasyBeatProc())
			{
				Assert.True(bpm.CallbackSet(source, 2.0, (180 << 16) | 60, 0));
				Assert.True(beats.CallbackSet(source));
				Wav.Pull(source);
				Assert.InRange(bpm.BPM, 118, 122);
				Assert.Equal(16, beats.GetBeatsCount());
				for (int i = 0; i < 16; i++)
					Assert.InRange(beats.GetBeat(i), i * 0.5 - 0.01, i * 0.5 + 0.01);
			}
		}

		[Fact]
		public void BeatCallbackRemoveStopsNewBeats()
		{
			using (EasyBeatProc beats = new EasyBeatProc())
			{
				beats.CallbackSet(source);
				// 176400 bytes are 88200 mono 16-bit samples, or 2 s, holding the clicks at 0,
				// 0.5, 1.0 and 1.5 s; the expected count of 4 shows that nothing read after the
				// removal is counted.
				Bass.BASS_ChannelGetData(source, new byte[44100 * 2 * 2], 44100 * 2 * 2);
				Assert.True(beats.CallbackRemove(source));
				Wav.Pull(source);
				Assert.Equal(4, beats.GetBeatsCount());
			}
		}

		[Fact]
		public void CallbackSetOnNoChannelFails()
		{
			using (EasyBPMProc bpm = new EasyBPMProc())
			using (EasyBeatProc beats = new EasyBeatProc())
			{
				Assert.False(bpm.CallbackSet(source + 1000, 2.0, 0, 0));
				Assert.False(beats.CallbackSet(source + 1000));
			}
		}

		[Fact]
		public void EncodingCountsEveryByteSentAndNoneWhilePaused()
		{
			string file = Path.GetTempFileName();
			int encoder = BassWma.BASS_WMA_EncodeOpenFile(44100, 1, BASSWMAEncode.BASS_WMA_ENCODE_DEFAULT, 128000, file);
			byte[] sent = new byte[10000];
			using (EasyWMAEncoding wma = new EasyWMAEncoding { EncoderHandle = encoder })
			{
				Assert.True(wma.SetDSP(source, false));
				Bass.BASS_ChannelGetData(source, sent, sent.Length);
				wma.Pause(true);
				Bass.BASS_ChannelGetData(source, new byte[5000], 5000);
				Assert.Equal(sent.Length, wma.ByteSend);
				wma.Pause(false);
				wma.RemoveDSP();
				Bass.BASS_ChannelGetData(source, new byte[5000], 5000);
				Assert.Equal(sent.Length, wma.ByteSend);
			}
			BassWma.BASS_WMA_EncodeClose(encoder);
			// The file must hold exactly the 10000 bytes read while the DSP was set and unpaused,
			// so neither the paused read nor the read after RemoveDSP may reach the encoder.
			Assert.Equal(sent, File.ReadAllBytes(file));
		}
	}
}
