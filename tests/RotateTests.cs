using QLBController;
using Xunit;

namespace Tests
{
    // Screen rotation through the wrapper, on the display driver stand-in.
    public class RotateTests
    {
        [Fact]
        public void DisplayFoundByNameRotatesAndReadsBack()
        {
            uint uiDisplay = 99, uiOrientation;
            Assert.Equal(Win32ScreenRotate.IDSERR_NONE, Win32ScreenRotate.cynotroGetDisplayLocation(@"\\.\DISPLAY2", ref uiDisplay));
            Assert.Equal(Win32ScreenRotate.IDSERR_NONE, Win32ScreenRotate.cynotroSetDisplayOrientation(uiDisplay, 3));
            Win32ScreenRotate.cynotroGetDisplayOrientation(uiDisplay, out uiOrientation);
            Assert.Equal(3u, uiOrientation);
        }
    }
}
