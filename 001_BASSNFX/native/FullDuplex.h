// Shared by EasyRecording, EasyAsio and EasyWasapi: input from a device goes into a full-duplex
// buffer, which a BASS stream made by CreateFullDuplexOutputStream plays.
#pragma once
#include "bass.h"
#include <algorithm>
#include <deque>
#include <mutex>
#include <vector>

#define NFX_EXPORT extern "C" __attribute__((visibility("default")))

class FullDuplex
{
public:
	HSTREAM output = 0;
	DWORD chans = 2, limitBytes = 0;
	bool isFloat = false, buffered = false, bypass = false;
	int samplesNeeded = 0;
	std::mutex lock;
	std::deque<float> data;

	~FullDuplex()
	{
		remove();
	}

	// The output stream: with buffered it gives only what the buffer holds, else it fills the
	// rest with silence so that it keeps playing.
	HSTREAM create(DWORD freq, DWORD channels, DWORD flags, bool isBuffered)
	{
		remove();
		chans = channels;
		isFloat = (flags & BASS_SAMPLE_FLOAT) != 0;
		buffered = isBuffered;
		output = BASS_StreamCreate(freq, chans, flags, &FullDuplex::read, this);
		return output;
	}

	void remove()
	{
		HSTREAM old = output;
		output = 0;
		if (old)
			BASS_StreamFree(old);
	}

	void clear()
	{
		std::lock_guard<std::mutex> g(lock);
		data.clear();
	}

	// Adds frames of inChans channels, mapped onto the output's channels; past limitBytes of the
	// output's format (when set) the oldest are dropped.
	void write(const float *in, size_t frames, DWORD inChans)
	{
		if (bypass)
			return;
		std::lock_guard<std::mutex> g(lock);
		for (size_t f = 0; f < frames; f++)
			for (DWORD c = 0; c < chans; c++)
				data.push_back(in[f * inChans + c % inChans]);
		size_t limit = limitBytes / (isFloat ? 4 : 2);
		if (limit && data.size() > limit)
			data.erase(data.begin(), data.begin() + (data.size() - limit + chans - 1) / chans * chans);
	}

private:
	static DWORD read(HSTREAM handle, void *buffer, DWORD length, void *user)
	{
		FullDuplex *p = (FullDuplex *)user;
		size_t size = p->isFloat ? 4 : 2, want = length / size / p->chans * p->chans;
		std::vector<float> out(want, 0.0f);
		size_t n;
		{
			std::lock_guard<std::mutex> g(p->lock);
			n = std::min(want, p->data.size() / p->chans * p->chans);
			std::copy(p->data.begin(), p->data.begin() + n, out.begin());
			p->data.erase(p->data.begin(), p->data.begin() + n);
			p->samplesNeeded = (int)(want - n);
		}
		if (p->buffered)
			want = n;
		for (size_t i = 0; i < want; i++)
		{
			if (p->isFloat)
				((float *)buffer)[i] = out[i];
			else
				((short *)buffer)[i] = (short)std::max(-32768.0f, std::min(32767.0f, out[i] * 32768.0f));
		}
		return (DWORD)(want * size);
	}
};
