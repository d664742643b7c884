/*
 * Reads frames from a capture device on a background task and looks for an EAN-13 barcode along
 * fixed slanted lines across each image. Start builds the lines once, opens the device, raises
 * Started and loops until Stop cancels the shared token, timing each frame for ImageProcessed.
 * Each frame scans a rotating quarter of the lines, turns the blue levels along each into
 * light/dark run widths, and tries scaled 59-run slices with EAN13Code.TryParse. Decoded codes go
 * out through BarcodeDetected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SelteLor.Applications.Koala
{
    public class BarcodeDetector
    {
        /// <summary>
        /// This source is never replaced, so after Stop a later Start still opens the device and
        /// raises Started but processes no frames.
        /// </summary>
        private readonly CancellationTokenSource backgroundTaskCancellation = new CancellationTokenSource();
        private readonly int imageWidth;
        private readonly int imageHeight;
        /// <summary>
        /// Pixels-per-width divisors, tried in ascending order; a 6-pixel run becomes 6 at 1.0, 4
        /// at 1.5 and 2 at 3.0.
        /// </summary>
        private static readonly double[] ScaleFactors = { 1.0, 1.5, 2.0, 2.5, 3.0, 3.25, 3.5, 3.75, 4.0, 4.25, 4.5, 4.75, 5.0, 5.25, 5.5, 6.0 };

        public BarcodeDetector(int imageWidth, int imageHeight)
        {
            this.imageWidth = imageWidth;
            this.imageHeight = imageHeight;
        }

        public event EventHandler<ImageProcessedEventArgs> ImageProcessed;

        public event EventHandler<BarcodeDetectedEventArgs> BarcodeDetected;

        public event EventHandler Started;

        public PictureBox ImageContainer { get; set; }

        /// <summary>
        /// Runs capture and decoding on a background task; the events are raised on that thread,
        /// not on the UI thread. The returned task holds any error that ends the detection.
        /// </summary>
        public Task Start()
        {
            CancellationToken token = this.backgroundTaskCancellation.Token;
            return Task.Factory.StartNew(() =>
            {
                List<HorizontalBeam> horizontalBeams = LoadHorizontalBeams().ToList();
                using (CaptureDevice captureDevice = new CaptureDevice(0, 50, imageWidth, imageHeight))
                {
                    captureDevice.Start();
                    if (Started != null)
                    {
                        Started(this, EventArgs.Empty);
                    }

                    int frameNumber = 0;
                    // The token is checked only between frames, so Stop lets the current frame
                    // finish before the using block disposes the device.
                    while (!token.IsCancellationRequested)
                    {
                        Stopwatch stopwatch = Stopwatch.StartNew();
                        ProcessFrame(captureDevice, frameNumber, horizontalBeams);
                        stopwatch.Stop();

                        if (ImageProcessed != null)
                        {
                            ImageProcessed(this, new ImageProcessedEventArgs(stopwatch.ElapsedMilliseconds));
                        }

                        ++frameNumber;
                    }
                }
            });
        }

        public void Stop()
        {
            this.backgroundTaskCancellation.Cancel();
        }

        /// <summary>
        /// Returns the first code parsed from any scaled 59-run slice of the beam, or null if none
        /// parses; when isPaintingBeam is set, each sampled pixel is also replaced with red.
        /// </summary>
        private static EAN13Code DetectBarcodeAtBeam(NativeBitmap bitmap, HorizontalBeam beam, bool isPaintingBeam)
        {
            List<byte> blueValues = beam.Points.Select(point =>
            {
                if (!isPaintingBeam)
                {
                    return bitmap.GetBlue(point);
                }
                else
                {
                    return bitmap.ReplacePixel(point, Color.Red).Blue;
                }
            }).ToList();
            // The threshold is the midpoint of the range: min 40 and max 200 give 120, so only
            // blue values above 120 count as light.
            int threshold = (blueValues.Min() + blueValues.Max()) / 2;

            List<bool> binaryData = blueValues.Select(c => c > threshold).ToList();
            List<int> windows = ExtractWindows(binaryData).ToList();
            // 59 runs are 3 guard widths, 6 x 4 left-digit widths, 5 middle widths, 6 x 4
            // right-digit widths and 3 guard widths.
            if (windows.Count >= 59)
            {
                EAN13Code match = null;
                foreach (double scaleFactor in ScaleFactors)
                {
                    // Math.Max keeps every width at least 1, and TryParse accepts only widths 1 to
                    // 4. Math.Round rounds halves to even, so a 5-pixel run at factor 2.0 becomes
                    // 2.
                    List<int> rescaledData = windows.Select(c => (int)Math.Max(1, Math.Round(c / scaleFactor))).ToList();
                    IEnumerable<IEnumerable<int>> candidatesData = ConsecutiveCombinations(rescaledData, 59);
                    if (candidatesData.Any(candidate => EAN13Code.TryParse(candidate.ToList(), out match)))
                    {
                        return match;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Produces lazy Skip/Take views of every run of length consecutive items; 61 values with
        /// length 59 give slices starting at 0, 1 and 2.
        /// </summary>
        private static IEnumerable<IEnumerable<T>> ConsecutiveCombinations<T>(IList<T> values, int length)
        {
            return Enumerable.Range(0, values.Count - length + 1).Select(start => values.Skip(start).Take(length));
        }

        /// <summary>
        /// Yields the lengths of consecutive equal values, each length emitted when a different
        /// value arrives; false, false, true, true, false yields 2, then 2.
        /// </summary>
        private static IEnumerable<int> ExtractWindows<T>(IEnumerable<T> values)
        {
            T previous = default(T);
            int size = 0;
            foreach (T value in values)
            {
                if (object.Equals(value, previous))
                {
                    ++size;
                }
                else
                {
                    if (size > 0)
                    {
                        yield return size;
                        previous = value;
                        size = 1;
                    }
                }
            }
        }

        private void ProcessFrame(CaptureDevice captureDevice, int frameNumber, IList<HorizontalBeam> precomputedBeams)
        {
            bool isShowingImage = ImageContainer != null;

            // Pixels are written only when beams are painted for display, so the bitmap is locked
            // ReadWrite only when ImageContainer is set.
            using (NativeBitmap bitmap = new NativeBitmap(captureDevice, isShowingImage ? ImageLockMode.ReadWrite : ImageLockMode.ReadOnly))
            {
                // Each frame scans every fourth beam by index, rotating with the frame number:
                // frame 0 scans 0, 4, 8, 12, 16 and frame 1 scans 1, 5, 9, 13, 17. All 18 beams
                // are covered every four frames.
                int expectedRemainder = frameNumber % 4;
                List<EAN13Code> foundBarcodes = precomputedBeams
                    .Where((_, i) => i % 4 == expectedRemainder)
                    .Select(beam => DetectBarcodeAtBeam(bitmap, beam, isShowingImage))
                    .Where(c => c != null)
                    .ToList();
                // The event reports how many of the scanned beams decoded, along with the first of
                // those codes.
                if (foundBarcodes.Count > 0 && foundBarcodes.Distinct().Count() == foundBarcodes.Count && BarcodeDetected != null)
                {
                    BarcodeDetected(this, new BarcodeDetectedEventArgs(foundBarcodes.Count, foundBarcodes.First()));
                }

                if (isShowingImage)
                {
                    bitmap.Display(ImageContainer);
                }
            }
        }

        /// <summary>
        /// Eighteen full-width lines, each running from the first y at the left edge toward the
        /// second y at the right; together they span rows 120 to 360 and slant both ways.
        /// </summary>
        private IEnumerable<HorizontalBeam> LoadHorizontalBeams()
        {
            yield return new HorizontalBeam(imageWidth, 120, 200);
            yield return new HorizontalBeam(imageWidth, 140, 300);
            yield return new HorizontalBeam(imageWidth, 145, 150);
            yield return new HorizontalBeam(imageWidth, 160, 210);
            yield return new HorizontalBeam(imageWidth, 175, 275);
            yield return new HorizontalBeam(imageWidth, 180, 130);
            yield return new HorizontalBeam(imageWidth, 190, 240);
            yield return new HorizontalBeam(imageWidth, 220, 280);
            yield return new HorizontalBeam(imageWidth, 260, 140);
            yield return new HorizontalBeam(imageWidth, 265, 285);
            yield return new HorizontalBeam(imageWidth, 280, 245);
            yield return new HorizontalBeam(imageWidth, 290, 360);
            yield return new HorizontalBeam(imageWidth, 295, 270);
            yield return new HorizontalBeam(imageWidth, 320, 295);
            yield return new HorizontalBeam(imageWidth, 325, 180);
            yield return new HorizontalBeam(imageWidth, 335, 250);
            yield return new HorizontalBeam(imageWidth, 340, 330);
            yield return new HorizontalBeam(imageWidth, 355, 225);
        }
    }
}
