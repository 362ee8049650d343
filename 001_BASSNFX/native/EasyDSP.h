// Shared part of the DSP classes of 001_BASSNFX: a DSP set on a channel at a priority, moved when
// either changes, and the work each class does in it and around it.
#pragma once
#include "bass.h"
#include <mutex>
#include <vector>

#define NFX_EXPORT extern "C" __attribute__((visibility("default")))

class EasyDSP
{
public:
	DWORD channel = 0;
	int priority = 0;
	HDSP dsp = 0;

	virtual ~EasyDSP() {}

	bool isAssigned() const { return dsp != 0; }

	// Sets the DSP on the channel, once what it feeds is made.
	void assign()
	{
		if (dsp || !channel)
			return;
		onAssign();
		dsp = BASS_ChannelSetDSP(channel, &EasyDSP::proc, this, priority);
	}

	void unassign()
	{
		if (!dsp)
			return;
		BASS_ChannelRemoveDSP(channel, dsp);
		dsp = 0;
		onUnassign();
	}

	void setChannel(DWORD value)
	{
		unassign();
		channel = value;
		assign();
	}

	void setPriority(int value)
	{
		bool was = isAssigned();
		unassign();
		priority = value;
		if (was)
			assign();
	}

	// Makes again what the DSP feeds, with the settings as they are now.
	void reassign()
	{
		if (isAssigned())
		{
			unassign();
			assign();
		}
	}

protected:
	virtual void onAssign() {}
	virtual void onUnassign() {}
	virtual void process(void *buffer, DWORD length) = 0;

	// Bytes that the channel a still holds, as bytes of channel b's format.
	static DWORD bufferedAs(DWORD a, DWORD b)
	{
		DWORD bytes = a ? BASS_ChannelGetData(a, nullptr, BASS_DATA_AVAILABLE) : 0;
		if (bytes == (DWORD)-1 || bytes == 0)
			return 0;
		return (DWORD)BASS_ChannelSeconds2Bytes(b, BASS_ChannelBytes2Seconds(a, bytes));
	}

private:
	static void proc(HDSP handle, DWORD channel, void *buffer, DWORD length, void *user)
	{
		((EasyDSP *)user)->process(buffer, length);
	}
};
