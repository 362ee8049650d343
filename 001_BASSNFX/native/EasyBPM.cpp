// Native side of EasyBPMProc: a BPM callback on a channel that keeps the last tempo it reported.
#include "bass.h"

#define NFX_EXPORT extern "C" __attribute__((visibility("default")))

class EasyBPM
{
public:
	DWORD handle = 0;
	volatile float bpm = 0;

	~EasyBPM()
	{
		if (handle)
			BASS_FX_BPM_Free(handle);
	}

	bool create(DWORD channel, double period, DWORD minMaxBPM, DWORD flags)
	{
		if (!BASS_FX_BPM_CallbackSet(channel, &EasyBPM::proc, period, minMaxBPM, flags, this))
			return false;
		handle = channel;
		return true;
	}

private:
	static void proc(DWORD chan, float bpm, void *user)
	{
		((EasyBPM *)user)->bpm = bpm;
	}
};

NFX_EXPORT EasyBPM *_NewEasyBPM() { return new EasyBPM(); }
NFX_EXPORT void _DeleteEasyBPM(EasyBPM *p) { delete p; }
NFX_EXPORT float _GetBPM(EasyBPM *p) { return p->bpm; }
NFX_EXPORT int _Create(EasyBPM *p, DWORD handle, double period, DWORD minMaxBPM, DWORD flags) { return p->create(handle, period, minMaxBPM, flags); }
