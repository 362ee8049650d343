// Stand-in header of the BASS audio library and the add-ons this project calls (mixer, FX, encoder,
// WADSP, ASIO, WASAPI, WMA): the declarations of stubs/bass (libbass.so), written from their
// callers. The sound, ASIO and WASAPI devices behind it are plain stand-ins.
#pragma once
#include <stdint.h>

#ifdef __cplusplus
extern "C" {
#endif

typedef uint32_t DWORD;
typedef uint64_t QWORD;
typedef int BOOL;
typedef DWORD HSTREAM, HPLUGIN, HDSP, HFX, HRECORD, HWMENCODE;

#define BASSVERSION 0x204
#define BASS_OK 0
#define BASS_ERROR_MEM 1
#define BASS_ERROR_FILEOPEN 2
#define BASS_ERROR_FORMAT 6
#define BASS_ERROR_INIT 8
#define BASS_ERROR_ALREADY 14
#define BASS_ERROR_ILLPARAM 20
#define BASS_ERROR_DEVICE 23
#define BASS_ERROR_NOPLAY 24
#define BASS_ERROR_NOTAVAIL 37
#define BASS_ERROR_DECODE 38
#define BASS_ERROR_FILEFORM 41
#define BASS_ERROR_HANDLE 5
#define BASS_ERROR_ENDED 45
#define BASS_ERROR_UNKNOWN -1

#define BASS_SAMPLE_8BITS 1
#define BASS_SAMPLE_MONO 2
#define BASS_SAMPLE_FLOAT 256
#define BASS_STREAM_AUTOFREE 0x40000
#define BASS_STREAM_DECODE 0x200000
#define BASS_SPEAKER_FRONT 0x1000000
#define BASS_SPEAKER_REAR 0x2000000
#define BASS_SPEAKER_CENLFE 0x3000000
#define BASS_SPEAKER_REAR2 0x4000000
#define BASS_SPEAKER_MASK 0xF000000
#define BASS_MIXER_RESUME 0x1000
#define BASS_MIXER_NONSTOP 0x20000
#define BASS_MIXER_FILTER 0x1000
#define BASS_MIXER_BUFFER 0x2000
#define BASS_MIXER_DOWNMIX 0x400000

#define BASS_DEVICE_SPEAKERS 8
#define BASS_DEVICE_ENABLED 1
#define BASS_DEVICE_DEFAULT 2
#define BASS_DEVICE_INIT 4
#define BASS_INPUT_OFF 0x10000
#define BASS_INPUT_ON 0x20000

#define BASS_CONFIG_BUFFER 0
#define BASS_CONFIG_UPDATEPERIOD 1

#define BASS_DATA_AVAILABLE 0
#define BASS_DATA_FLOAT 0x40000000
#define BASS_STREAMPROC_END 0x80000000

#define BASS_CTYPE_STREAM 0x10000
#define BASS_CTYPE_STREAM_WAV_PCM 0x50001
#define BASS_CTYPE_STREAM_WAV_FLOAT 0x50003
#define BASS_CTYPE_STREAM_MIXER 0x10800
#define BASS_CTYPE_STREAM_SPLIT 0x10801
#define BASS_CTYPE_RECORD 2

typedef struct { const char *name; const char *driver; DWORD flags; } BASS_DEVICEINFO;
typedef struct { DWORD flags; DWORD minbuf; DWORD dsver; DWORD latency; DWORD initflags; DWORD speakers; DWORD freq; } BASS_INFO;
typedef struct { DWORD flags; DWORD formats; DWORD inputs; BOOL singlein; DWORD freq; } BASS_RECORDINFO;
typedef struct { DWORD freq; DWORD chans; DWORD flags; DWORD ctype; DWORD origres; HPLUGIN plugin; const char *filename; } BASS_CHANNELINFO;
typedef struct { DWORD ctype; const char *name; const char *exts; } BASS_PLUGINFORM;
typedef struct { DWORD version; DWORD formatc; const BASS_PLUGINFORM *formats; } BASS_PLUGININFO;

typedef DWORD (STREAMPROC)(HSTREAM handle, void *buffer, DWORD length, void *user);
#define STREAMPROC_PUSH ((STREAMPROC *)-1)
typedef void (DSPPROC)(HDSP handle, DWORD channel, void *buffer, DWORD length, void *user);
typedef BOOL (RECORDPROC)(HRECORD handle, const void *buffer, DWORD length, void *user);

DWORD BASS_GetVersion(void);
int BASS_ErrorGetCode(void);
BOOL BASS_SetConfig(DWORD option, DWORD value);
DWORD BASS_GetConfig(DWORD option);
BOOL BASS_GetDeviceInfo(DWORD device, BASS_DEVICEINFO *info);
BOOL BASS_Init(int device, DWORD freq, DWORD flags, void *win);
BOOL BASS_Free(void);
BOOL BASS_SetDevice(DWORD device);
DWORD BASS_GetDevice(void);
BOOL BASS_GetInfo(BASS_INFO *info);
HPLUGIN BASS_PluginLoad(const char *file, DWORD flags);
BOOL BASS_PluginFree(HPLUGIN handle);
const BASS_PLUGININFO *BASS_PluginGetInfo(HPLUGIN handle);
HSTREAM BASS_StreamCreateFile(BOOL mem, const void *file, QWORD offset, QWORD length, DWORD flags);
HSTREAM BASS_StreamCreate(DWORD freq, DWORD chans, DWORD flags, STREAMPROC *proc, void *user);
DWORD BASS_StreamPutData(HSTREAM handle, const void *buffer, DWORD length);
BOOL BASS_StreamFree(HSTREAM handle);
DWORD BASS_ChannelGetData(DWORD handle, void *buffer, DWORD length);
BOOL BASS_ChannelPlay(DWORD handle, BOOL restart);
BOOL BASS_ChannelStop(DWORD handle);
BOOL BASS_ChannelGetInfo(DWORD handle, BASS_CHANNELINFO *info);
QWORD BASS_ChannelSeconds2Bytes(DWORD handle, double pos);
double BASS_ChannelBytes2Seconds(DWORD handle, QWORD pos);
HDSP BASS_ChannelSetDSP(DWORD handle, DSPPROC *proc, void *user, int priority);
BOOL BASS_ChannelRemoveDSP(DWORD handle, HDSP dsp);
HFX BASS_ChannelSetFX(DWORD handle, DWORD type, int priority);
BOOL BASS_ChannelRemoveFX(DWORD handle, HFX fx);

BOOL BASS_RecordGetDeviceInfo(DWORD device, BASS_DEVICEINFO *info);
BOOL BASS_RecordInit(int device);
BOOL BASS_RecordFree(void);
BOOL BASS_RecordSetDevice(DWORD device);
BOOL BASS_RecordGetInfo(BASS_RECORDINFO *info);
const char *BASS_RecordGetInputName(int input);
DWORD BASS_RecordGetInput(int input, float *volume);
HRECORD BASS_RecordStart(DWORD freq, DWORD chans, DWORD flags, RECORDPROC *proc, void *user);

DWORD BASS_Mixer_GetVersion(void);
HSTREAM BASS_Mixer_StreamCreate(DWORD freq, DWORD chans, DWORD flags);
BOOL BASS_Mixer_StreamAddChannel(HSTREAM handle, DWORD channel, DWORD flags);
BOOL BASS_Mixer_ChannelRemove(DWORD handle);
HSTREAM BASS_Split_StreamCreate(DWORD channel, DWORD flags, const int *chanmap);

DWORD BASS_FX_GetVersion(void);
typedef void (BPMPROC)(DWORD chan, float bpm, void *user);
typedef void (BPMBEATPROC)(DWORD chan, double beatpos, void *user);
BOOL BASS_FX_BPM_CallbackSet(DWORD handle, BPMPROC *proc, double period, DWORD minMaxBPM, DWORD flags, void *user);
BOOL BASS_FX_BPM_Free(DWORD handle);
BOOL BASS_FX_BPM_BeatCallbackSet(DWORD handle, BPMBEATPROC *proc, void *user);
BOOL BASS_FX_BPM_BeatFree(DWORD handle);

DWORD BASS_Encode_GetVersion(void);
DWORD BASS_WADSP_GetVersion(void);
BOOL BASS_WADSP_Init(void *win);
BOOL BASS_WADSP_Free(void);

HWMENCODE BASS_WMA_EncodeOpenFile(DWORD freq, DWORD chans, DWORD flags, DWORD bitrate, const char *file);
BOOL BASS_WMA_EncodeWrite(HWMENCODE handle, const void *buffer, DWORD length);
BOOL BASS_WMA_EncodeClose(HWMENCODE handle);

#define BASS_ASIO_THREAD 1
typedef struct { const char *name; const char *driver; } BASS_ASIO_DEVICEINFO;
typedef struct { const char *name; DWORD version; DWORD inputs; DWORD outputs; DWORD bufmin; DWORD bufmax; DWORD bufpref; int bufgran; } BASS_ASIO_INFO;
typedef struct { DWORD group; DWORD format; const char *name; } BASS_ASIO_CHANNELINFO;
typedef DWORD (ASIOPROC)(BOOL input, DWORD channel, void *buffer, DWORD length, void *user);
DWORD BASS_ASIO_GetVersion(void);
BOOL BASS_ASIO_GetDeviceInfo(DWORD device, BASS_ASIO_DEVICEINFO *info);
BOOL BASS_ASIO_Init(int device, DWORD flags);
BOOL BASS_ASIO_Free(void);
BOOL BASS_ASIO_SetDevice(DWORD device);
BOOL BASS_ASIO_GetInfo(BASS_ASIO_INFO *info);
BOOL BASS_ASIO_ChannelGetInfo(BOOL input, DWORD channel, BASS_ASIO_CHANNELINFO *info);
BOOL BASS_ASIO_ChannelEnable(BOOL input, DWORD channel, ASIOPROC *proc, void *user);
BOOL BASS_ASIO_Start(DWORD buflen, DWORD threads);
BOOL BASS_ASIO_Stop(void);

#define BASS_DEVICE_INPUT 0x10
#define BASS_WASAPI_TYPE_SPEAKERS 1
#define BASS_WASAPI_TYPE_MICROPHONE 4
typedef struct { const char *name; const char *id; DWORD type; DWORD flags; float minperiod; float defperiod; DWORD mixfreq; DWORD mixchans; } BASS_WASAPI_DEVICEINFO;
typedef DWORD (WASAPIPROC)(void *buffer, DWORD length, void *user);
DWORD BASS_WASAPI_GetVersion(void);
BOOL BASS_WASAPI_GetDeviceInfo(DWORD device, BASS_WASAPI_DEVICEINFO *info);
BOOL BASS_WASAPI_Init(int device, DWORD freq, DWORD chans, DWORD flags, float buffer, float period, WASAPIPROC *proc, void *user);
BOOL BASS_WASAPI_SetDevice(DWORD device);
BOOL BASS_WASAPI_Start(void);
BOOL BASS_WASAPI_Stop(BOOL reset);
BOOL BASS_WASAPI_Free(void);

#ifdef __cplusplus
}
#endif
