// Native side of DSP_StreamCopy: a DSP that pushes each buffer of its channel into a copy stream,
// held back so that the copy sounds with its source.
#include "EasyDSP.h"

class EasyDSPStreamCopy : public EasyDSP
{
public:
	HSTREAM copy = 0;
	DWORD copyFlags = 0, copyDevice = 0, sourceMixer = 0, targetMixer = 0;
	int outputLatency = 0;
	bool outputBuffered = false;

	EasyDSPStreamCopy()
	{
		DWORD device = BASS_GetDevice();
		copyDevice = device == (DWORD)-1 ? 0 : device;
	}

	~EasyDSPStreamCopy()
	{
		unassign();
	}

	void freeCopy()
	{
		HSTREAM old = copy;
		copy = 0;
		if (old)
			BASS_StreamFree(old);
	}

	// A push stream in the channel's format on copyDevice, primed with the silence it is held back
	// by: outputLatency ms, and what the source's output still holds when outputBuffered.
	void createCopy()
	{
		BASS_CHANNELINFO info;
		if (!BASS_ChannelGetInfo(channel, &info))
			return;
		DWORD device = BASS_GetDevice();
		BASS_SetDevice(copyDevice);
		HSTREAM s = BASS_StreamCreate(info.freq, info.chans, (copyFlags & ~BASS_SAMPLE_FLOAT) | (info.flags & BASS_SAMPLE_FLOAT), STREAMPROC_PUSH, nullptr);
		BASS_SetDevice(device);
		if (!s)
			return;
		DWORD delay = outputLatency > 0 ? (DWORD)BASS_ChannelSeconds2Bytes(s, outputLatency / 1000.0) : 0;
		if (outputBuffered)
			delay += bufferedAs(sourceMixer ? sourceMixer : channel, s);
		std::vector<char> silence(delay);
		BASS_StreamPutData(s, silence.data(), delay);
		if (targetMixer)
			BASS_Mixer_StreamAddChannel(targetMixer, s, 0);
		else if (!(copyFlags & BASS_STREAM_DECODE))
			BASS_ChannelPlay(s, 0);
		copy = s;
	}

	void reSync()
	{
		freeCopy();
		if (isAssigned())
			createCopy();
	}

protected:
	void onUnassign() override
	{
		freeCopy();
	}

	void process(void *buffer, DWORD length) override
	{
		if (!copy)
			createCopy();
		if (copy)
			BASS_StreamPutData(copy, buffer, length);
	}
};

typedef EasyDSPStreamCopy Self;

NFX_EXPORT Self *_NewEasyDSPStreamCopy(DWORD channel, int priority)
{
	Self *p = new Self();
	p->priority = priority;
	p->setChannel(channel);
	return p;
}

NFX_EXPORT Self *_NewEasyDSPStreamCopyEmpty() { return new Self(); }
NFX_EXPORT void _DeleteEasyDSPStreamCopy(Self *p) { delete p; }
NFX_EXPORT DWORD _IsAssigned(Self *p) { return p->isAssigned(); }
NFX_EXPORT DWORD _GetChannelHandle(Self *p) { return p->channel; }
NFX_EXPORT void _SetChannelHandle(Self *p, DWORD value) { p->setChannel(value); }
NFX_EXPORT int _GetPriority(Self *p) { return p->priority; }
NFX_EXPORT void _SetPriority(Self *p, int value) { p->setPriority(value); }
NFX_EXPORT DWORD _GetStreamCopy(Self *p) { return p->copy; }
NFX_EXPORT DWORD _GetStreamCopyFlags(Self *p) { return p->copyFlags; }
NFX_EXPORT void _SetStreamCopyFlags(Self *p, DWORD value) { p->copyFlags = value; p->freeCopy(); }
NFX_EXPORT DWORD _GetStreamCopyDevice(Self *p) { return p->copyDevice; }
NFX_EXPORT void _SetStreamCopyDevice(Self *p, DWORD value) { p->copyDevice = value; p->freeCopy(); }
NFX_EXPORT int _GetOutputLatency(Self *p) { return p->outputLatency; }
NFX_EXPORT void _SetOutputLatency(Self *p, int value) { p->outputLatency = value; }
NFX_EXPORT DWORD _GetOutputBuffered(Self *p) { return p->outputBuffered; }
NFX_EXPORT void _SetOutputBuffered(Self *p, DWORD value) { p->outputBuffered = value != 0; }
NFX_EXPORT DWORD _GetSourceMixerStream(Self *p) { return p->sourceMixer; }
NFX_EXPORT void _SetSourceMixerStream(Self *p, DWORD value) { p->sourceMixer = value; }
NFX_EXPORT DWORD _GetTargetMixerStream(Self *p) { return p->targetMixer; }
NFX_EXPORT void _SetTargetMixerStream(Self *p, DWORD value) { p->targetMixer = value; p->freeCopy(); }
NFX_EXPORT void _ReSync(Self *p) { p->reSync(); }
