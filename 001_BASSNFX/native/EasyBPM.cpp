// EasyBPM: native side of 001_BASSNFX (to be written).
#include "bass.h"
