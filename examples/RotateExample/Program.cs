// Prints the displays and the desktop mode, then rotates the display named on the command line:
//   RotateExample <device name> <orientation 0-3>
using System;
using QLBController;

namespace RotateExample
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine(@"usage: RotateExample <device name, such as \\.\DISPLAY1> <orientation 0-3>");
                return 2;
            }
            // uiDisplay starts at 0 because it is passed by ref to cynotroGetDisplayLocation; the
            // other values are out parameters.
            uint uiPrimary, uiInternal, uiSecondary, uiDisplay = 0, uiOrientation;
            Win32ScreenRotate.cynotroGetPrimaryDisplayDev(out uiPrimary);
            Win32ScreenRotate.cynotroGetInternalDisplayDev(out uiInternal);
            Win32ScreenRotate.cynotroGetSecondaryDisplayDev(out uiSecondary);
            Console.WriteLine("Primary display {0}, internal display {1}, secondary display {2}, desktop mode {3}",
                uiPrimary, uiInternal, uiSecondary, Win32ScreenRotate.cynotroGetDesktopDisplayMode());

            // A name that does not resolve gives a code other than IDSERR_NONE, which is printed
            // with exit code 1 before any orientation change.
            int iRet = Win32ScreenRotate.cynotroGetDisplayLocation(args[0], ref uiDisplay);
            if (iRet != Win32ScreenRotate.IDSERR_NONE)
            {
                Console.WriteLine("{0}: error {1}", args[0], iRet);
                return 1;
            }
            Win32ScreenRotate.cynotroGetDisplayOrientation(uiDisplay, out uiOrientation);
            Console.WriteLine("{0} is display {1}, orientation {2}", args[0], uiDisplay, uiOrientation);
            // uint.Parse throws on text that is not a number or is negative, and the 0-3 range
            // from the usage line is not checked here.
            iRet = Win32ScreenRotate.cynotroSetDisplayOrientation(uiDisplay, uint.Parse(args[1]));
            // Reading the orientation back shows the value in effect after the set, whatever iRet
            // says.
            Win32ScreenRotate.cynotroGetDisplayOrientation(uiDisplay, out uiOrientation);
            Console.WriteLine("Set orientation {0}: error {1}; orientation now {2}", args[1], iRet, uiOrientation);
            // The set call's code becomes the process exit code.
            return iRet;
        }
    }
}
