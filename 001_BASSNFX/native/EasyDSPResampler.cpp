// Native side of DSP_Resampler: a DSP that feeds its channel's data into a push stream, which a
// decoding mixer gives at the target rate and channel count.
#include "EasyDSP.h"

class EasyResampler : public EasyDSP
{
public:
	HSTREAM push = 0, resample = 0;
	DWORD targetRate = 44100, targetChans = 2;
	bool direct = false, mixerBuffered = false;

	~EasyResampler()
	{
		unassign();
	}

protected:
	void onAssign() override
	{
		BASS_CHANNELINFO info;
		if (!BASS_ChannelGetInfo(channel, &info))
			return;
		DWORD flags = BASS_STREAM_DECODE | (info.flags & BASS_SAMPLE_FLOAT);
		push = BASS_StreamCreate(info.freq, info.chans, flags, STREAMPROC_PUSH, nullptr);
		resample = BASS_Mixer_StreamCreate(targetRate, targetChans, flags);
		BASS_Mixer_StreamAddChannel(resample, push, mixerBuffered ? BASS_MIXER_BUFFER : 0);
	}

	void onUnassign() override
	{
		BASS_StreamFree(resample);
		BASS_StreamFree(push);
		push = resample = 0;
	}

	// With direct, pulls what the pushed data gives, so that what is set on the resample stream
	// runs in step with the channel.
	void process(void *buffer, DWORD length) override
	{
		BASS_StreamPutData(push, buffer, length);
		if (!direct)
			return;
		char out[16384];
		DWORD got;
		do
			got = BASS_ChannelGetData(resample, out, sizeof out);
		while (got != (DWORD)-1 && got > 0);
	}
};

typedef EasyResampler Self;

NFX_EXPORT Self *_NewEasyResampler(DWORD channel, int priority)
{
	Self *p = new Self();
	p->priority = priority;
	p->setChannel(channel);
	return p;
}

NFX_EXPORT Self *_NewEasyResamplerEmpty() { return new Self(); }
NFX_EXPORT void _DeleteEasyDSPResampler(Self *p) { delete p; }
NFX_EXPORT DWORD _IsAssigned(Self *p) { return p->isAssigned(); }
NFX_EXPORT DWORD _GetChannelHandle(Self *p) { return p->channel; }
NFX_EXPORT void _SetChannelHandle(Self *p, DWORD value) { p->setChannel(value); }
NFX_EXPORT int _GetPriority(Self *p) { return p->priority; }
NFX_EXPORT void _SetPriority(Self *p, int value) { p->setPriority(value); }
NFX_EXPORT DWORD _GetPushStream(Self *p) { return p->push; }
NFX_EXPORT DWORD _GetResampleStream(Self *p) { return p->resample; }
NFX_EXPORT DWORD _GetTargetSamplerate(Self *p) { return p->targetRate; }
NFX_EXPORT void _SetTargetSamplerate(Self *p, DWORD value) { p->targetRate = value; p->reassign(); }
NFX_EXPORT DWORD _GetTargetNumChans(Self *p) { return p->targetChans; }
NFX_EXPORT void _SetTargetNumChans(Self *p, DWORD value) { p->targetChans = value; p->reassign(); }
NFX_EXPORT DWORD _GetDirect(Self *p) { return p->direct; }
NFX_EXPORT void _SetDirect(Self *p, DWORD value) { p->direct = value != 0; }
NFX_EXPORT DWORD _GetMixerBuffered(Self *p) { return p->mixerBuffered; }
NFX_EXPORT void _SetMixerBuffered(Self *p, DWORD value) { p->mixerBuffered = value != 0; p->reassign(); }
