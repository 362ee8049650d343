// Stand-in of the BASS native library and its add-ons (libbass.so), written from this project's
// callers. One process-wide state under one lock: devices, current device, handles, channels.
// The devices are plain stand-ins: output device 0 "No sound" and device 1, the default, which
// plays in real time and, when BASS_STUB_OUTPUT_DIR names a folder, writes what it plays to
// device1.wav there (32-bit float, one WAV channel per speaker).
#include "bass.h"
#include <dlfcn.h>
#include <algorithm>
#include <atomic>
#include <chrono>
#include <cmath>
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <deque>
#include <map>
#include <memory>
#include <mutex>
#include <string>
#include <thread>
#include <vector>

namespace {

std::recursive_mutex lockAll;
typedef std::lock_guard<std::recursive_mutex> Guard;
thread_local int lastError = BASS_OK;
DWORD nextHandle = 1;
std::map<DWORD, DWORD> config = { { BASS_CONFIG_BUFFER, 500 }, { BASS_CONFIG_UPDATEPERIOD, 10 } };

template <typename T> T fail(int code, T value)
{
	lastError = code;
	return value;
}

template <typename T> T ok(T value)
{
	lastError = BASS_OK;
	return value;
}

enum Kind { FILESTREAM, PUSH, USER, MIXER, SPLIT, RECORD };

struct Dsp { HDSP handle; DSPPROC *proc; void *user; int priority; };

// Tempo and beat detection of BASS_FX on the data leaving a channel: an energy envelope of 200
// hops a second, a beat where a hop's energy jumps above the recent ones, and a tempo from the
// autocorrelation of the envelope's rises between the lags of the max and min BPM.
struct Analysis
{
	BPMPROC *bpmProc = nullptr;
	BPMBEATPROC *beatProc = nullptr;
	void *user = nullptr;
	double period = 0;
	int minLag = 0, maxLag = 0;
	size_t hop = 220, inHop = 0, nextReport = 0;
	uint64_t frames = 0;
	double energy = 0;
	std::vector<float> envelope, rises;
	uint64_t lastBeat = 0;
	bool beaten = false;

	void feed(DWORD chan, const float *data, size_t count, DWORD chans, DWORD freq)
	{
		hop = freq / 200;
		for (size_t f = 0; f < count / chans; f++, frames++)
		{
			float mono = 0;
			for (DWORD c = 0; c < chans; c++)
				mono += data[f * chans + c] / chans;
			energy += mono * mono;
			if (++inHop < hop)
				continue;
			hopDone(chan, freq, (float)(energy / hop));
			inHop = 0;
			energy = 0;
		}
	}

	void hopDone(DWORD chan, DWORD freq, float e)
	{
		size_t n = envelope.size();
		float recent = 0;
		for (size_t i = n > 40 ? n - 40 : 0; i < n; i++)
			recent = std::max(recent, envelope[i]);
		rises.push_back(n ? std::max(0.0f, e - envelope[n - 1]) : 0.0f);
		envelope.push_back(e);
		uint64_t start = frames + 1 - hop;
		if (beatProc && e > 1e-6f && e > 4 * recent && (!beaten || start - lastBeat > freq / 10))
		{
			beaten = true;
			lastBeat = start;
			beatProc(chan, (double)start / freq, user);
		}
		if (bpmProc && envelope.size() >= nextReport)
		{
			nextReport = envelope.size() + (size_t)(period * 200);
			float bpm = tempo();
			if (bpm > 0)
				bpmProc(chan, bpm, user);
		}
	}

	double correlation(int lag) const
	{
		double sum = 0;
		for (size_t i = lag; i < rises.size(); i++)
			sum += rises[i] * rises[i - lag];
		return sum / (rises.size() - lag);
	}

	// The shortest lag whose correlation comes near the best, refined between its neighbours.
	float tempo() const
	{
		int top = std::min<int>(maxLag, (int)rises.size() / 2);
		if (top <= minLag)
			return 0;
		std::vector<double> r(top + 2, 0.0);
		double best = 0;
		for (int lag = std::max(1, minLag - 1); lag <= top + 1; lag++)
			best = std::max(best, r[lag] = correlation(lag));
		if (best <= 0)
			return 0;
		for (int lag = minLag; lag <= top; lag++)
		{
			if (r[lag] < 0.9 * best || r[lag] < r[lag + 1])
				continue;
			double a = r[lag - 1], b = r[lag], c = r[lag + 1], d = a - 2 * b + c;
			double shift = d < 0 ? 0.5 * (a - c) / d : 0;
			return (float)(60.0 * 200 / (lag + shift));
		}
		return 0;
	}
};

struct Channel;

// A mixer's source: its frames at the source's rate, already in the mixer's channel count.
struct MixSource { DWORD handle; double pos = 0; std::vector<float> pending; bool ended = false; };

struct Channel
{
	DWORD handle = 0;
	Kind kind = FILESTREAM;
	DWORD freq = 44100, chans = 2, flags = 0, ctype = BASS_CTYPE_STREAM, device = 0;
	std::string filename;
	std::vector<float> samples;
	size_t position = 0;
	std::deque<uint8_t> queue;
	bool ended = false, playing = false;
	STREAMPROC *proc = nullptr;
	void *user = nullptr;
	std::vector<MixSource> sources;
	DWORD mixer = 0, source = 0;
	std::vector<Dsp> dsps;
	std::vector<HFX> fx;
	std::unique_ptr<Analysis> bpm, beat;

