/* Stand-in of a BASS plug-in: it only tells the stand-in BASS (BASS_PluginGetInfo) its version and
   its one format; PLUGIN_WMA chooses which of the two stand-ins is built. */
#include "bass.h"

#ifdef PLUGIN_WMA
static const BASS_PLUGINFORM forms[] = { { 0x10300, "Windows Media Audio", "*.wma;*.wmv" } };
#else
static const BASS_PLUGINFORM forms[] = { { 0x10900, "FLAC", "*.flac" } };
#endif
static const BASS_PLUGININFO info = { 0x02040000, 1, forms };

const BASS_PLUGININFO *BASSplugin_GetInfo(void)
{
	return &info;
}
