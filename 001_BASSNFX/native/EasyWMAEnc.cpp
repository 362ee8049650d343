// Native side of EasyWMAEncoding: a DSP that writes each buffer of its channel to a WMA encoder
// unless paused, counting the bytes it sent.
#include "bass.h"
#include <atomic>

#define NFX_EXPORT extern "C" __attribute__((visibility("default")))

class EasyWMAEnc
{
public:
	DWORD encoder = 0, channel = 0;
	HDSP dsp = 0;
	std::atomic<bool> paused { false };
	std::atomic<long long> bytes { 0 };

	~EasyWMAEnc()
	{
		stop();
	}

	bool start(DWORD handle, bool startPaused)
	{
		stop();
		paused = startPaused;
		dsp = BASS_ChannelSetDSP(handle, &EasyWMAEnc::proc, this, 0);
		channel = dsp ? handle : 0;
		return dsp != 0;
	}

	void stop()
	{
		if (dsp)
			BASS_ChannelRemoveDSP(channel, dsp);
		dsp = 0;
		channel = 0;
	}

private:
	static void proc(HDSP handle, DWORD channel, void *buffer, DWORD length, void *user)
	{
		EasyWMAEnc *p = (EasyWMAEnc *)user;
		if (!p->paused && p->encoder && BASS_WMA_EncodeWrite(p->encoder, buffer, length))
			p->bytes += length;
	}
};

NFX_EXPORT EasyWMAEnc *_NewEasyWMAEnc() { return new EasyWMAEnc(); }
NFX_EXPORT void _DeleteEasyWMAEnc(EasyWMAEnc *p) { delete p; }
NFX_EXPORT DWORD _GetEncoder(EasyWMAEnc *p) { return p->encoder; }
NFX_EXPORT void _SetEncoder(EasyWMAEnc *p, DWORD value) { p->encoder = value; }
NFX_EXPORT long long _GetBytes(EasyWMAEnc *p) { return p->bytes; }
NFX_EXPORT void _Pause(EasyWMAEnc *p, int paused) { p->paused = paused != 0; }
NFX_EXPORT int _Start(EasyWMAEnc *p, DWORD handle, int paused) { return p->start(handle, paused != 0); }
NFX_EXPORT void _Stop(EasyWMAEnc *p) { p->stop(); }