	bool isFloat() const { return (flags & BASS_SAMPLE_FLOAT) != 0; }
	DWORD frameBytes() const { return chans * (isFloat() ? 4 : 2); }
};

std::map<DWORD, std::unique_ptr<Channel>> channels;

Channel *find(DWORD handle)
{
	auto it = channels.find(handle);
	return it == channels.end() ? nullptr : it->second.get();
}

void toFloat(const uint8_t *src, bool isFloat, size_t count, float *dst)
{
	if (isFloat)
		memcpy(dst, src, count * 4);
	else
		for (size_t i = 0; i < count; i++)
			dst[i] = ((const int16_t *)src)[i] / 32768.0f;
}

void fromFloat(const float *src, size_t count, bool isFloat, uint8_t *dst)
{
	if (isFloat)
		memcpy(dst, src, count * 4);
	else
		for (size_t i = 0; i < count; i++)
		{
			float v = src[i] * 32768.0f;
			((int16_t *)dst)[i] = (int16_t)(v > 32767 ? 32767 : v < -32768 ? -32768 : v);
		}
}

// Maps frames of inChans channels onto outChans: fewer inputs repeat, more inputs are averaged.
void mapChannels(const float *in, DWORD inChans, size_t frames, DWORD outChans, float *out)
{
	for (size_t f = 0; f < frames; f++)
		for (DWORD c = 0; c < outChans; c++)
		{
			if (inChans <= outChans)
			{
				out[f * outChans + c] = in[f * inChans + c % inChans];
				continue;
			}
			float sum = 0;
			int n = 0;
			for (DWORD j = c; j < inChans; j += outChans, n++)
				sum += in[f * inChans + j];
			out[f * outChans + c] = sum / n;
		}
}

DWORD channelRead(Channel *c, void *buffer, DWORD bytes);

// Fills out (frames at the mixer's rate and channel count) with the sum of the mixer's sources;
// returns how many frames any source gave.
size_t mixSources(Channel *m, float *out, size_t frames)
{
	size_t most = 0;
	for (MixSource &s : m->sources)
	{
		Channel *src = find(s.handle);
		if (!src)
			continue;
		double ratio = (double)src->freq / m->freq;
		size_t need = (size_t)std::floor(s.pos + frames * ratio) + 2;
		while (!s.ended && s.pending.size() / m->chans < need)
		{
			size_t want = need - s.pending.size() / m->chans;
			std::vector<uint8_t> raw(want * src->frameBytes());
			DWORD got = channelRead(src, raw.data(), (DWORD)raw.size());
			if (got == (DWORD)-1 || got == 0)
			{
				s.ended = got == (DWORD)-1 || src->kind == FILESTREAM;
				break;
			}
			size_t gotFrames = got / src->frameBytes();
			std::vector<float> f(gotFrames * src->chans), mapped(gotFrames * m->chans);
			toFloat(raw.data(), src->isFloat(), f.size(), f.data());
			mapChannels(f.data(), src->chans, gotFrames, m->chans, mapped.data());
			s.pending.insert(s.pending.end(), mapped.begin(), mapped.end());
		}
		size_t have = s.pending.size() / m->chans, made = 0;
		for (; made < frames; made++)
		{
			double p = s.pos + made * ratio;
			size_t i0 = (size_t)p;
			double frac = p - i0;
			if (i0 >= have || (frac > 0 && i0 + 1 >= have))
				break;
			for (DWORD c = 0; c < m->chans; c++)
			{
				float v = s.pending[i0 * m->chans + c];
				if (frac > 0)
					v += (float)(frac * (s.pending[(i0 + 1) * m->chans + c] - v));
				out[made * m->chans + c] += v;
			}
		}
		s.pos += made * ratio;
		size_t drop = std::min((size_t)s.pos, have);
		s.pending.erase(s.pending.begin(), s.pending.begin() + drop * m->chans);
		s.pos -= drop;
		most = std::max(most, made);
	}
	return most;
}

// What the channel itself produces, in its own format; -1 once a decoding channel has ended.
DWORD rawRead(Channel *c, uint8_t *buffer, DWORD bytes)
{
	DWORD fb = c->frameBytes();
	size_t frames = bytes / fb;
	switch (c->kind)
	{
	case FILESTREAM:
	{
		size_t left = c->samples.size() / c->chans - c->position;
		if (left == 0)
			return (DWORD)-1;
		frames = std::min(frames, left);
		fromFloat(&c->samples[c->position * c->chans], frames * c->chans, c->isFloat(), buffer);
		c->position += frames;
		return (DWORD)(frames * fb);
	}
	case PUSH:
	{
		if (c->queue.empty() && c->ended)
			return (DWORD)-1;
		size_t n = std::min((size_t)frames * fb, c->queue.size());
		std::copy(c->queue.begin(), c->queue.begin() + n, buffer);
		c->queue.erase(c->queue.begin(), c->queue.begin() + n);
		return (DWORD)n;
	}
	case USER:
	{
		if (c->ended)
			return (DWORD)-1;
		DWORD r = c->proc(c->handle, buffer, (DWORD)(frames * fb), c->user);
		if (r & BASS_STREAMPROC_END)
			c->ended = true;
		r &= ~BASS_STREAMPROC_END;
		return r == 0 && c->ended ? (DWORD)-1 : r;
	}
	case MIXER:
	{
		std::vector<float> mix(frames * c->chans, 0.0f);
		size_t made = mixSources(c, mix.data(), frames);
		if (c->flags & BASS_MIXER_NONSTOP)
			made = frames;
		fromFloat(mix.data(), made * c->chans, c->isFloat(), buffer);
		return (DWORD)(made * fb);
	}
	case SPLIT:
	{
		Channel *src = find(c->source);
		if (!src)
			return (DWORD)-1;
		std::vector<uint8_t> raw(frames * src->frameBytes());
		DWORD got = channelRead(src, raw.data(), (DWORD)raw.size());
		if (got == (DWORD)-1)
			return got;
		size_t n = got / src->frameBytes() * src->chans;
		std::vector<float> f(n);
		toFloat(raw.data(), src->isFloat(), n, f.data());
		fromFloat(f.data(), n, c->isFloat(), buffer);
		return (DWORD)(n / c->chans * fb);
	}
	default:
		return 0;
	}
}

// A channel's data as it leaves the channel: produced, then run through its DSP chain.
DWORD channelRead(Channel *c, void *buffer, DWORD bytes)
{
	DWORD handle = c->handle;
	DWORD got = rawRead(c, (uint8_t *)buffer, bytes);
	if (got == (DWORD)-1 || got == 0)
		return got;
	std::vector<Dsp> chain = c->dsps;
	for (const Dsp &d : chain)
	{
		if (!find(handle))
			break;
		d.proc(d.handle, handle, buffer, got, d.user);
	}
	if ((c = find(handle)) && (c->bpm || c->beat))
	{
		std::vector<float> f(got / (c->isFloat() ? 4 : 2));
		toFloat((const uint8_t *)buffer, c->isFloat(), f.size(), f.data());
		for (Analysis *a : { c->bpm.get(), c->beat.get() })
			if (a)
				a->feed(handle, f.data(), f.size(), c->chans, c->freq);
	}
	return got;
}

// ---- output devices -------------------------------------------------------------------------

// What a stand-in output plays, written to NAME.wav in BASS_STUB_OUTPUT_DIR when that is set:
// 32-bit float, one WAV channel a speaker.
struct WavOut
{
	FILE *file = nullptr;
	uint32_t bytes = 0, chans = 2, rate = 44100;

	void open(const char *name, DWORD freq, DWORD channels)
	{
		const char *dir = getenv("BASS_STUB_OUTPUT_DIR");
		if (!dir || !*dir)
			return;
		bytes = 0;
		rate = freq;
		chans = channels;
		if ((file = fopen((std::string(dir) + "/" + name + ".wav").c_str(), "wb")))
			header();
	}

