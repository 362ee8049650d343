// Stand-in of the BASS native library (to be written).
#include "bass.h"
