using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using SelteLor.CodeBase.WindowsFormsExtensions;

namespace SelteLor.Applications.Koala
{
	/// <summary>
	/// Represents an image with the native colors.
	/// </summary>
	public class NativeBitmap : INativeReadableBitmap, INativeWriteableBitmap, INativeReadWriteBitmap, IDisposable
	{
		#region Fields and Properties
		#region Instance
		#region Readonly Fields

		/// <summary>
		/// The bitmap stays locked from construction until Dispose, and every pixel accessor reads
		/// through bitmapData. Dispose must be called, or the bits stay locked.
		/// </summary>
		private readonly Bitmap bitmap;
		private readonly BitmapData bitmapData;
		private readonly int height;
		private readonly int width;
		#endregion
		#region Public Properties

		/// <summary>
		/// Gets the height of each <see cref="Image"/> that represents a frame.
		/// </summary>
		public int Height { get { return height; } }

		/// <summary>
		/// Gets the width of each <see cref="Image"/> that represents a frame.
		/// </summary>
		public int Width { get { return width; } }
		#endregion
		#endregion
		#endregion

		#region Constructors

		/// <summary>
		/// Creates a new instance of the <see cref="NativeBitmap"/>.
		/// </summary>
		/// <param name="image">An <see cref="Image"/> to extract the native colors from.</param>
		/// <param name="lockMode">The <see cref="ImageLockMode"/> for this image.</param>
		public NativeBitmap(Image image, ImageLockMode lockMode)
		{
			// Copying into a new Bitmap lets a 24-bit lock work on any source format and leaves
			// the caller's image untouched.
			bitmap = new Bitmap(image);

			// Pixels are always locked as 24bpp: three bytes per pixel, in blue, green, red order.
			bitmapData = bitmap.LockBits(image.FindRectangle(), lockMode, PixelFormat.Format24bppRgb);
			height = image.Height;
			width = image.Width;
		}

