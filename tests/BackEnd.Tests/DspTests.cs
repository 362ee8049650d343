/*
 * Checks the stream copy, buffer stream and resampler DSPs on a 16-bit stereo decoding stream at
 * 44100 Hz. xUnit builds a new instance per test, so each test gets its own freshly written WAV
 * and stream. Most tests read the source to its end first and only then read the derived stream
 * they compare.
 */
using System;
using System.Linq;
using BASS_NFX;
using Un4seen.Bass;
using Xunit;

namespace BackEnd.Tests
{
	/// <summary>
	/// The DSP classes of 001_BASSNFX on a decoding stream of a WAV the test writes, on the "No
	/// sound" device.
	/// </summary>
	public class DspTests : OnNoSoundDevice
	{
		readonly short[] samples = Wav.Ramp(11025);
		readonly int source;

		public DspTests()
		{
			source = Bass.BASS_StreamCreateFile(Wav.Write(samples, 2, 44100), 0, 0, BASSFlag.BASS_STREAM_DECODE);
		}

		[Fact]
		public void StreamCopyGivesTheSourceSamples()
		{
			using (DSP_StreamCopy copy = new DSP_StreamCopy(source, 0) { StreamCopyFlags = (int)BASSFlag.BASS_STREAM_DECODE })
			{
				Assert.Equal(Wav.Bytes(samples), Wav.Pull(source));
				Assert.Equal(Wav.Bytes(samples), Wav.Pull(copy.StreamCopy));
			}
		}

		[Fact]
		public void StreamCopyReSyncHoldsTheCopyBackByTheLatency()
		{
			using (DSP_StreamCopy copy = new DSP_StreamCopy(source, 0) { StreamCopyFlags = (int)BASSFlag.BASS_STREAM_DECODE, OutputLatency = 100 })
			{
				copy.ReSync();
				Wav.Pull(source);
				byte[] copied = Wav.Pull(copy.StreamCopy);
				// 4410 * 4 bytes are 4410 frames of 16-bit stereo, which at 44100 Hz make the 100
				// ms of OutputLatency. After ReSync the copy must start with that much silence and
				// then hold the source unchanged.
				Assert.Equal(new byte[4410 * 4], copied.Take(4410 * 4));
				Assert.Equal(Wav.Bytes(samples), copied.Skip(4410 * 4));
			}
		}

		[Fact]
		public void ParameterlessInstancesAreAssignedOnceTheChannelIsSet()
		{
			using (DSP_StreamCopy copy = new DSP_StreamCopy())
			using (DSP_BufferStream buffer = new DSP_BufferStream())
			using (DSP_Resampler resampler = new DSP_Resampler())
			{
				Assert.False(copy.IsAssigned || buffer.IsAssigned || resampler.IsAssigned);
				Assert.Equal(new[] { 0, 0 }, new[] { copy.ChannelHandle, copy.DSPPriority });
				copy.ChannelHandle = buffer.ChannelHandle = resampler.ChannelHandle = source;
				Assert.True(copy.IsAssigned && buffer.IsAssigned && resampler.IsAssigned);
			}
		}

		[Fact]
		public void BufferStreamReadsTheBufferFromItsPosition()
		{
			using (DSP_BufferStream buffer = new DSP_BufferStream(source, 0))
			{
				// 44100 * 4 / 2 = 88200 bytes, which is half a second of 16-bit stereo at 44100
				// Hz.
				Assert.Equal(44100 * 4 / 2, buffer.ConfigBufferLength);
				Wav.Pull(source);
				Assert.Equal(Wav.Bytes(samples), Wav.Pull(buffer.BufferStream));
				// The position counts bytes: 400 bytes skip the first 100 stereo frames.
				buffer.BufferPosition = 400;
				Assert.Equal(Wav.Bytes(samples).Skip(400), Wav.Pull(buffer.BufferStream));
				buffer.ClearBuffer();
				buffer.BufferPosition = 0;
				// After ClearBuffer, reading again from position 0 gives no data at all.
				Assert.Empty(Wav.Pull(buffer.BufferStream));
			}
		}

		[Fact]
		public void ResamplerGivesTheSourceAtTheTargetRateAndChannels()
		{
			using (DSP_Resampler resampler = new DSP_Resampler(source, 0) { TargetSamplerate = 22050, TargetNumChans = 1 })
			{
				Wav.Pull(source);
				byte[] resampled = Wav.Pull(resampler.ResampleStream);
				// The condition i % 4 == 0 keeps the left sample of frames 0, 2, 4 and so on.
				// Halving the rate and going to one channel is therefore expected to drop every
				// other frame and the right channel, not to average them.
				short[] expected = samples.Where((s, i) => i % 4 == 0).ToArray();
				Assert.Equal(Wav.Bytes(expected), resampled);
			}
		}
	}
}
