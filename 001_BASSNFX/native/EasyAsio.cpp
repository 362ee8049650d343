// Native side of EasyAsioHandler: ASIOPROCs that play a BASS channel on an ASIO output, or bring an
// ASIO input into the full-duplex buffer.
#include "FullDuplex.h"

class EasyAsio
{
public:
	// The procs SelectAsioProc chooses between.
	enum { PLAY_OUTPUT = 0, FILL_FULL_DUPLEX = 1 };

	DWORD source = 0;
	int inputChannel = 0, asioProc = PLAY_OUTPUT;
	FullDuplex duplex;
	std::vector<std::pair<BOOL, DWORD>> enabled;

	~EasyAsio()
	{
		cleanAll();
	}

	// Enables the selected proc on the ASIO channel, then starts the device if it is not running.
	bool start(bool input, DWORD channel)
	{
		ASIOPROC *proc = asioProc == PLAY_OUTPUT ? &EasyAsio::playOutput : asioProc == FILL_FULL_DUPLEX ? &EasyAsio::fillFullDuplex : nullptr;
		if (!proc || !BASS_ASIO_ChannelEnable(input, channel, proc, this))
			return false;
		enabled.push_back(std::make_pair((BOOL)input, channel));
		if (input)
			inputChannel = (int)channel;
		return BASS_ASIO_Start(0, 0) || BASS_ErrorGetCode() == BASS_ERROR_ALREADY;
	}

	void cleanAll()
	{
		for (auto &e : enabled)
			BASS_ASIO_ChannelEnable(e.first, e.second, nullptr, nullptr);
		enabled.clear();
		duplex.remove();
		duplex.clear();
	}

private:
	// Fills an output with the source channel's data (its channels averaged), silence past its end.
	static DWORD playOutput(BOOL input, DWORD channel, void *buffer, DWORD length, void *user)
	{
		EasyAsio *p = (EasyAsio *)user;
		BASS_CHANNELINFO info;
		size_t frames = length / 4;
		std::fill((float *)buffer, (float *)buffer + frames, 0.0f);
		if (!p->source || !BASS_ChannelGetInfo(p->source, &info))
			return length;
		std::vector<float> data(frames * info.chans);
		DWORD got = BASS_ChannelGetData(p->source, data.data(), (DWORD)(data.size() * 4) | BASS_DATA_FLOAT);
		for (size_t f = 0; got != (DWORD)-1 && f < got / 4 / info.chans; f++)
			for (DWORD c = 0; c < info.chans; c++)
				((float *)buffer)[f] += data[f * info.chans + c] / info.chans;
		return length;
	}

	static DWORD fillFullDuplex(BOOL input, DWORD channel, void *buffer, DWORD length, void *user)
	{
		((EasyAsio *)user)->duplex.write((const float *)buffer, length / 4, 1);
		return length;
	}
};

typedef EasyAsio Self;

NFX_EXPORT Self *_NewEasyAsio() { return new Self(); }
NFX_EXPORT void _CleanAll(Self *p) { p->cleanAll(); }
NFX_EXPORT void _DeleteAsio(Self *p) { delete p; }
NFX_EXPORT DWORD _GetSourceChannel(Self *p) { return p->source; }
NFX_EXPORT void _SetSourceChannel(Self *p, DWORD value) { p->source = value; }
NFX_EXPORT int _GetInputChannel(Self *p) { return p->inputChannel; }
NFX_EXPORT void _SetInputChannel(Self *p, int value) { p->inputChannel = value; }
NFX_EXPORT DWORD _GetBypassFullDuplex(Self *p) { return p->duplex.bypass; }
NFX_EXPORT void _SetBypassFullDuplex(Self *p, int value) { p->duplex.bypass = value != 0; }
NFX_EXPORT int _GetSamplesNeeded(Self *p) { return p->duplex.samplesNeeded; }
NFX_EXPORT void _SetSamplesNeeded(Self *p, int value) { p->duplex.samplesNeeded = value; }
NFX_EXPORT void _SetBufferSize(Self *p, DWORD size) { p->duplex.limitBytes = size; }
NFX_EXPORT int _GetBufferSize(Self *p) { return (int)p->duplex.limitBytes; }
NFX_EXPORT void _SetAsioProc(Self *p, int asioProc) { p->asioProc = asioProc; }
NFX_EXPORT DWORD _CreateFullDuplexOutputStream(Self *p, DWORD freq, DWORD chans, DWORD flags, int buffered) { return p->duplex.create(freq, chans, flags, buffered != 0); }
NFX_EXPORT int _Start(Self *p, int input, DWORD channel) { return p->start(input != 0, channel); }
