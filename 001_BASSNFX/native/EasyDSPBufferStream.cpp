// Native side of DSP_BufferStream: a DSP that writes its channel's data into a buffer of
// configBuffer ms, and a decoding stream that reads that buffer from its position.
#include "EasyDSP.h"
#include <algorithm>
#include <deque>

class EasyBufferStream : public EasyDSP
{
public:
	HSTREAM stream = 0;
	DWORD streamFlags = 0, outputHandle = 0, configBuffer = 500, length = 0, frame = 1;
	bool outputBuffered = false;
	std::mutex lock;
	std::deque<char> data;
	size_t position = 0;

	EasyBufferStream()
	{
		DWORD ms = BASS_GetConfig(BASS_CONFIG_BUFFER);
		if (ms != (DWORD)-1)
			configBuffer = ms;
	}

	~EasyBufferStream()
	{
		unassign();
	}

	void clear()
	{
		std::lock_guard<std::mutex> g(lock);
		data.clear();
		position = 0;
	}

	void setConfigBuffer(DWORD ms)
	{
		configBuffer = ms;
		if (channel)
			length = (DWORD)BASS_ChannelSeconds2Bytes(channel, ms / 1000.0);
		std::lock_guard<std::mutex> g(lock);
		trim();
	}

	void setPosition(int value)
	{
		std::lock_guard<std::mutex> g(lock);
		position = std::min((size_t)std::max(value, 0), data.size());
	}

protected:
	void onAssign() override
	{
		BASS_CHANNELINFO info;
		if (!BASS_ChannelGetInfo(channel, &info))
			return;
		frame = info.chans * ((info.flags & BASS_SAMPLE_FLOAT) ? 4 : 2);
		setConfigBuffer(configBuffer);
		streamFlags = BASS_STREAM_DECODE | (info.flags & BASS_SAMPLE_FLOAT);
		stream = BASS_StreamCreate(info.freq, info.chans, streamFlags, &EasyBufferStream::read, this);
	}

	void onUnassign() override
	{
		BASS_StreamFree(stream);
		stream = 0;
		clear();
	}

	void process(void *buffer, DWORD bytes) override
	{
		std::lock_guard<std::mutex> g(lock);
		data.insert(data.end(), (char *)buffer, (char *)buffer + bytes);
		trim();
	}

private:
	// Drops the oldest data past the buffer's length; the read position follows it.
	void trim()
	{
		if (data.size() <= length)
			return;
		size_t drop = (data.size() - length) / frame * frame;
		data.erase(data.begin(), data.begin() + drop);
		position = position > drop ? position - drop : 0;
	}

	// Reads from the position, keeping behind what the output still holds when outputBuffered.
	static DWORD read(HSTREAM handle, void *buffer, DWORD bytes, void *user)
	{
		EasyBufferStream *p = (EasyBufferStream *)user;
		DWORD held = p->outputBuffered ? bufferedAs(p->outputHandle, handle) : 0;
		std::lock_guard<std::mutex> g(p->lock);
		size_t available = p->data.size() - p->position;
		available = available > held ? available - held : 0;
		size_t n = std::min((size_t)bytes, available) / p->frame * p->frame;
		std::copy(p->data.begin() + p->position, p->data.begin() + p->position + n, (char *)buffer);
		p->position += n;
		return (DWORD)n;
	}
};

typedef EasyBufferStream Self;

NFX_EXPORT Self *_NewEasyBufferStream(DWORD channel, int priority)
{
	Self *p = new Self();
	p->priority = priority;
	p->setChannel(channel);
	return p;
}

NFX_EXPORT Self *_NewEasyBufferStreamEmpty() { return new Self(); }
NFX_EXPORT void _DeleteEasyDSPBufferStream(Self *p) { delete p; }
NFX_EXPORT DWORD _IsAssigned(Self *p) { return p->isAssigned(); }
NFX_EXPORT DWORD _GetChannelHandle(Self *p) { return p->channel; }
NFX_EXPORT void _SetChannelHandle(Self *p, DWORD value) { p->setChannel(value); }
NFX_EXPORT int _GetPriority(Self *p) { return p->priority; }
NFX_EXPORT void _SetPriority(Self *p, int value) { p->setPriority(value); }
NFX_EXPORT int _GetBufferStream(Self *p) { return (int)p->stream; }
NFX_EXPORT DWORD _GetBufferStreamFlags(Self *p) { return p->streamFlags; }
NFX_EXPORT DWORD _GetOutputHandle(Self *p) { return p->outputHandle; }
NFX_EXPORT void _SetOutputHandle(Self *p, DWORD value) { p->outputHandle = value; }
NFX_EXPORT DWORD _GetOutputBuffered(Self *p) { return p->outputBuffered; }
NFX_EXPORT void _SetOutputBuffered(Self *p, DWORD value) { p->outputBuffered = value != 0; }
NFX_EXPORT DWORD _GetConfigBuffer(Self *p) { return p->configBuffer; }
NFX_EXPORT void _SetConfigBuffer(Self *p, DWORD value) { p->setConfigBuffer(value); }
NFX_EXPORT int _GetConfigBufferLength(Self *p) { return (int)p->length; }
NFX_EXPORT int _GetPosition(Self *p) { return (int)p->position; }
NFX_EXPORT void _SetPosition(Self *p, int value) { p->setPosition(value); }
NFX_EXPORT void _ClearBuffer(Self *p) { p->clear(); }
