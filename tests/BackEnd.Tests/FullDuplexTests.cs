using System;
using System.IO;
using System.Linq;
using System.Threading;
using BASS_NFX;
using Un4seen.Bass;
using Un4seen.BassAsio;
using Xunit;

namespace BackEnd.Tests
{
	/// <summary>
	/// EasyRecording, EasyAsioHandler and EasyWasapiHandler with the stand-in input devices hearing
	/// a WAV of a known level (0.5 on both channels) and the stand-in outputs writing WAV files.
	/// </summary>
	public class FullDuplexTests : OnNoSoundDevice
	{
		readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
		const int Decode = (int)BASSFlag.BASS_STREAM_DECODE, Float = (int)BASSFlag.BASS_SAMPLE_FLOAT;

		public FullDuplexTests()
		{
			// 44100 * 2 shorts of 16384 over 2 channels are 1 s of stereo at level 0.5 (16384 /
			// 32768).
			Environment.SetEnvironmentVariable("BASS_STUB_INPUT_WAV", Wav.Write(Enumerable.Repeat((short)16384, 44100 * 2).ToArray(), 2, 44100));
			Environment.SetEnvironmentVariable("BASS_STUB_OUTPUT_DIR", dir);
		}

		public override void Dispose()
		{
			Environment.SetEnvironmentVariable("BASS_STUB_INPUT_WAV", null);
			Environment.SetEnvironmentVariable("BASS_STUB_OUTPUT_DIR", null);
			base.Dispose();
		}

		/// <summary>
		/// Records about 300 ms from the default recording device (-1) through EasyRecording's
		/// full-duplex output stream at the given volume and pan. It frees recording and returns
		/// the interleaved 16-bit stereo samples read back from that stream.
		/// </summary>
		static short[] Record(float volume, float pan)
		{
			Bass.BASS_RecordInit(-1);
			using (EasyRecording recording = new EasyRecording())
			{
				recording.CreateFullDuplexOutputStream(44100, 2, Decode, true);
				recording.Volume = volume;
				recording.Pan = pan;
				recording.Start(44100, 2, 0, 20, true, false);
				Thread.Sleep(300);
				recording.Stop();
				byte[] data = Wav.Pull(recording.OutputChannel);
				Bass.BASS_RecordFree();
				short[] samples = new short[data.Length / 2];
				Buffer.BlockCopy(data, 0, samples, 0, data.Length);
				// More than 8820 samples must have come through, which is 4410 stereo frames or
				// 0.1 s.
				Assert.True(samples.Length > 44100 * 2 / 10);
				return samples;
			}
		}

		/// <summary>
		/// The frames of a float WAV that the stand-in output wrote.
		/// </summary>
		float[] Rendered(string name)
		{
			byte[] data = File.ReadAllBytes(Path.Combine(dir, name + ".wav"));
			// Skips the 44-byte header and reads 4-byte floats, giving (data.Length - 44) / 4
			// values with the channels still interleaved.
			return Enumerable.Range(0, (data.Length - 44) / 4).Select(i => BitConverter.ToSingle(data, 44 + i * 4)).ToArray();
		}

		[Fact]
		public void RecordingShapesTheInputWithVolumeAndPan()
		{
			short[] samples = Record(0.8f, -0.5f);
			// 16384 * 0.8 = 13107.2, so the left channel keeps full volume at pan -0.5, while the
			// right gets 13107.2 * 0.5 = 6553.6. Each range allows 2 either way.
			Assert.All(samples.Where((s, i) => i % 2 == 0), s => Assert.InRange(s, 13105, 13109));
			Assert.All(samples.Where((s, i) => i % 2 == 1), s => Assert.InRange(s, 6551, 6555));
		}

		[Fact]
		public void RecordingWithNegativeVolumeRecordsSilence()
		{
			Assert.All(Record(-1, 0), s => Assert.Equal(0, s));
		}

		[Fact]
		public void AsioBringsInputToFullDuplexAndPlaysTheOutputChannel()
		{
			// A 1 s mono source at 8192, which is level 0.25, played on the ASIO output.
			int source = Bass.BASS_StreamCreateFile(Wav.Write(Enumerable.Repeat((short)8192, 44100).ToArray(), 1, 44100), 0, 0, BASSFlag.BASS_STREAM_DECODE);
			BassAsio.BASS_ASIO_Init(0, BASSASIOInit.BASS_ASIO_THREAD);
			byte[] input;
			using (EasyAsioHandler asio = new EasyAsioHandler())
			{
				int output = asio.CreateFullDuplexOutputStream(44100, 1, Float | Decode, true);
				// 44100 * 4 bytes are one second of mono 32-bit float.
				asio.AllocFullDuplexBuffer(44100 * 4);
				// The input side is started with proc 1 selected; the output side is started with
				// proc 0 selected and the source set as OutputChannel.
				asio.SelectAsioProc(1);
				Assert.True(asio.Start(true, 0));
				asio.SelectAsioProc(0);
				asio.OutputChannel = source;
				Assert.True(asio.Start(false, 1));
				Thread.Sleep(300);
				BassAsio.BASS_ASIO_Free();
				input = Wav.Pull(output);
			}
			Assert.True(input.Length > 44100 * 4 / 10);
			Assert.All(Enumerable.Range(0, input.Length / 4).Select(i => BitConverter.ToSingle(input, i * 4)), v => Assert.Equal(0.5f, v));
			float[] played = Rendered("asio");
			Assert.True(played.Length > 44100 * 2 / 10);
			// The written stereo output must carry the source's 0.25 only in its second channel,
			// with the first channel silent.
			Assert.All(played.Where((v, i) => i % 2 == 0), v => Assert.Equal(0, v));
			Assert.All(played.Where((v, i) => i % 2 == 1), v => Assert.Equal(0.25f, v));
		}

		[Fact]
		public void WasapiInputReachesTheOutputWithItsGains()
		{
			using (EasyWasapiHandler input = new EasyWasapiHandler { VolL = 0.5f, VolR = 0.25f })
			using (EasyWasapiHandler output = new EasyWasapiHandler())
			{
				input.SelectWasapiProc(1);
				output.SourceChannel = input.CreateFullDuplexOutputStream(44100, 2, Float | Decode, true);
				Assert.True(input.Init(1, 44100, 2, 0, 0, 0.01f));
				Assert.True(output.Init(0, 44100, 2, 0, 0, 0.01f));
				Thread.Sleep(300);
			}
			float[] played = Rendered("wasapi0");
			Assert.True(played.Count(v => v != 0) > 44100 * 2 / 10);
			// The 0.5 input times VolL 0.5 gives 0.25 on the left, and times VolR 0.25 gives 0.125
			// on the right. Only nonzero values are checked, and more than 8820 of them must
			// exist.
			Assert.All(played.Where((v, i) => i % 2 == 0 && v != 0), v => Assert.Equal(0.25f, v));
			Assert.All(played.Where((v, i) => i % 2 == 1 && v != 0), v => Assert.Equal(0.125f, v));
		}
	}
}
