using System.Drawing;
using System.Diagnostics.Contracts;

namespace SelteLor.Applications.Koala
{
	/// <summary>
	/// An image whose colors can be read.
	/// </summary>
	public interface INativeReadableBitmap : INativeBitmap
	{
		/// <summary>
		/// Gets the red, green, and blue values of a pixel.
		/// </summary>
		/// <param name="x">X location of the pixel to get the colors from.</param>
		/// <param name="y">Y location of the pixel to get the colors from.</param>
		/// <returns>The <see cref="NativeColor"/> of the pixel.</returns>
		[Pure()]
		NativeColor GetPixel(int x, int y);

		/// <summary>
		/// Gets the red, green, and blue values of a pixel.
		/// </summary>
		/// <param name="point">The point of the pixel to get the colors from.</param>
		/// <returns>The <see cref="NativeColor"/> of the pixel.</returns>
		[Pure()]
		NativeColor GetPixel(Point point);

		/// <summary>
		/// Gets the red value of a pixel.
		/// </summary>
		/// <param name="x">X location of the pixel to get the red value from.</param>
		/// <param name="y">Y location of the pixel to get the red value from.</param>
		/// <returns>The red value of the pixel.</returns>
		[Pure()]
		byte GetRed(int x, int y);

		/// <summary>
		/// Gets the red value of a pixel.
		/// </summary>
		/// <param name="point">The point of the pixel to get the red value from.</param>
		/// <returns>The red value of the pixel.</returns>
		[Pure()]
		byte GetRed(Point point);

		/// <summary>
		/// Gets the green value of a pixel.
		/// </summary>
		/// <param name="x">X location of the pixel to get the green value from.</param>
		/// <param name="y">Y location of the pixel to get the green value from.</param>
		/// <returns>The green value of the pixel.</returns>
		[Pure()]
		byte GetGreen(int x, int y);

		/// <summary>
		/// Gets the green value of a pixel.
		/// </summary>
		/// <param name="point">The point of the pixel to get the green value from.</param>
		/// <returns>The green value of the pixel.</returns>
		[Pure()]
		byte GetGreen(Point point);

		/// <summary>
		/// Gets the blue value of a pixel.
		/// </summary>
		/// <param name="x">X location of the pixel to get the blue value from.</param>
		/// <param name="y">Y location of the pixel to get the blue value from.</param>
		/// <returns>The blue value of the pixel.</returns>
		[Pure()]
		byte GetBlue(int x, int y);

		/// <summary>
		/// Gets the blue value of a pixel.
		/// </summary>
		/// <param name="point">The point of the pixel to get the blue value from.</param>
		/// <returns>The blue value of the pixel.</returns>
		[Pure()]
		byte GetBlue(Point point);
	}
}
