/*
 * Writes one pixel through GDI+ and locks the bitmap with NativeBitmap. It then checks reading by
 * point and by channel, partial writes, replacement and display in a PictureBox.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Xunit;

namespace SelteLor.Applications.Koala.Tests
{
    public class NativeBitmapTests
    {
        [Fact]
        public void ReadsWritesAndReplacesPixels()
        {
            using (var image = new Bitmap(4, 3, PixelFormat.Format24bppRgb))
            {
                // The pixel is set before locking, so the reads below check that NativeBitmap sees
                // what GDI+ wrote.
                image.SetPixel(1, 2, Color.FromArgb(10, 20, 30));
                using (var nativeBitmap = new NativeBitmap(image, ImageLockMode.ReadWrite))
                {
                    INativeReadWriteBitmap bitmap = nativeBitmap;
                    Assert.Equal(new NativeColor(10, 20, 30), bitmap.GetPixel(new Point(1, 2)));
                    Assert.Equal(10, bitmap.GetRed(1, 2));
                    Assert.Equal(20, bitmap.GetGreen(1, 2));
                    Assert.Equal(30, bitmap.GetBlue(1, 2));

                    // Null channels keep their value: red 10 and blue 30 stay, and green becomes
                    // 99.
                    bitmap.SetPixel(1, 2, null, 99, null);
                    Assert.Equal(new NativeColor(10, 99, 30), bitmap.GetPixel(1, 2));

                    // ReplacePixel returns the colour it overwrote, (10, 99, 30), and stores (1,
                    // 2, 3).
                    Assert.Equal(new NativeColor(10, 99, 30), bitmap.ReplacePixel(new Point(1, 2), new NativeColor(1, 2, 3)));
                    Assert.Equal(new NativeColor(1, 2, 3), bitmap.GetPixel(1, 2));

                    // The window shows the frame as it stands, edits included, while its bits are locked.
                    using (var pictureBox = new PictureBox())
                    {
                        nativeBitmap.Display(pictureBox);
                        Assert.Equal(Color.FromArgb(1, 2, 3), ((Bitmap)pictureBox.Image).GetPixel(1, 2));
                    }
                }
            }
        }
    }
}