		/// <summary>
		/// Creates a new instance of the <see cref="NativeBitmap"/>.
		/// </summary>
		/// <param name="captureDevice">An <see cref="CaptureDevice"/> to extract the native colors from.</param>
		/// <param name="lockMode">The <see cref="ImageLockMode"/> for this image.</param>
		public NativeBitmap(CaptureDevice captureDevice, ImageLockMode lockMode)
		{
			// Size comes from the device, so a frame is Width by Height with rows of Stride bytes.
			height = captureDevice.Height;
			width = captureDevice.Width;

			IntPtr imagePtr = captureDevice.GetImage();

			// The bitmap owns its pixels. DirectShow RGB frames are stored bottom-up, so picture
			// row y is copied from device row height - 1 - y, giving top-down rows.
			bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
			bitmapData = bitmap.LockBits(bitmap.FindRectangle(), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
			unsafe
			{
				for (int y = 0; y < height; y++)
				{
					Buffer.MemoryCopy((byte*)imagePtr + ((height - 1 - y) * captureDevice.Stride), (byte*)bitmapData.Scan0 + (y * bitmapData.Stride), bitmapData.Stride, captureDevice.Stride);
				}
			}
			bitmap.UnlockBits(bitmapData);
			bitmapData = bitmap.LockBits(bitmap.FindRectangle(), lockMode, PixelFormat.Format24bppRgb);

			// The device buffer is no longer needed once its rows are copied.
			if (imagePtr != IntPtr.Zero)
			{
				System.Runtime.InteropServices.Marshal.FreeCoTaskMem(imagePtr);
				imagePtr = IntPtr.Zero;
			}
		}
		#endregion

		#region Methods
		#region Public Methods

		/// <summary>
		/// Updates the display with the native colors.
		/// </summary>
		public void Display(PictureBox pictureBox)
		{
			// A copy of the locked pixels is handed to the control, since a bitmap with locked bits
			// cannot be cloned; the copy keeps a working image after this wrapper is disposed.
			// InvokeIfRequired moves the assignment onto the UI thread.
			pictureBox.InvokeIfRequired(c =>
			{
				var image = new Bitmap(width, height, PixelFormat.Format24bppRgb);
				BitmapData imageData = image.LockBits(image.FindRectangle(), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
				unsafe
				{
					Buffer.MemoryCopy((void*)bitmapData.Scan0, (void*)imageData.Scan0, imageData.Stride * height, bitmapData.Stride * height);
				}
				image.UnlockBits(imageData);
				c.Image = image;
			});
		}

		/// <summary>
		/// Replaces a pixel with the desired color.
		/// </summary>
		/// <param name="x">X location of the pixel to replace.</param>
		/// <param name="y">Y location of the pixel to replace.</param>
		/// <param name="newColor">The new <see cref="NativeColor"/> value to replace this pixel with.</param>
		/// <returns>The original <see cref="NativeColor"/> of the pixel.</returns>
		public NativeColor ReplacePixel(int x, int y, NativeColor newColor)
		{
			unsafe
			{
				// Byte offset = x * 3 + y * stride. For example, with stride 1920, the pixel (2,
				// 1) begins at byte 1926. No bounds check is made: coordinates outside Width or
				// Height read or write outside the locked buffer.
				int pixelLocation = (x * 3) + (y * bitmapData.Stride);

				byte* ptr = (byte*)bitmapData.Scan0;
				// Memory order is B, G, R, so red sits at +2 and blue at +0.
				var originalColor = new NativeColor(ptr[pixelLocation + 2], ptr[pixelLocation + 1], ptr[pixelLocation]);
				ptr[pixelLocation + 2] = newColor.Red;
				ptr[pixelLocation + 1] = newColor.Green;
				ptr[pixelLocation] = newColor.Blue;

				return originalColor;
			}
		}

		/// <summary>
		/// Replaces a pixel with the desired color.
		/// </summary>
		/// <param name="point">The point of the pixel to replace.</param>
		/// <param name="newColor">The new <see cref="NativeColor"/> value to replace this pixel with.</param>
		/// <returns>The original <see cref="NativeColor"/> of the pixel.</returns>
		public NativeColor ReplacePixel(Point point, NativeColor newColor)
		{
			return this.ReplacePixel(point.X, point.Y, newColor);
		}

		/// <summary>
		/// Gets the red, green, and blue values of a pixel.
		/// </summary>
		/// <param name="x">X location of the pixel to get the colors from.</param>
		/// <param name="y">Y location of the pixel to get the colors from.</param>
		/// <returns>The <see cref="NativeColor"/> of the pixel.</returns>
		public NativeColor GetPixel(int x, int y)
		{
			// The same offset scheme and the same lack of a bounds check as in ReplacePixel.
			unsafe
			{
				int pixelLocation = (x * 3) + (y * bitmapData.Stride);

				byte* ptr = (byte*)bitmapData.Scan0;
				return new NativeColor(ptr[pixelLocation + 2], ptr[pixelLocation + 1], ptr[pixelLocation]);
			}
		}

		/// <summary>
		/// Gets the red, green, and blue values of a pixel.
		/// </summary>
		/// <param name="point">The point of the pixel to get the colors from.</param>
		/// <returns>The <see cref="NativeColor"/> of the pixel.</returns>
		public NativeColor GetPixel(Point point)
		{
			return this.GetPixel(point.X, point.Y);
		}

		/// <summary>
		/// Gets the red value of a pixel.
		/// </summary>
		/// <param name="x">X location of the pixel to get the red value from.</param>
		/// <param name="y">Y location of the pixel to get the red value from.</param>
		/// <returns>The red value of the pixel.</returns>
		public byte GetRed(int x, int y)
		{
			unsafe
			{
				int pixelLocation = (x * 3) + (y * bitmapData.Stride);

				byte* ptr = (byte*)bitmapData.Scan0;
				return ptr[pixelLocation + 2];
			}
		}

		/// <summary>
		/// Gets the red value of a pixel.
		/// </summary>
		/// <param name="point">The point of the pixel to get the red value from.</param>
		/// <returns>The red value of the pixel.</returns>
		public byte GetRed(Point point)
		{
			return this.GetRed(point.X, point.Y);
		}

		/// <summary>
		/// Gets the green value of a pixel.
		/// </summary>
		/// <param name="x">X location of the pixel to get the green value from.</param>
		/// <param name="y">Y location of the pixel to get the green value from.</param>
		/// <returns>The green value of the pixel.</returns>
		public byte GetGreen(int x, int y)
		{
			unsafe
			{
				int pixelLocation = (x * 3) + (y * bitmapData.Stride);

				byte* ptr = (byte*)bitmapData.Scan0;
				return ptr[pixelLocation + 1];
			}
		}

		/// <summary>
		/// Gets the green value of a pixel.
		/// </summary>
		/// <param name="point">The point of the pixel to get the green value from.</param>
		/// <returns>The green value of the pixel.</returns>
		public byte GetGreen(Point point)
		{
			return this.GetGreen(point.X, point.Y);
		}

		/// <summary>
		/// Gets the blue value of a pixel.
		/// </summary>
		/// <param name="x">X location of the pixel to get the blue value from.</param>
		/// <param name="y">Y location of the pixel to get the blue value from.</param>
		/// <returns>The blue value of the pixel.</returns>
		public byte GetBlue(int x, int y)
		{
			// Blue is the first byte of each 24bpp pixel, at offset +0.
			unsafe
			{
				int pixelLocation = (x * 3) + (y * bitmapData.Stride);

				byte* ptr = (byte*)bitmapData.Scan0;
				return ptr[pixelLocation];
			}
		}

		/// <summary>
		/// Gets the blue value of a pixel.
		/// </summary>
		/// <param name="point">The point of the pixel to get the blue value from.</param>
		/// <returns>The blue value of the pixel.</returns>
		public byte GetBlue(Point point)
		{
			return this.GetBlue(point.X, point.Y);
		}

		/// <summary>
		/// Sets a pixel to a specified <see cref="NativeColor"/>.
		/// </summary>
		/// <param name="x">X location of the pixel to set.</param>
		/// <param name="y">Y location of the pixel to set.</param>
		/// <param name="color">The <see cref="NativeColor"/> value to set the pixel to.</param>
		public void SetPixel(int x, int y, NativeColor color)
		{
			unsafe
			{
				int pixelLocation = (x * 3) + (y * bitmapData.Stride);

				byte* ptr = (byte*)bitmapData.Scan0;
				ptr[pixelLocation + 2] = color.Red;
				ptr[pixelLocation + 1] = color.Green;
				ptr[pixelLocation] = color.Blue;
			}
		}

		/// <summary>
		/// Sets the values a pixel to red, green, blue of certain intensities.  A value that is null will
		/// keep that color the same.
		/// </summary>
		/// <param name="x">X location of the pixel to set.</param>
		/// <param name="y">Y location of the pixel to set.</param>
		/// <param name="red">The new red value of the pixel, or null to avoid changing this value.</param>
		/// <param name="green">The new green value of the pixel, or null to avoid changing this value.</param>
		/// <param name="blue">The new blue value of the pixel, or null to avoid changing this value.</param>
		public void SetPixel(int x, int y, byte? red, byte? green, byte? blue)
		{
			// Each channel is written only when its value is not null, so a null leaves the
			// existing byte as it is.
			unsafe
			{
				int pixelLocation = (x * 3) + (y * bitmapData.Stride);

				byte* ptr = (byte*)bitmapData.Scan0;
				if (red != null)
				{
					ptr[pixelLocation + 2] = red.Value;
				}
				if (green != null)
				{
					ptr[pixelLocation + 1] = green.Value;
				}
				if (blue != null)
				{
					ptr[pixelLocation] = blue.Value;

				}
			}
		}

		/// <summary>
		/// Destroys the image and releases any resources associated with it.
		/// </summary>
		public void Dispose()
		{
			// The unlock must come before disposing the bitmap; with a write lock, the unlock is
			// what commits the edits.
			bitmap.UnlockBits(bitmapData);
			bitmap.Dispose();
		}
		#endregion
		#endregion
	}
}
