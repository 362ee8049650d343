// Native side of EasyBeatProc: a beat callback on a channel that collects each beat's position in
// seconds.
#include "bass.h"
#include <mutex>
#include <vector>

#define NFX_EXPORT extern "C" __attribute__((visibility("default")))

class EasyBeat
{
public:
	DWORD handle = 0;
	std::mutex lock;
	std::vector<double> beats;

	~EasyBeat()
	{
		if (handle)
			BASS_FX_BPM_BeatFree(handle);
	}

	bool create(DWORD channel)
	{
		if (!BASS_FX_BPM_BeatCallbackSet(channel, &EasyBeat::proc, this))
			return false;
		handle = channel;
		return true;
	}

	bool remove(DWORD channel)
	{
		if (!BASS_FX_BPM_BeatFree(channel))
			return false;
		if (channel == handle)
			handle = 0;
		return true;
	}

	void clean()
	{
		std::lock_guard<std::mutex> g(lock);
		beats.clear();
	}

	int count()
	{
		std::lock_guard<std::mutex> g(lock);
		return (int)beats.size();
	}

	double beat(int idx)
	{
		std::lock_guard<std::mutex> g(lock);
		return idx >= 0 && idx < (int)beats.size() ? beats[idx] : -1;
	}

private:
	static void proc(DWORD chan, double beatpos, void *user)
	{
		EasyBeat *p = (EasyBeat *)user;
		std::lock_guard<std::mutex> g(p->lock);
		p->beats.push_back(beatpos);
	}
};

NFX_EXPORT EasyBeat *_NewEasyBeat() { return new EasyBeat(); }
NFX_EXPORT void _CleanEasyBeat(EasyBeat *p) { p->clean(); }
NFX_EXPORT void _DeleteEasyBeat(EasyBeat *p) { delete p; }
NFX_EXPORT int _GetBeatsCount(EasyBeat *p) { return p->count(); }
NFX_EXPORT double _GetBeat(EasyBeat *p, int idx) { return p->beat(idx); }
NFX_EXPORT int _Create(EasyBeat *p, DWORD handle) { return p->create(handle); }
NFX_EXPORT int _Remove(EasyBeat *p, DWORD handle) { return p->remove(handle); }
