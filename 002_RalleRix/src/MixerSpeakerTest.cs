/*
 * Plays ref_pink.wav through each speaker pair in turn, three seconds each. A decoding mixer is
 * created on BASS device 0 and sounds only when a split stream on the default output device pulls
 * from it. For each pair, a split stream with that speaker flag replaces the previous one, then
 * the file is added to the mixer, played and removed.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Un4seen.Bass;
using Un4seen.BassWasapi;
using Un4seen.BassAsio;
using Un4seen.Bass.AddOn.Mix;
using Un4seen.Bass.AddOn.Enc;
using Un4seen.Bass.AddOn.WaDsp;
using Un4seen.Bass.AddOn.Nfx;
using Un4seen.Bass.AddOn.Fx;

namespace RalleRix
{
	class MixerSpeakerTest
	{
		static int _mixer;
		static int _output;
		static int _source;

		public MixerSpeakerTest()
		{
		}

		public void Run()
		{
			try
			{
				Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_UPDATETHREADS, 2);
				// The mixer is a decoding stream, so it outputs nothing itself; the split streams
				// below read from it and play it on the default device opened next.
				Bass.BASS_Init(0, 44100, BASSInit.BASS_DEVICE_DEFAULT, IntPtr.Zero);
				_mixer = BassMix.BASS_Mixer_StreamCreate(44100, 2, BASSFlag.BASS_MIXER_RESUME | BASSFlag.BASS_MIXER_NONSTOP | BASSFlag.BASS_STREAM_DECODE);
				Bass.BASS_ChannelPlay(_mixer, false);

				Bass.BASS_Init(-1, 44100, BASSInit.BASS_DEVICE_SPEAKERS, IntPtr.Zero);
				_output = BassMix.BASS_Split_StreamCreate(_mixer, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_SPEAKER_FRONT, null);
				Bass.BASS_ChannelPlay(_output, false);

				PlaySource();
				Thread.Sleep(3000);
				StopSource();

				Bass.BASS_StreamFree(_output);
				_output = BassMix.BASS_Split_StreamCreate(_mixer, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_SPEAKER_CENLFE, null);
				Bass.BASS_ChannelPlay(_output, false);

				PlaySource();
				Thread.Sleep(3000);
				StopSource();

				Bass.BASS_StreamFree(_output);
				_output = BassMix.BASS_Split_StreamCreate(_mixer, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_SPEAKER_REAR, null);
				Bass.BASS_ChannelPlay(_output, false);

				PlaySource();
				Thread.Sleep(3000);
				StopSource();

				Bass.BASS_StreamFree(_output);
				_output = BassMix.BASS_Split_StreamCreate(_mixer, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_SPEAKER_REAR2, null);
				Bass.BASS_ChannelPlay(_output, false);

				PlaySource();
				Thread.Sleep(3000);
				StopSource();

				Bass.BASS_StreamFree(_output);

				// The mixer is freed before its devices; BASS_Free closes the current device, the
				// default one opened last, then device 0 is selected and closed.
				Bass.BASS_StreamFree(_mixer);
				Bass.BASS_Free();
				Bass.BASS_SetDevice(0);
				Bass.BASS_Free();
			}
			catch (Exception e)
			{
				DebugHelper.DebugExceptionHandler(this, e);
			}
		}

		private void PlaySource()
		{
			_source = Bass.BASS_StreamCreateFile("ref_pink.wav", 0, 0, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_SAMPLE_FLOAT);
			if (_source == 0)
			{
				return;
			}

			BassMix.BASS_Mixer_StreamAddChannel(_mixer, _source, BASSFlag.BASS_MIXER_FILTER | BASSFlag.BASS_MIXER_DOWNMIX);
		}

		private void StopSource()
		{
			BassMix.BASS_Mixer_ChannelRemove(_source);
			Bass.BASS_StreamFree(_source);
			_source = 0;
		}
	}
}
