/*
 * Decodes the WAV named on the command line once, on device 0, through one decoding stream with a
 * tempo detector, a beat detector and a stream-copying DSP all attached to it, then prints what
 * each gathered. All three are attached before the read loop, so the loop's reads carry the whole
 * file through them.
 */
using System;
using Un4seen.Bass;

namespace BASS_NFX.Example
{
	/// <summary>
	/// Detects the tempo and beats of a WAV file and copies its data, all while decoding it once.
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.WriteLine("Usage: mono Example.exe FILE.wav");
				return 1;
			}
			Bass.BASS_Init(0, 44100, BASSInit.BASS_DEVICE_DEFAULT, IntPtr.Zero);
			int stream = Bass.BASS_StreamCreateFile(args[0], 0, 0, BASSFlag.BASS_STREAM_DECODE);
			if (stream == 0)
			{
				Console.WriteLine($"Cannot open {args[0]}: error {Bass.BASS_ErrorGetCode()}");
				return 1;
			}
			using (EasyBPMProc bpm = new EasyBPMProc())
			using (EasyBeatProc beats = new EasyBeatProc())
			using (DSP_StreamCopy copy = new DSP_StreamCopy(stream, 0) { StreamCopyFlags = (int)BASSFlag.BASS_STREAM_DECODE })
			{
				// Packs 180 into the high 16 bits and 60 into the low 16 bits: 180 << 16 is
				// 0xB40000, and or'ed with 60 it gives 0xB4003C.
				bpm.CallbackSet(stream, 2.0, (180 << 16) | 60, 0);
				beats.CallbackSet(stream);
				byte[] buffer = new byte[65536];
				// The reads only drive decoding. The loop stops at the first result of 0 or below,
				// which covers both the end of the file and an error.
				while (Bass.BASS_ChannelGetData(stream, buffer, buffer.Length) > 0)
				{
				}
				Console.WriteLine($"Nfx.Version: 0x{Nfx.Version:X8}");
				Console.WriteLine($"BPM: {bpm.BPM:F1}");
				Console.WriteLine($"Beats: {beats.GetBeatsCount()}");
				Console.WriteLine($"Bytes copied: {Bass.BASS_ChannelGetData(copy.StreamCopy, null, 0)}");
			}
			Bass.BASS_Free();
			return 0;
		}
	}
}
