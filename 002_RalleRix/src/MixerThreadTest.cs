/*
 * Stresses the mixer from several threads. Eight workers keep creating a decoding stream from
 * ref_pink.wav, adding it to one shared mixer with an effect, holding it briefly, then removing
 * and freeing it. Meanwhile the main thread pulls data from the mixer for ten seconds. Each failed
 * call bumps an error counter, and _handles lists the streams in use under a lock.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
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
	class MixerThreadTest
	{
		static System.Random _rand = new System.Random();
		static int _mixer = 0;
		static int _errorCounter = 0;
		static List<int> _handles = new List<int>(1000);
		/// <summary>
		/// Volatile, so each worker sees the stop flag set by the main thread instead of a cached
		/// value.
		/// </summary>
		static volatile bool _stopWorkers = false;

		public MixerThreadTest()
		{
		}

		public void Run()
		{
			try
			{
				Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_UPDATETHREADS, 2);

				Bass.BASS_Init(0, 44100, BASSInit.BASS_DEVICE_DEFAULT, IntPtr.Zero);
				_mixer = BassMix.BASS_Mixer_StreamCreate(44100, 2, BASSFlag.BASS_MIXER_NONSTOP | BASSFlag.BASS_STREAM_DECODE);
				_stopWorkers = false;
				List<Thread> workers = new List<Thread>();
				for (int i = 0; i < 8; i++)
				{
					// The worker threads loop until the pulling below ends; Run then waits for them.
					System.Threading.Thread thr = new System.Threading.Thread(AddRemove);
					thr.Start();
					workers.Add(thr);
				}
				byte[] dataRef = new byte[44100];
				// The NONSTOP mixer always returns data, so the pulling runs for 10 seconds, or until
				// GetData fails.
				DateTime end = DateTime.Now.AddSeconds(10);
				while (DateTime.Now < end)
				{
					int res = Bass.BASS_ChannelGetData(_mixer, dataRef, dataRef.Length);
					if (res < 0) break;
					System.Threading.Thread.Sleep(1);
				}
				_stopWorkers = true;
				// Workers are joined before the mixer is freed, so none of them adds to or removes
				// from a freed mixer.
				foreach (Thread thr in workers)
					thr.Join();
				Bass.BASS_StreamFree(_mixer);

				Bass.BASS_Free();
			}
			catch (Exception e)
			{
				DebugHelper.DebugExceptionHandler(this, e);
			}
		}

		private static void AddRemove()
		{

			int fx = 0;
			BASS_NFX_PLM plm = new BASS_NFX_PLM(2);

			bool processingOk = true;
			int channelOrig;

			while (!_stopWorkers)
			{
				processingOk = true; // reset to Ok

				channelOrig = Bass.BASS_StreamCreateFile("ref_pink.wav", 0, 0, BASSFlag.BASS_STREAM_DECODE);

				if (channelOrig == 0)
				{
					_errorCounter++;
					Thread.Sleep(5); // add a little break if nothing can be added
					continue;
				}

				lock (_handles) { _handles.Add(channelOrig); }
				// When the add fails, the stream is dropped from _handles and freed at once, and
				// processingOk skips the effect and removal steps for this round.
				if (!BassMix.BASS_Mixer_StreamAddChannel(_mixer, channelOrig, BASSFlag.BASS_MIXER_FILTER | BASSFlag.BASS_MIXER_DOWNMIX))
				{
					_errorCounter++;
					lock (_handles) { _handles.Remove(channelOrig); }
					Bass.BASS_StreamFree(channelOrig);
					Thread.Sleep(5); // add a little break if nothing can be added
					processingOk = false;
				}

				if (processingOk)
				{
					fx = Bass.BASS_ChannelSetFX(channelOrig, (BASSFXType)132128, 0);
					if (fx == 0)
						_errorCounter++;
					int hold;
					// Random is not thread-safe, so the shared instance is locked; Next(100) gives
					// 0 to 99, so each stream stays in the mixer for 3 to 102 ms.
					lock (_rand) { hold = _rand.Next(100); }
					Thread.Sleep(hold + 3);

					if (!Bass.BASS_ChannelRemoveFX(channelOrig, fx))
						_errorCounter++;

					if (!BassMix.BASS_Mixer_ChannelRemove(channelOrig))
						_errorCounter++;

					if (!Bass.BASS_StreamFree(channelOrig))
						_errorCounter++;
					else
					{
						lock (_handles)
						{
							try { _handles.Remove(channelOrig); }
							catch { }
						}

					}

				}

			}

		}
	}


}
