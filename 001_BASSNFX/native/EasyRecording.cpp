// Native side of EasyRecording: records from the current recording device, applies the left and
// right gains, and feeds the input stream and the full-duplex buffer.
#include "FullDuplex.h"

class EasyRecording
{
public:
	HRECORD record = 0;
	HSTREAM input = 0;
	FullDuplex duplex;
	float volL = 1, volR = 1;
	DWORD chans = 2;
	bool isFloat = false;

	~EasyRecording()
	{
		stop();
	}

	// With useInput, the recorded data also goes to a push stream in the recording's format
	// (InputChannel); decoding leaves that stream and the full-duplex output to be pulled, else
	// both are played.
	void start(DWORD freq, DWORD channels, DWORD flags, DWORD period, bool decoding, bool useInput)
	{
		stop();
		chans = channels;
		isFloat = (flags & BASS_SAMPLE_FLOAT) != 0;
		if (useInput)
			input = BASS_StreamCreate(freq, chans, (flags & BASS_SAMPLE_FLOAT) | (decoding ? BASS_STREAM_DECODE : 0), STREAMPROC_PUSH, nullptr);
		if (!decoding)
		{
			BASS_ChannelPlay(input, 0);
			BASS_ChannelPlay(duplex.output, 0);
		}
		record = BASS_RecordStart(freq, chans, (flags & 0xFFFF) | (period << 16), &EasyRecording::proc, this);
	}

	void stop()
	{
		HRECORD r = record;
		record = 0;
		if (r)
			BASS_ChannelStop(r);
		if (input)
			BASS_StreamFree(input);
		input = 0;
	}

	DWORD outputChannel() const { return duplex.output; }

private:
	static BOOL proc(HRECORD handle, const void *buffer, DWORD length, void *user)
	{
		EasyRecording *p = (EasyRecording *)user;
		size_t count = length / (p->isFloat ? 4 : 2);
		std::vector<float> f(count);
		for (size_t i = 0; i < count; i++)
		{
			float v = p->isFloat ? ((const float *)buffer)[i] : ((const short *)buffer)[i] / 32768.0f;
			f[i] = v * (p->chans > 1 && i % p->chans == 1 ? p->volR : p->volL);
		}
		if (p->input)
		{
			std::vector<short> pcm(count);
			for (size_t i = 0; !p->isFloat && i < count; i++)
				pcm[i] = (short)std::max(-32768.0f, std::min(32767.0f, f[i] * 32768.0f));
			BASS_StreamPutData(p->input, p->isFloat ? (void *)f.data() : (void *)pcm.data(), length);
		}
		p->duplex.write(f.data(), count / p->chans, p->chans);
		return 1;
	}
};

typedef EasyRecording Self;

NFX_EXPORT Self *_NewEasyRecording() { return new Self(); }
NFX_EXPORT void _DeleteEasyRecording(Self *p) { delete p; }
NFX_EXPORT DWORD _GetHandle(Self *p) { return p->record; }
NFX_EXPORT DWORD _GetInputChannel(Self *p) { return p->input; }
NFX_EXPORT DWORD _GetOutputChannel(Self *p) { return p->outputChannel(); }
NFX_EXPORT void _ClearRecordingBuffer(Self *p) { p->duplex.clear(); }
NFX_EXPORT DWORD _GetBypassFullDuplex(Self *p) { return p->duplex.bypass; }
NFX_EXPORT void _SetBypassFullDuplex(Self *p, int value) { p->duplex.bypass = value != 0; }
NFX_EXPORT void _SetVolL(Self *p, float value) { p->volL = value; }
NFX_EXPORT void _SetVolR(Self *p, float value) { p->volR = value; }
NFX_EXPORT int _GetSamplesNeeded(Self *p) { return p->duplex.samplesNeeded; }
NFX_EXPORT void _SetSamplesNeeded(Self *p, int value) { p->duplex.samplesNeeded = value; }
NFX_EXPORT DWORD _CreateFullDuplexOutputStream(Self *p, DWORD freq, DWORD chans, DWORD flags, int buffered) { return p->duplex.create(freq, chans, flags, buffered != 0); }
NFX_EXPORT void _RemoveFullDuplexOutputStream(Self *p) { p->duplex.remove(); }
NFX_EXPORT void _Start(Self *p, DWORD freq, DWORD chans, DWORD flags, DWORD period, int decoding, int useinput) { p->start(freq, chans, flags, period, decoding != 0, useinput != 0); }
NFX_EXPORT void _Stop(Self *p) { p->stop(); }
