/*
 * Runs BarcodeDetector on the image folder beside the test binaries and waits up to ten seconds
 * each for the Started, BarcodeDetected and ImageProcessed events. It then checks the decoded
 * digits and that no frame is processed after Stop.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace SelteLor.Applications.Koala.Tests
{
    public class BarcodeDetectorTests
    {
        [Fact]
        public void ScansTheCameraFramesUntilStopped()
        {
            Environment.SetEnvironmentVariable("DIRECTSHOW_FRAMES", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "frames"));
            var detector = new BarcodeDetector(640, 480);
            var started = new ManualResetEventSlim();
            var processed = new ManualResetEventSlim();
            var detected = new ManualResetEventSlim();
            BarcodeDetectedEventArgs detection = null;
            detector.Started += (_, __) => started.Set();
            detector.ImageProcessed += (_, __) => processed.Set();
            detector.BarcodeDetected += (_, e) =>
            {
                detection = e;
                detected.Set();
            };

            detector.Start();
            try
            {
                Assert.True(started.Wait(10000));
                Assert.True(detected.Wait(10000));
                Assert.True(processed.Wait(10000));
            }
            finally
            {
                // Stopping in finally ends capture even when one of the waits times out.
                detector.Stop();
            }
            Assert.Equal("4006381333931", detection.Match.Digits);
            Assert.InRange(detection.CountMatches, 1, 5);

            // The frame under way when Stop was called may still finish; none follows it.
            Thread.Sleep(500);
            // The flag is reset only after the pause, so a frame that Stop let finish no longer
            // counts. A set within the next 500 ms can then only come from a new frame.
            processed.Reset();
            Assert.False(processed.Wait(500));
        }
    }
}
