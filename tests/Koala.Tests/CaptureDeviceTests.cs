/*
 * Checks that CaptureDevice throws DeviceNotFoundException when no camera exists, and
 * ArgumentOutOfRangeException for a negative first argument or a zero in any other.
 */
using System;
using Xunit;

namespace SelteLor.Applications.Koala.Tests
{
    public class CaptureDeviceTests
    {
        [Fact]
        public void ConstructorRejectsBadArgumentsAndAMissingCamera()
        {
            Environment.SetEnvironmentVariable("DIRECTSHOW_FRAMES", null);

            Assert.Throws<DeviceNotFoundException>(() => new CaptureDevice(0, 50, 640, 480));
            // No camera is present here, so these only pass if the arguments are checked before
            // the device lookup.
            Assert.Throws<ArgumentOutOfRangeException>(() => new CaptureDevice(-1, 50, 640, 480));
            Assert.Throws<ArgumentOutOfRangeException>(() => new CaptureDevice(0, 0, 640, 480));
            Assert.Throws<ArgumentOutOfRangeException>(() => new CaptureDevice(0, 50, 0, 480));
            Assert.Throws<ArgumentOutOfRangeException>(() => new CaptureDevice(0, 50, 640, 0));
        }
    }
}