	void write(const float *data, size_t count)
	{
		if (!file)
			return;
		fwrite(data, 4, count, file);
		bytes += (uint32_t)(count * 4);
	}

	void close()
	{
		if (!file)
			return;
		header();
		fclose(file);
		file = nullptr;
	}

	void header()
	{
		uint32_t riff = 36 + bytes, byteRate = rate * chans * 4, fmtSize = 16;
		uint16_t format = 3, ch = (uint16_t)chans, align = (uint16_t)(chans * 4), bits = 32;
		fseek(file, 0, SEEK_SET);
		fwrite("RIFF", 1, 4, file); fwrite(&riff, 4, 1, file); fwrite("WAVEfmt ", 1, 8, file);
		fwrite(&fmtSize, 4, 1, file); fwrite(&format, 2, 1, file); fwrite(&ch, 2, 1, file);
		fwrite(&rate, 4, 1, file); fwrite(&byteRate, 4, 1, file); fwrite(&align, 2, 1, file);
		fwrite(&bits, 2, 1, file); fwrite("data", 1, 4, file); fwrite(&bytes, 4, 1, file);
		fseek(file, 0, SEEK_END);
	}
};

// A stand-in device's clock: a thread that hands tick the frames due every period, in real time,
// until running is cleared.
struct Clock
{
	std::thread thread;
	std::atomic<bool> running { false };

	template <typename Tick> void start(DWORD freq, DWORD periodMs, Tick tick)
	{
		running = true;
		thread = std::thread([this, freq, periodMs, tick]() mutable {
			auto begin = std::chrono::steady_clock::now();
			uint64_t done = 0;
			while (running)
			{
				std::this_thread::sleep_for(std::chrono::milliseconds(std::max<DWORD>(periodMs, 5)));
				double elapsed = std::chrono::duration<double>(std::chrono::steady_clock::now() - begin).count();
				uint64_t due = (uint64_t)(elapsed * freq);
				if (due > done && running)
					tick((size_t)(due - done));
				done = due;
			}
		});
	}

	// Called without the lock, since tick takes it.
	void stop()
	{
		running = false;
		if (thread.joinable() && thread.get_id() != std::this_thread::get_id())
			thread.join();
	}
};

struct Device
{
	const char *name, *driver;
	bool init = false;
	DWORD freq = 44100, flags = 0;
	Clock clock;
	WavOut wav;

	DWORD speakers() const { return (flags & BASS_DEVICE_SPEAKERS) ? 8 : 2; }
};

Device outputs[2] = { { "No sound", "" }, { "Default", "stub" } };
DWORD currentDevice = 0;

int readWav(const char *file, Channel &c);

// The input every stand-in input device hears: the WAV file named by BASS_STUB_INPUT_WAV, from its
// start when the device starts, then silence.
struct Input
{
	Channel wav;
	size_t position = 0;

	void open()
	{
		const char *file = getenv("BASS_STUB_INPUT_WAV");
		wav.samples.clear();
		position = 0;
		if (file && *file)
			readWav(file, wav);
	}

	// Frames of chans channels, as floats.
	void read(float *out, size_t frames, DWORD chans)
	{
		size_t have = wav.chans ? wav.samples.size() / wav.chans : 0;
		size_t n = position < have ? std::min(frames, have - position) : 0;
		std::fill(out, out + frames * chans, 0.0f);
		if (n)
			mapChannels(&wav.samples[position * wav.chans], wav.chans, n, chans, out);
		position += n;
	}
};

// Mixes every playing channel of the device into frames of its speakers; a stereo channel goes to
// the speaker pair its flags name.
void renderDevice(DWORD dev, float *out, size_t frames)
{
	Device &d = outputs[dev];
	DWORD spk = d.speakers();
	for (auto &entry : channels)
	{
		Channel *c = entry.second.get();
		if (!c->playing || c->device != dev)
			continue;
		size_t srcFrames = (size_t)std::ceil(frames * (double)c->freq / d.freq);
		std::vector<uint8_t> raw(srcFrames * c->frameBytes());
		DWORD got = channelRead(c, raw.data(), (DWORD)raw.size());
		if (got == (DWORD)-1)
		{
			c->playing = false;
			continue;
		}
		size_t have = got / c->frameBytes();
		std::vector<float> f(have * c->chans);
		toFloat(raw.data(), c->isFloat(), f.size(), f.data());
		// The WAV channel order: front, centre/LFE, rear, rear2.
		static const DWORD pairOf[] = { 0, 0, 2, 1, 3 };
		DWORD flag = (c->flags & BASS_SPEAKER_MASK) >> 24;
		DWORD first = (flag >= 1 && flag <= 4 && pairOf[flag] < spk / 2 && c->chans <= 2) ? pairOf[flag] * 2 : 0;
		for (size_t i = 0; i < frames; i++)
		{
			size_t s = (size_t)(i * (double)c->freq / d.freq);
			if (s >= have)
				break;
			for (DWORD ch = 0; ch < std::max<DWORD>(c->chans, 2) && first + ch < spk; ch++)
				out[i * spk + first + ch] += f[s * c->chans + ch % c->chans];
		}
	}
}

void deviceTick(DWORD dev, size_t frames)
{
	Guard g(lockAll);
	Device &d = outputs[dev];
	std::vector<float> out(frames * d.speakers(), 0.0f);
	renderDevice(dev, out.data(), frames);
	d.wav.write(out.data(), out.size());
}

HSTREAM newChannel(std::unique_ptr<Channel> c)
{
	c->handle = nextHandle++;
	c->device = currentDevice;
	HSTREAM h = c->handle;
	channels[h] = std::move(c);
	return ok(h);
}

void detachSource(Channel *c)
{
	Channel *m = find(c->mixer);
	if (m)
		for (size_t i = 0; i < m->sources.size(); i++)
			if (m->sources[i].handle == c->handle)
				m->sources.erase(m->sources.begin() + i--);
	c->mixer = 0;
}

void freeChannel(DWORD handle)
{
	Channel *c = find(handle);
	detachSource(c);
	for (MixSource &s : c->sources)
		if (Channel *src = find(s.handle))
			src->mixer = 0;
	channels.erase(handle);
}

// Decodes a 16-bit PCM or 32-bit float WAV file into c; returns BASS_OK or the error code.
int readWav(const char *file, Channel &c)
{
	FILE *f = fopen(file, "rb");
	if (!f)
		return BASS_ERROR_FILEOPEN;
	std::vector<uint8_t> data;
	uint8_t buf[65536];
	size_t n;
	while ((n = fread(buf, 1, sizeof buf, f)) > 0)
		data.insert(data.end(), buf, buf + n);
	fclose(f);
	if (data.size() < 12 || memcmp(&data[0], "RIFF", 4) || memcmp(&data[8], "WAVE", 4))
		return BASS_ERROR_FILEFORM;
	uint16_t format = 0, bits = 0;
	for (size_t p = 12; p + 8 <= data.size();)
	{
		uint32_t size;
		memcpy(&size, &data[p + 4], 4);
		size = (uint32_t)std::min<size_t>(size, data.size() - p - 8);
		const uint8_t *body = &data[p + 8];
		if (!memcmp(&data[p], "fmt ", 4) && size >= 16)
		{
			uint16_t ch;
			memcpy(&format, body, 2); memcpy(&ch, body + 2, 2);
			memcpy(&c.freq, body + 4, 4); memcpy(&bits, body + 14, 2);
			c.chans = ch;
		}
		else if (!memcmp(&data[p], "data", 4))
		{
			bool isFloat = format == 3 && bits == 32;
			if (!isFloat && !(format == 1 && bits == 16))
				return BASS_ERROR_FILEFORM;
			c.samples.resize(size / (bits / 8));
			toFloat(body, isFloat, c.samples.size(), c.samples.data());
			c.ctype = isFloat ? BASS_CTYPE_STREAM_WAV_FLOAT : BASS_CTYPE_STREAM_WAV_PCM;
			return c.chans > 0 ? BASS_OK : BASS_ERROR_FILEFORM;
		}
		p += 8 + size + (size & 1);
	}
	return BASS_ERROR_FILEFORM;
}

std::map<HPLUGIN, void *> plugins;
std::map<HWMENCODE, FILE *> encoders;
void stopRecording(std::unique_lock<std::recursive_mutex> &g, HRECORD handle);

} // namespace

