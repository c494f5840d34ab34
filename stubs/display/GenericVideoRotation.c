/* Stand-in for the display rotation driver (GenericVideoRotation.dll): two displays, an internal
   primary and a secondary, extended across the desktop, and each display's orientation
   (0 landscape, 1 portrait, 2 flipped landscape, 3 flipped portrait) kept in memory.
   Built with gcc under the DLL's own file name. */
#include <stdint.h>

#define IDSERR_NONE 0
#define IDSERR_BAD_DISPLAY_MODE 1
#define IDSERR_UNSUPPORTED_MODE 4
#define IDSERR_FAILED 5
#define DESKTOP_CFG_EXTEND 3
#define DISPLAY_TOPOLOGY_PRIMARY 1
#define DISPLAY_TOPOLOGY_DUPLICATE 2
#define DISPLAY_TOPOLOGY_EXTEND 4
#define DISPLAY_TOPOLOGY_SECONDARY 8
#define ORIENTATIONS 4
#define DISPLAYS 2
#define PRIMARY 0
#define SECONDARY 1

static const char *deviceNames[DISPLAYS] = { "\\\\.\\DISPLAY1", "\\\\.\\DISPLAY2" };
static uint32_t orientation[DISPLAYS];

/* The device name arrives as UTF-16, as the wrapper marshals it. */
static int sameName(const uint16_t *name, const char *deviceName)
{
    while (*deviceName && *name == (uint16_t)*deviceName)
    {
        name++;
        deviceName++;
    }
    return *name == 0 && *deviceName == 0;
}

int cynotroGetDisplayLocation(const uint16_t *sDevName, uint32_t *DspFound)
{
    for (uint32_t i = 0; sDevName && i < DISPLAYS; i++)
    {
        if (sameName(sDevName, deviceNames[i]))
        {
            *DspFound = i;
            return IDSERR_NONE;
        }
    }
    return IDSERR_FAILED;
}

int cynotroGetDisplayOrientation(uint32_t uiDspIdx, uint32_t *CurrentOrientation)
{
    if (uiDspIdx >= DISPLAYS)
        return IDSERR_FAILED;
    *CurrentOrientation = orientation[uiDspIdx];
    return IDSERR_NONE;
}

int cynotroSetDisplayOrientation(uint32_t uiDspIdx, uint32_t OrientationMode)
{
    if (uiDspIdx >= DISPLAYS)
        return IDSERR_FAILED;
    if (OrientationMode >= ORIENTATIONS)
        return IDSERR_UNSUPPORTED_MODE;
    orientation[uiDspIdx] = OrientationMode;
    return IDSERR_NONE;
}

int cynotroGetPrimaryDisplayDev(uint32_t *DspFound)
{
    *DspFound = PRIMARY;
    return IDSERR_NONE;
}

int cynotroGetInternalDisplayDev(uint32_t *DspFound)
{
    *DspFound = PRIMARY;
    return IDSERR_NONE;
}

int cynotroGetSecondaryDisplayDev(uint32_t *DspFound)
{
    *DspFound = SECONDARY;
    return IDSERR_NONE;
}

/* Duplicate and extend rotate both displays. */
int cynotroRotateDisplay(uint32_t DisplayTopology, uint32_t Orientation)
{
    int both = (DisplayTopology & (DISPLAY_TOPOLOGY_DUPLICATE | DISPLAY_TOPOLOGY_EXTEND)) != 0;
    int primary = both || (DisplayTopology & DISPLAY_TOPOLOGY_PRIMARY);
    int secondary = both || (DisplayTopology & DISPLAY_TOPOLOGY_SECONDARY);
    if (!primary && !secondary)
        return IDSERR_BAD_DISPLAY_MODE;
    if (Orientation >= ORIENTATIONS)
        return IDSERR_UNSUPPORTED_MODE;
    if (primary)
        orientation[PRIMARY] = Orientation;
    if (secondary)
        orientation[SECONDARY] = Orientation;
    return IDSERR_NONE;
}

int cynotroGetDesktopDisplayMode(void)
{
    return DESKTOP_CFG_EXTEND;
}
