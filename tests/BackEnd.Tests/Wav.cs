using System;
using System.IO;
using Un4seen.Bass;

namespace BackEnd.Tests
{
	/// <summary>
	/// Test data: 16-bit PCM WAV files, and the bytes a decoding channel gives.
	/// </summary>
	public static class Wav
	{
		public static string Write(short[] samples, int chans, int rate)
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
			using (BinaryWriter w = new BinaryWriter(File.Create(path)))
			{
				w.Write("RIFF".ToCharArray()); w.Write(36 + samples.Length * 2); w.Write("WAVEfmt ".ToCharArray());
				w.Write(16); w.Write((short)1); w.Write((short)chans); w.Write(rate); w.Write(rate * chans * 2);
				w.Write((short)(chans * 2)); w.Write((short)16); w.Write("data".ToCharArray()); w.Write(samples.Length * 2);
				foreach (short s in samples)
					w.Write(s);
			}
			return path;
		}

		/// <summary>
		/// Stereo, both channels the same non-repeating ramp.
		/// </summary>
		public static short[] Ramp(int frames)
		{
			short[] samples = new short[frames * 2];
			for (int i = 0; i < samples.Length; i++)
				samples[i] = (short)((i / 2 * 7) % 20000 - 10000);
			return samples;
		}

		/// <summary>
		/// Pulls a decoding channel in chunks of the given size until it gives no more.
		/// </summary>
		public static byte[] Pull(int handle, int chunk = 4096)
		{
			MemoryStream all = new MemoryStream();
			byte[] buffer = new byte[chunk];
			int got;
			while ((got = Bass.BASS_ChannelGetData(handle, buffer, chunk)) > 0)
				all.Write(buffer, 0, got);
			return all.ToArray();
		}

		public static byte[] Bytes(short[] samples)
		{
			byte[] bytes = new byte[samples.Length * 2];
			Buffer.BlockCopy(samples, 0, bytes, 0, bytes.Length);
			return bytes;
		}
	}

	/// <summary>
	/// Base of the tests that open the stand-in "No sound" device for each test and free it after.
	/// </summary>
	public abstract class OnNoSoundDevice : IDisposable
	{
		protected OnNoSoundDevice()
		{
			Bass.BASS_Init(0, 44100, BASSInit.BASS_DEVICE_DEFAULT, IntPtr.Zero);
		}

		public virtual void Dispose()
		{
			Bass.BASS_SetDevice(0);
			Bass.BASS_Free();
		}
	}
}