extern "C" {

DWORD BASS_GetVersion(void) { return 0x02040000; }
DWORD BASS_Mixer_GetVersion(void) { return 0x02040000; }
DWORD BASS_FX_GetVersion(void) { return 0x02040000; }
DWORD BASS_Encode_GetVersion(void) { return 0x02040000; }
DWORD BASS_WADSP_GetVersion(void) { return 0x02040000; }
DWORD BASS_WASAPI_GetVersion(void) { return 0x02040000; }
DWORD BASS_ASIO_GetVersion(void) { return 0x01020000; }
int BASS_ErrorGetCode(void) { return lastError; }

BOOL BASS_SetConfig(DWORD option, DWORD value)
{
	Guard g(lockAll);
	config[option] = value;
	return ok(1);
}

DWORD BASS_GetConfig(DWORD option)
{
	Guard g(lockAll);
	auto it = config.find(option);
	return it == config.end() ? fail(BASS_ERROR_ILLPARAM, (DWORD)-1) : ok(it->second);
}

BOOL BASS_GetDeviceInfo(DWORD device, BASS_DEVICEINFO *info)
{
	Guard g(lockAll);
	if (device >= 2)
		return fail(BASS_ERROR_DEVICE, 0);
	info->name = outputs[device].name;
	info->driver = outputs[device].driver;
	info->flags = BASS_DEVICE_ENABLED | (device == 1 ? BASS_DEVICE_DEFAULT : 0) | (outputs[device].init ? BASS_DEVICE_INIT : 0);
	return ok(1);
}

BOOL BASS_Init(int device, DWORD freq, DWORD flags, void *win)
{
	Guard g(lockAll);
	if (device == -1)
		device = 1;
	if (device < 0 || device >= 2)
		return fail(BASS_ERROR_DEVICE, 0);
	Device &d = outputs[device];
	if (d.init)
		return fail(BASS_ERROR_ALREADY, 0);
	d.init = true;
	d.freq = freq ? freq : 44100;
	d.flags = flags;
	currentDevice = device;
	if (device == 1)
	{
		d.wav.open("device1", d.freq, d.speakers());
		d.clock.start(d.freq, config[BASS_CONFIG_UPDATEPERIOD], [](size_t frames) { deviceTick(1, frames); });
	}
	return ok(1);
}

BOOL BASS_Free(void)
{
	std::unique_lock<std::recursive_mutex> g(lockAll);
	Device &d = outputs[currentDevice];
	if (!d.init)
		return fail(BASS_ERROR_INIT, 0);
	g.unlock();
	d.clock.stop();
	g.lock();
	std::vector<DWORD> owned;
	for (auto &entry : channels)
		if (entry.second->device == currentDevice)
			owned.push_back(entry.first);
	for (DWORD h : owned)
		if (find(h))
			freeChannel(h);
	d.wav.close();
	d.init = false;
	return ok(1);
}

BOOL BASS_SetDevice(DWORD device)
{
	Guard g(lockAll);
	if (device >= 2)
		return fail(BASS_ERROR_DEVICE, 0);
	currentDevice = device;
	return outputs[device].init ? ok(1) : fail(BASS_ERROR_INIT, 0);
}

DWORD BASS_GetDevice(void)
{
	Guard g(lockAll);
	return outputs[currentDevice].init ? ok(currentDevice) : fail(BASS_ERROR_INIT, (DWORD)-1);
}

BOOL BASS_GetInfo(BASS_INFO *info)
{
	Guard g(lockAll);
	Device &d = outputs[currentDevice];
	if (!d.init)
		return fail(BASS_ERROR_INIT, 0);
	*info = BASS_INFO { 0, 10, 9, currentDevice == 1 ? 20u : 0u, d.flags, d.speakers(), d.freq };
	return ok(1);
}

HPLUGIN BASS_PluginLoad(const char *file, DWORD flags)
{
	Guard g(lockAll);
	void *lib = dlopen(file, RTLD_NOW | RTLD_LOCAL);
	if (!lib)
		return fail(BASS_ERROR_FILEOPEN, 0);
	if (!dlsym(lib, "BASSplugin_GetInfo"))
	{
		dlclose(lib);
		return fail(BASS_ERROR_FILEFORM, 0);
	}
	plugins[nextHandle] = lib;
	return ok(nextHandle++);
}

BOOL BASS_PluginFree(HPLUGIN handle)
{
	Guard g(lockAll);
	auto it = plugins.find(handle);
	if (it == plugins.end())
		return fail(BASS_ERROR_HANDLE, 0);
	dlclose(it->second);
	plugins.erase(it);
	return ok(1);
}

const BASS_PLUGININFO *BASS_PluginGetInfo(HPLUGIN handle)
{
	Guard g(lockAll);
	auto it = plugins.find(handle);
	if (it == plugins.end())
		return fail(BASS_ERROR_HANDLE, (const BASS_PLUGININFO *)nullptr);
	typedef const BASS_PLUGININFO *(GetInfo)(void);
	return ok(((GetInfo *)dlsym(it->second, "BASSplugin_GetInfo"))());
}

HSTREAM BASS_StreamCreateFile(BOOL mem, const void *file, QWORD offset, QWORD length, DWORD flags)
{
	Guard g(lockAll);
	if (!outputs[currentDevice].init)
		return fail(BASS_ERROR_INIT, 0);
	std::unique_ptr<Channel> c(new Channel());
	if (mem)
		return fail(BASS_ERROR_NOTAVAIL, 0);
	int error = readWav((const char *)file, *c);
	if (error != BASS_OK)
		return fail(error, 0);
	c->flags = flags;
	c->filename = (const char *)file;
	return newChannel(std::move(c));
}

HSTREAM BASS_StreamCreate(DWORD freq, DWORD chans, DWORD flags, STREAMPROC *proc, void *user)
{
	Guard g(lockAll);
	if (!outputs[currentDevice].init)
		return fail(BASS_ERROR_INIT, 0);
	if (!freq || !chans || !proc)
		return fail(BASS_ERROR_ILLPARAM, 0);
	std::unique_ptr<Channel> c(new Channel());
	c->kind = proc == STREAMPROC_PUSH ? PUSH : USER;
	c->freq = freq;
	c->chans = chans;
	c->flags = flags;
	c->proc = proc;
	c->user = user;
	return newChannel(std::move(c));
}

DWORD BASS_StreamPutData(HSTREAM handle, const void *buffer, DWORD length)
{
	Guard g(lockAll);
	Channel *c = find(handle);
	if (!c || c->kind != PUSH)
		return fail(BASS_ERROR_HANDLE, (DWORD)-1);
	if (c->ended)
		return fail(BASS_ERROR_ENDED, (DWORD)-1);
	DWORD bytes = length & ~BASS_STREAMPROC_END;
	if (buffer && bytes)
		c->queue.insert(c->queue.end(), (const uint8_t *)buffer, (const uint8_t *)buffer + bytes);
	if (length & BASS_STREAMPROC_END)
		c->ended = true;
	return ok((DWORD)c->queue.size());
}

BOOL BASS_StreamFree(HSTREAM handle)
{
	Guard g(lockAll);
	if (!find(handle))
		return fail(BASS_ERROR_HANDLE, 0);
	freeChannel(handle);
	return ok(1);
}

DWORD BASS_ChannelGetData(DWORD handle, void *buffer, DWORD length)
{
	Guard g(lockAll);
	Channel *c = find(handle);
	if (!c)
		return fail(BASS_ERROR_HANDLE, (DWORD)-1);
	if (length == BASS_DATA_AVAILABLE)
		return ok(c->kind == PUSH ? (DWORD)c->queue.size() : 0);
	if (!(c->flags & BASS_STREAM_DECODE))
		return fail(BASS_ERROR_NOTAVAIL, (DWORD)-1);
	bool asFloat = (length & BASS_DATA_FLOAT) != 0;
	length &= 0x0FFFFFFF;
	if (asFloat && !c->isFloat())
	{
		std::vector<uint8_t> raw(length / 2);
		DWORD got = channelRead(c, raw.data(), (DWORD)raw.size());
		if (got == (DWORD)-1)
			return fail(BASS_ERROR_ENDED, got);
		toFloat(raw.data(), false, got / 2, (float *)buffer);
		return ok(got * 2);
	}
	DWORD got = channelRead(c, buffer, length);
	return got == (DWORD)-1 ? fail(BASS_ERROR_ENDED, got) : ok(got);
}

BOOL BASS_ChannelPlay(DWORD handle, BOOL restart)
{
	Guard g(lockAll);
	Channel *c = find(handle);
	if (!c)
		return fail(BASS_ERROR_HANDLE, 0);
	if (c->flags & BASS_STREAM_DECODE)
		return fail(BASS_ERROR_DECODE, 0);
	if (restart && c->kind == FILESTREAM)
		c->position = 0;
	c->playing = true;
	return ok(1);
}

BOOL BASS_ChannelStop(DWORD handle)
{
	std::unique_lock<std::recursive_mutex> g(lockAll);
	Channel *c = find(handle);
	if (!c)
		return fail(BASS_ERROR_HANDLE, 0);
	if (c->kind == RECORD)
		stopRecording(g, handle);
	else
		c->playing = false;
	return ok(1);
}

BOOL BASS_ChannelGetInfo(DWORD handle, BASS_CHANNELINFO *info)
{
	Guard g(lockAll);
	Channel *c = find(handle);
	if (!c)
		return fail(BASS_ERROR_HANDLE, 0);
	*info = BASS_CHANNELINFO { c->freq, c->chans, c->flags, c->ctype, c->isFloat() ? 32u : 16u, 0, c->filename.empty() ? nullptr : c->filename.c_str() };
	return ok(1);
}

QWORD BASS_ChannelSeconds2Bytes(DWORD handle, double pos)
{
	Guard g(lockAll);
	Channel *c = find(handle);
	if (!c)
		return fail(BASS_ERROR_HANDLE, (QWORD)-1);
	return ok((QWORD)(pos * c->freq) * c->frameBytes());
}

double BASS_ChannelBytes2Seconds(DWORD handle, QWORD pos)
{
	Guard g(lockAll);
	Channel *c = find(handle);
	if (!c)
		return fail(BASS_ERROR_HANDLE, -1.0);
	return ok((double)(pos / c->frameBytes()) / c->freq);
}

HDSP BASS_ChannelSetDSP(DWORD handle, DSPPROC *proc, void *user, int priority)
{
	Guard g(lockAll);
	Channel *c = find(handle);
	if (!c)
		return fail(BASS_ERROR_HANDLE, 0);
	size_t at = 0;
	while (at < c->dsps.size() && c->dsps[at].priority >= priority)
		at++;
	c->dsps.insert(c->dsps.begin() + at, Dsp { nextHandle, proc, user, priority });
	return ok(nextHandle++);
}

BOOL BASS_ChannelRemoveDSP(DWORD handle, HDSP dsp)
{
	Guard g(lockAll);
	Channel *c = find(handle);
	if (!c)
		return fail(BASS_ERROR_HANDLE, 0);
	for (size_t i = 0; i < c->dsps.size(); i++)
		if (c->dsps[i].handle == dsp)
		{
			c->dsps.erase(c->dsps.begin() + i);
			return ok(1);
		}
	return fail(BASS_ERROR_HANDLE, 0);
}

HFX BASS_ChannelSetFX(DWORD handle, DWORD type, int priority)
{
	Guard g(lockAll);
	Channel *c = find(handle);
	if (!c)
		return fail(BASS_ERROR_HANDLE, 0);
	c->fx.push_back(nextHandle);
	return ok(nextHandle++);
}

BOOL BASS_ChannelRemoveFX(DWORD handle, HFX fx)
{
	Guard g(lockAll);
	Channel *c = find(handle);
	if (!c)
		return fail(BASS_ERROR_HANDLE, 0);
	for (size_t i = 0; i < c->fx.size(); i++)
		if (c->fx[i] == fx)
		{
			c->fx.erase(c->fx.begin() + i);
			return ok(1);
		}
	return fail(BASS_ERROR_HANDLE, 0);
}

HSTREAM BASS_Mixer_StreamCreate(DWORD freq, DWORD chans, DWORD flags)
{
	Guard g(lockAll);
	if (!outputs[currentDevice].init)
		return fail(BASS_ERROR_INIT, 0);
	std::unique_ptr<Channel> c(new Channel());
	c->kind = MIXER;
	c->freq = freq;
	c->chans = chans;
	c->flags = flags;
	c->ctype = BASS_CTYPE_STREAM_MIXER;
	return newChannel(std::move(c));
}

BOOL BASS_Mixer_StreamAddChannel(HSTREAM handle, DWORD channel, DWORD flags)
{
	Guard g(lockAll);
	Channel *m = find(handle), *c = find(channel);
	if (!m || m->kind != MIXER || !c || c == m)
		return fail(BASS_ERROR_HANDLE, 0);
	if (!(c->flags & BASS_STREAM_DECODE))
		return fail(BASS_ERROR_DECODE, 0);
	if (c->mixer)
		return fail(BASS_ERROR_ALREADY, 0);
	c->mixer = handle;
	MixSource s;
	s.handle = channel;
	m->sources.push_back(s);
	return ok(1);
}

BOOL BASS_Mixer_ChannelRemove(DWORD handle)
{
	Guard g(lockAll);
	Channel *c = find(handle);
	if (!c || !c->mixer)
		return fail(BASS_ERROR_HANDLE, 0);
	detachSource(c);
	return ok(1);
}

HSTREAM BASS_Split_StreamCreate(DWORD channel, DWORD flags, const int *chanmap)
{
	Guard g(lockAll);
	Channel *src = find(channel);
	if (!src)
		return fail(BASS_ERROR_HANDLE, 0);
	if (!(src->flags & BASS_STREAM_DECODE))
		return fail(BASS_ERROR_DECODE, 0);
	std::unique_ptr<Channel> c(new Channel());
	c->kind = SPLIT;
	c->freq = src->freq;
	c->chans = src->chans;
	c->flags = flags;
	c->source = channel;
	c->ctype = BASS_CTYPE_STREAM_SPLIT;
	return newChannel(std::move(c));
}

BOOL BASS_FX_BPM_CallbackSet(DWORD handle, BPMPROC *proc, double period, DWORD minMaxBPM, DWORD flags, void *user)
{
	Guard g(lockAll);
	Channel *c = find(handle);
	if (!c)
		return fail(BASS_ERROR_HANDLE, 0);
	DWORD minBpm = minMaxBPM & 0xFFFF, maxBpm = minMaxBPM >> 16;
	if (!proc || period <= 0 || (minMaxBPM && (!minBpm || maxBpm <= minBpm)))
		return fail(BASS_ERROR_ILLPARAM, 0);
	c->bpm.reset(new Analysis());
	c->bpm->bpmProc = proc;
	c->bpm->user = user;
	c->bpm->period = period;
	c->bpm->minLag = (int)(60.0 * 200 / (minMaxBPM ? maxBpm : 230));
	c->bpm->maxLag = (int)(60.0 * 200 / (minMaxBPM ? minBpm : 45));
	c->bpm->nextReport = (size_t)(period * 200);
	return ok(1);
}

BOOL BASS_FX_BPM_Free(DWORD handle)
{
	Guard g(lockAll);
	Channel *c = find(handle);
	if (!c || !c->bpm)
		return fail(BASS_ERROR_HANDLE, 0);
	c->bpm.reset();
	return ok(1);
}

BOOL BASS_FX_BPM_BeatCallbackSet(DWORD handle, BPMBEATPROC *proc, void *user)
{
	Guard g(lockAll);
	Channel *c = find(handle);
	if (!c)
		return fail(BASS_ERROR_HANDLE, 0);
	if (!proc)
		return fail(BASS_ERROR_ILLPARAM, 0);
	c->beat.reset(new Analysis());
	c->beat->beatProc = proc;
	c->beat->user = user;
	return ok(1);
}

BOOL BASS_FX_BPM_BeatFree(DWORD handle)
{
	Guard g(lockAll);
	Channel *c = find(handle);
	if (!c || !c->beat)
		return fail(BASS_ERROR_HANDLE, 0);
	c->beat.reset();
	return ok(1);
}

// The WMA encoder (Windows Media) can't be had: this plain stand-in writes what it gets to the
// file unencoded.
HWMENCODE BASS_WMA_EncodeOpenFile(DWORD freq, DWORD chans, DWORD flags, DWORD bitrate, const char *file)
{
	Guard g(lockAll);
	FILE *f = fopen(file, "wb");
	if (!f)
		return fail(BASS_ERROR_FILEOPEN, 0);
	encoders[nextHandle] = f;
	return ok(nextHandle++);
}

BOOL BASS_WMA_EncodeWrite(HWMENCODE handle, const void *buffer, DWORD length)
{
	Guard g(lockAll);
	auto it = encoders.find(handle);
	if (it == encoders.end())
		return fail(BASS_ERROR_HANDLE, 0);
	return fwrite(buffer, 1, length, it->second) == length ? ok(1) : fail(BASS_ERROR_UNKNOWN, 0);
}

BOOL BASS_WMA_EncodeClose(HWMENCODE handle)
{
	Guard g(lockAll);
	auto it = encoders.find(handle);
	if (it == encoders.end())
		return fail(BASS_ERROR_HANDLE, 0);
	fclose(it->second);
	encoders.erase(it);
	return ok(1);
}

BOOL BASS_WADSP_Init(void *win) { return ok(1); }
BOOL BASS_WADSP_Free(void) { return ok(1); }

} // extern "C"

