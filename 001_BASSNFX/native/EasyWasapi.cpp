// Native side of EasyWasapiHandler: opens a WASAPI device with a WASAPIPROC that plays the source
// channel on an output, or brings the input, with its left and right gains, into the input stream
// and the full-duplex buffer.
#include "FullDuplex.h"

class EasyWasapi
{
public:
	// The procs SelectWasapiProc chooses between.
	enum { PLAY_SOURCE = 0, FILL_FULL_DUPLEX = 1 };

	DWORD source = 0, input = 0, wasapiProc = PLAY_SOURCE, chans = 2;
	int device = -2;
	float volL = 1, volR = 1;
	FullDuplex duplex;

	~EasyWasapi()
	{
		cleanAll();
	}

	bool init(int dev, DWORD freq, DWORD channels, DWORD flags, float buffer, float period)
	{
		WASAPIPROC *proc = wasapiProc == PLAY_SOURCE ? &EasyWasapi::playSource : wasapiProc == FILL_FULL_DUPLEX ? &EasyWasapi::fillFullDuplex : nullptr;
		chans = channels;
		if (!proc || !BASS_WASAPI_Init(dev, freq, chans, flags, buffer, period, proc, this))
			return false;
		device = dev;
		return BASS_WASAPI_Start() != 0;
	}

	void cleanAll()
	{
		if (device != -2 && BASS_WASAPI_SetDevice(device < 0 ? 0 : device))
			BASS_WASAPI_Free();
		device = -2;
		duplex.remove();
		duplex.clear();
	}

private:
	static DWORD playSource(void *buffer, DWORD length, void *user)
	{
		EasyWasapi *p = (EasyWasapi *)user;
		DWORD got = p->source ? BASS_ChannelGetData(p->source, buffer, length | BASS_DATA_FLOAT) : 0;
		got = got == (DWORD)-1 ? 0 : got;
		std::fill((char *)buffer + got, (char *)buffer + length, 0);
		return length;
	}

	static DWORD fillFullDuplex(void *buffer, DWORD length, void *user)
	{
		EasyWasapi *p = (EasyWasapi *)user;
		float *data = (float *)buffer;
		size_t count = length / 4;
		for (size_t i = 0; i < count; i++)
			data[i] *= p->chans > 1 && i % p->chans == 1 ? p->volR : p->volL;
		if (p->input)
			BASS_StreamPutData(p->input, data, length);
		p->duplex.write(data, count / p->chans, p->chans);
		return length;
	}
};

typedef EasyWasapi Self;

NFX_EXPORT Self *_NewEasyWasapi() { return new Self(); }
NFX_EXPORT void _CleanAll(Self *p) { p->cleanAll(); }
NFX_EXPORT void _DeleteEasyWasapi(Self *p) { delete p; }
NFX_EXPORT DWORD _GetSource(Self *p) { return p->source; }
NFX_EXPORT void _SetSource(Self *p, DWORD value) { p->source = value; }
NFX_EXPORT DWORD _GetInputChannel(Self *p) { return p->input; }
NFX_EXPORT void _SetInputChannel(Self *p, DWORD value) { p->input = value; }
NFX_EXPORT DWORD _GetOutputChannel(Self *p) { return p->duplex.output; }
NFX_EXPORT void _SetOutputChannel(Self *p, DWORD value) { p->duplex.output = value; }
NFX_EXPORT float _GetVolL(Self *p) { return p->volL; }
NFX_EXPORT void _SetVolL(Self *p, float value) { p->volL = value; }
NFX_EXPORT float _GetVolR(Self *p) { return p->volR; }
NFX_EXPORT void _SetVolR(Self *p, float value) { p->volR = value; }
NFX_EXPORT int _GetSamplesNeeded(Self *p) { return p->duplex.samplesNeeded; }
NFX_EXPORT void _SetSampleNeeded(Self *p, int value) { p->duplex.samplesNeeded = value; }
NFX_EXPORT DWORD _GetBypassFullDuplex(Self *p) { return p->duplex.bypass; }
NFX_EXPORT void _SetBypassFullDuplex(Self *p, int value) { p->duplex.bypass = value != 0; }
NFX_EXPORT DWORD _CreateFullDuplexOutputStream(Self *p, DWORD freq, DWORD chans, DWORD flags, int buffered) { return p->duplex.create(freq, chans, flags, buffered != 0); }
NFX_EXPORT void _SetWasapiProc(Self *p, DWORD wasapiProc) { p->wasapiProc = wasapiProc; }
NFX_EXPORT int _Init(Self *p, int device, DWORD freq, DWORD chans, DWORD flags, float buffer, float period) { return p->init(device, freq, chans, flags, buffer, period); }
