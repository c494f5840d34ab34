using System.Runtime.InteropServices;
namespace QLBController
{
    /// <summary>
    /// Static P/Invoke wrapper over GenericVideoRotation.dll; every call returns an int status from
    /// the native side and writes any result through its out or ref argument.
    /// </summary>
    public static class Win32ScreenRotate
    {
        // limits on how many screens we should consider
        public static uint MAX_NO_DISPLAY_SUPPORTED = 6;

        // cynotroRotateDisplay is called with a topology value to tell the primary, duplicate, or extend display
        public static readonly int DISPLAY_TOPOLOGY_PRIMARY = 1;
        /// <summary>
        /// Topology values are distinct powers of two, so they can be ORed into one DisplayTopology
        /// mask, e.g. PRIMARY | SECONDARY gives 9.
        /// </summary>
        public static readonly int DISPLAY_TOPOLOGY_DUPLICATE = 2;
        public static readonly int DISPLAY_TOPOLOGY_EXTEND = 4;
        public static readonly int DISPLAY_TOPOLOGY_SECONDARY = 8;

        // Return code to caller about our operations.
        public static readonly int IDSERR_NONE = 0; 
        /// <summary>
        /// Error codes are numbered from 0 with no gaps, so NONE (0) is the only success value.
        /// </summary>
        public static readonly int IDSERR_BAD_DISPLAY_MODE = 1;
        public static readonly int IDSERR_NO_ROTATION = 2;
        public static readonly int IDSERR_NEED_RESTART = 3;
        public static readonly int IDSERR_UNSUPPORTED_MODE = 4;
        public static readonly int IDSERR_FAILED = 5;       // Failed to set to new orientation for some reason.
        public static readonly int IDSERR_LOW_RES = 6;      // No supported mode changes for us to do rotation.

        // Desktop configuration values.
        public static readonly uint DESKTOP_CFG_SINGLE = 1;       // Primary display only.
        /// <summary>
        /// Desktop configuration values start at 1 and use a separate numbering from the topology
        /// flags: DUPLICATE is 2 in both, but EXTEND is 3 here and 4 as a topology.
        /// </summary>
        public static readonly uint DESKTOP_CFG_DUPLICATE = 2;    // 2 displays with same orientation.
        public static readonly uint DESKTOP_CFG_EXTEND = 3;       // 2 displays extended.
        public static readonly uint DESKTOP_CFG_INVALID = 255;    // Could not figure out the state system is in.

        // Get the location of the display with the given device name.
        [DllImport("GenericVideoRotation.dll", EntryPoint = "cynotroGetDisplayLocation", CharSet = CharSet.Unicode)]
        public static extern int cynotroGetDisplayLocation([MarshalAs(UnmanagedType.LPWStr)] string sDevName, ref uint DspFound);

        //Get the the display orientation---Landscape , portrait, flipped portrait or flipped landscape 
        [DllImport("GenericVideoRotation.dll", EntryPoint = "cynotroGetDisplayOrientation", CharSet = CharSet.Unicode)]
        public static extern int cynotroGetDisplayOrientation([MarshalAs(UnmanagedType.U4)] uint uiDspIdx, out uint CurrentOrientation);
        
        //Set the display orientation----Landscape , portrait, flipped portrait or flipped landscape
        [DllImport("GenericVideoRotation.dll", EntryPoint = "cynotroSetDisplayOrientation", CharSet = CharSet.Unicode)]
        public static extern int cynotroSetDisplayOrientation([MarshalAs(UnmanagedType.U4)] uint uiDspIdx, [MarshalAs(UnmanagedType.U4)] uint OrientationMode);

        // Get primary display device
        [DllImport("GenericVideoRotation.dll", EntryPoint = "cynotroGetPrimaryDisplayDev", CharSet = CharSet.Unicode)]
        public static extern int cynotroGetPrimaryDisplayDev(out uint DspFound);

        // Get the internal device in the configuration.
        [DllImport("GenericVideoRotation.dll", EntryPoint = "cynotroGetInternalDisplayDev", CharSet = CharSet.Unicode)]
        public static extern int cynotroGetInternalDisplayDev(out uint DspFound);

        /// <summary>
        /// DisplayTopology is passed as an unsigned 32-bit value, so the int topology constants
        /// must be cast to uint by the caller.
        /// </summary>
        [DllImport("GenericVideoRotation.dll", EntryPoint = "cynotroRotateDisplay", CharSet = CharSet.Unicode)]
        public static extern int cynotroRotateDisplay([MarshalAs(UnmanagedType.U4)] uint DisplayTopology, [MarshalAs(UnmanagedType.U4)] uint Orientation);

        /// <summary>
        /// Takes no arguments and returns the mode directly, unlike the other calls that return a
        /// status and fill an out parameter.
        /// </summary>
        [DllImport("GenericVideoRotation.dll", EntryPoint = "cynotroGetDesktopDisplayMode", CharSet = CharSet.Unicode)]
        public static extern int cynotroGetDesktopDisplayMode();

        [DllImport("GenericVideoRotation.dll", EntryPoint = "cynotroGetSecondaryDisplayDev", CharSet = CharSet.Unicode)]
        public static extern int cynotroGetSecondaryDisplayDev(out uint DspFound);
    }
}