// ---- recording, ASIO and WASAPI devices: one stand-in each --------------------------------------

namespace {
bool recordInit = false;
bool asioInit = false;
const char *asioChannelNames[2][2] = { { "Out 1", "Out 2" }, { "In 1", "In 2" } };

// A recording: its clock hands the input to the RECORDPROC every period, in the channel's format.
struct Recording { Clock clock; Input input; };
std::map<HRECORD, std::unique_ptr<Recording>> recordings;

void stopRecording(std::unique_lock<std::recursive_mutex> &g, HRECORD handle)
{
	auto it = recordings.find(handle);
	if (it == recordings.end())
		return;
	std::unique_ptr<Recording> r = std::move(it->second);
	recordings.erase(it);
	channels.erase(handle);
	g.unlock();
	r->clock.stop();
	g.lock();
}

// The ASIO device: 2 inputs and 2 outputs of 32-bit float at 44100 Hz; its clock calls the enabled
// channels' procs every buffer, inputs first, and writes the outputs to asio.wav.
struct AsioChannel { ASIOPROC *proc = nullptr; void *user = nullptr; };
AsioChannel asioChannels[2][2];
Clock asioClock;
Input asioInput;
WavOut asioWav;

void asioTick(size_t frames)
{
	std::vector<float> in(frames * 2), out(frames * 2, 0.0f), mono(frames);
	asioInput.read(in.data(), frames, 2);
	for (int input = 1; input >= 0; input--)
		for (int ch = 0; ch < 2; ch++)
		{
			AsioChannel a;
			{
				Guard g(lockAll);
				a = asioChannels[input][ch];
			}
			if (!a.proc)
				continue;
			for (size_t f = 0; f < frames; f++)
				mono[f] = input ? in[f * 2 + ch] : 0.0f;
			a.proc(input, ch, mono.data(), (DWORD)(frames * 4), a.user);
			for (size_t f = 0; !input && f < frames; f++)
				out[f * 2 + ch] = mono[f];
		}
	Guard g(lockAll);
	asioWav.write(out.data(), out.size());
}

// The WASAPI devices: 0 an output, 1 an input; each inited one has a clock that calls its proc
// every period with 32-bit float data, and an output writes what it gets to wasapi0.wav.
struct Wasapi { bool init = false; DWORD freq = 44100, chans = 2; WASAPIPROC *proc = nullptr; void *user = nullptr; Clock clock; Input input; WavOut wav; float period = 0.01f; };
Wasapi wasapi[2];
DWORD wasapiDevice = 0;

// A program may end with devices still running, as the real library frees its devices itself:
// this, the last state made and so the first destroyed, stops their clocks while all they use stands.
struct StopClocksAtExit
{
	~StopClocksAtExit()
	{
		for (Clock *c : { &outputs[0].clock, &outputs[1].clock, &asioClock, &wasapi[0].clock, &wasapi[1].clock })
			c->stop();
		for (auto &r : recordings)
			r.second->clock.stop();
	}
} stopClocksAtExit;

void wasapiTick(DWORD dev, size_t frames)
{
	Wasapi &w = wasapi[dev];
	std::vector<float> data(frames * w.chans, 0.0f);
	if (dev == 1)
		w.input.read(data.data(), frames, w.chans);
	DWORD got = w.proc(data.data(), (DWORD)(data.size() * 4), w.user);
	Guard g(lockAll);
	if (dev == 0)
		w.wav.write(data.data(), std::min<size_t>(got / 4, data.size()));
}
}

