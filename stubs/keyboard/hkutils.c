/* Stand-in for the keyboard's volume reader (hkutils.dll): the keyboard's volume level, which
   whoever presses the volume keys sets. Built with gcc under the DLL's own file name. */
static unsigned int volume;

unsigned int HotkeyGetXPVolumeData(void)
{
    return volume;
}

void HotkeySetXPVolumeData(unsigned int level)
{
    volume = level;
}