extern "C" {

BOOL BASS_RecordGetDeviceInfo(DWORD device, BASS_DEVICEINFO *info)
{
	Guard g(lockAll);
	if (device >= 1)
		return fail(BASS_ERROR_DEVICE, 0);
	*info = BASS_DEVICEINFO { "Line in (stand-in)", "stub", BASS_DEVICE_ENABLED | BASS_DEVICE_DEFAULT | (recordInit ? BASS_DEVICE_INIT : 0u) };
	return ok(1);
}

BOOL BASS_RecordInit(int device)
{
	Guard g(lockAll);
	if (device > 0 || device < -1)
		return fail(BASS_ERROR_DEVICE, 0);
	if (recordInit)
		return fail(BASS_ERROR_ALREADY, 0);
	recordInit = true;
	return ok(1);
}

BOOL BASS_RecordFree(void)
{
	std::unique_lock<std::recursive_mutex> g(lockAll);
	if (!recordInit)
		return fail(BASS_ERROR_INIT, 0);
	while (!recordings.empty())
		stopRecording(g, recordings.begin()->first);
	recordInit = false;
	return ok(1);
}

BOOL BASS_RecordSetDevice(DWORD device)
{
	Guard g(lockAll);
	if (device >= 1)
		return fail(BASS_ERROR_DEVICE, 0);
	return recordInit ? ok(1) : fail(BASS_ERROR_INIT, 0);
}

BOOL BASS_RecordGetInfo(BASS_RECORDINFO *info)
{
	Guard g(lockAll);
	if (!recordInit)
		return fail(BASS_ERROR_INIT, 0);
	*info = BASS_RECORDINFO { 0, 0, 1, 1, 44100 };
	return ok(1);
}

const char *BASS_RecordGetInputName(int input)
{
	Guard g(lockAll);
	if (!recordInit)
		return fail(BASS_ERROR_INIT, (const char *)nullptr);
	return input == 0 ? ok("Line in") : fail(BASS_ERROR_ILLPARAM, (const char *)nullptr);
}

DWORD BASS_RecordGetInput(int input, float *volume)
{
	Guard g(lockAll);
	if (!recordInit)
		return fail(BASS_ERROR_INIT, (DWORD)-1);
	if (input != 0 && input != -1)
		return fail(BASS_ERROR_ILLPARAM, (DWORD)-1);
	if (volume)
		*volume = 1.0f;
	return ok((DWORD)BASS_INPUT_ON);
}

HRECORD BASS_RecordStart(DWORD freq, DWORD chans, DWORD flags, RECORDPROC *proc, void *user)
{
	Guard g(lockAll);
	if (!recordInit)
		return fail(BASS_ERROR_INIT, 0);
	if (!freq || !chans || !proc)
		return fail(BASS_ERROR_ILLPARAM, 0);
	std::unique_ptr<Channel> c(new Channel());
	c->kind = RECORD;
	c->freq = freq;
	c->chans = chans;
	c->flags = flags & 0xFFFF;
	c->ctype = BASS_CTYPE_RECORD;
	HRECORD h = newChannel(std::move(c));
	Recording *r = (recordings[h] = std::unique_ptr<Recording>(new Recording())).get();
	r->input.open();
	DWORD period = flags >> 16 ? flags >> 16 : 100;
	bool isFloat = (flags & BASS_SAMPLE_FLOAT) != 0;
	r->clock.start(freq, period, [r, h, chans, isFloat, proc, user](size_t frames) {
		std::vector<float> f(frames * chans);
		r->input.read(f.data(), frames, chans);
		std::vector<uint8_t> data(f.size() * (isFloat ? 4 : 2));
		fromFloat(f.data(), f.size(), isFloat, data.data());
		if (!proc(h, data.data(), (DWORD)data.size(), user))
			r->clock.running = false;
	});
	return ok(h);
}

BOOL BASS_ASIO_GetDeviceInfo(DWORD device, BASS_ASIO_DEVICEINFO *info)
{
	if (device >= 1)
		return fail(BASS_ERROR_DEVICE, 0);
	*info = BASS_ASIO_DEVICEINFO { "ASIO stand-in", "stub" };
	return ok(1);
}

BOOL BASS_ASIO_Init(int device, DWORD flags)
{
	Guard g(lockAll);
	if (device > 0 || device < -1)
		return fail(BASS_ERROR_DEVICE, 0);
	if (asioInit)
		return fail(BASS_ERROR_ALREADY, 0);
	asioInit = true;
	return ok(1);
}

BOOL BASS_ASIO_Free(void)
{
	if (!BASS_ASIO_Stop())
		return 0;
	Guard g(lockAll);
	for (auto &side : asioChannels)
		for (AsioChannel &a : side)
			a = AsioChannel();
	asioInit = false;
	return ok(1);
}

BOOL BASS_ASIO_SetDevice(DWORD device)
{
	Guard g(lockAll);
	if (device >= 1)
		return fail(BASS_ERROR_DEVICE, 0);
	return asioInit ? ok(1) : fail(BASS_ERROR_INIT, 0);
}

BOOL BASS_ASIO_GetInfo(BASS_ASIO_INFO *info)
{
	Guard g(lockAll);
	if (!asioInit)
		return fail(BASS_ERROR_INIT, 0);
	*info = BASS_ASIO_INFO { "ASIO stand-in", 2, 2, 2, 64, 4096, 512, 64 };
	return ok(1);
}

BOOL BASS_ASIO_ChannelGetInfo(BOOL input, DWORD channel, BASS_ASIO_CHANNELINFO *info)
{
	Guard g(lockAll);
	if (!asioInit)
		return fail(BASS_ERROR_INIT, 0);
	if (channel >= 2)
		return fail(BASS_ERROR_ILLPARAM, 0);
	*info = BASS_ASIO_CHANNELINFO { 0, 19, asioChannelNames[input ? 1 : 0][channel] };
	return ok(1);
}

BOOL BASS_ASIO_ChannelEnable(BOOL input, DWORD channel, ASIOPROC *proc, void *user)
{
	Guard g(lockAll);
	if (!asioInit)
		return fail(BASS_ERROR_INIT, 0);
	if (channel >= 2)
		return fail(BASS_ERROR_ILLPARAM, 0);
	asioChannels[input ? 1 : 0][channel] = AsioChannel { proc, user };
	return ok(1);
}

BOOL BASS_ASIO_Start(DWORD buflen, DWORD threads)
{
	Guard g(lockAll);
	if (!asioInit)
		return fail(BASS_ERROR_INIT, 0);
	if (asioClock.running)
		return fail(BASS_ERROR_ALREADY, 0);
	asioInput.open();
	asioWav.open("asio", 44100, 2);
	asioClock.start(44100, (buflen ? buflen : 512) * 1000 / 44100, asioTick);
	return ok(1);
}

BOOL BASS_ASIO_Stop(void)
{
	std::unique_lock<std::recursive_mutex> g(lockAll);
	if (!asioInit)
		return fail(BASS_ERROR_INIT, 0);
	g.unlock();
	asioClock.stop();
	g.lock();
	asioWav.close();
	return ok(1);
}

BOOL BASS_WASAPI_GetDeviceInfo(DWORD device, BASS_WASAPI_DEVICEINFO *info)
{
	if (device >= 2)
		return fail(BASS_ERROR_DEVICE, 0);
	if (device == 0)
		*info = BASS_WASAPI_DEVICEINFO { "Speakers (stand-in)", "stub-out", BASS_WASAPI_TYPE_SPEAKERS, BASS_DEVICE_ENABLED | BASS_DEVICE_DEFAULT, 0.003f, 0.01f, 44100, 2 };
	else
		*info = BASS_WASAPI_DEVICEINFO { "Microphone (stand-in)", "stub-in", BASS_WASAPI_TYPE_MICROPHONE, BASS_DEVICE_ENABLED | BASS_DEVICE_DEFAULT | BASS_DEVICE_INPUT, 0.003f, 0.01f, 44100, 2 };
	return ok(1);
}

BOOL BASS_WASAPI_Init(int device, DWORD freq, DWORD chans, DWORD flags, float buffer, float period, WASAPIPROC *proc, void *user)
{
	Guard g(lockAll);
	if (device == -1)
		device = 0;
	if (device < 0 || device >= 2)
		return fail(BASS_ERROR_DEVICE, 0);
	Wasapi &w = wasapi[device];
	if (w.init)
		return fail(BASS_ERROR_ALREADY, 0);
	if (!proc)
		return fail(BASS_ERROR_ILLPARAM, 0);
	w.init = true;
	w.freq = freq ? freq : 44100;
	w.chans = chans ? chans : 2;
	w.proc = proc;
	w.user = user;
	w.period = period > 0 ? period : 0.01f;
	wasapiDevice = device;
	return ok(1);
}

BOOL BASS_WASAPI_SetDevice(DWORD device)
{
	Guard g(lockAll);
	if (device >= 2)
		return fail(BASS_ERROR_DEVICE, 0);
	wasapiDevice = device;
	return wasapi[device].init ? ok(1) : fail(BASS_ERROR_INIT, 0);
}

BOOL BASS_WASAPI_Start(void)
{
	Guard g(lockAll);
	DWORD dev = wasapiDevice;
	Wasapi &w = wasapi[dev];
	if (!w.init)
		return fail(BASS_ERROR_INIT, 0);
	if (w.clock.running)
		return ok(1);
	if (dev == 1)
		w.input.open();
	else
		w.wav.open("wasapi0", w.freq, w.chans);
	w.clock.start(w.freq, (DWORD)(w.period * 1000), [dev](size_t frames) { wasapiTick(dev, frames); });
	return ok(1);
}

BOOL BASS_WASAPI_Stop(BOOL reset)
{
	std::unique_lock<std::recursive_mutex> g(lockAll);
	Wasapi &w = wasapi[wasapiDevice];
	if (!w.init)
		return fail(BASS_ERROR_INIT, 0);
	g.unlock();
	w.clock.stop();
	g.lock();
	w.wav.close();
	return ok(1);
}

BOOL BASS_WASAPI_Free(void)
{
	if (!BASS_WASAPI_Stop(1))
		return 0;
	Guard g(lockAll);
	wasapi[wasapiDevice].init = false;
	return ok(1);
}

} // extern "C"
