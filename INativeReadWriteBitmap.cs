using System.Drawing;

namespace SelteLor.Applications.Koala
{
	/// <summary>
	/// Represents an image that can be read and written to.
	/// </summary>
	public interface INativeReadWriteBitmap : INativeReadableBitmap, INativeWriteableBitmap, INativeBitmap
	{
		/// <summary>
		/// Replaces a pixel with the desired color.
		/// </summary>
		/// <param name="x">X location of the pixel to replace.</param>
		/// <param name="y">Y location of the pixel to replace.</param>
		/// <param name="newColor">The new <see cref="NativeColor"/> value to replace this pixel with.</param>
		/// <returns>The original <see cref="NativeColor"/> of the pixel.</returns>
		NativeColor ReplacePixel(int x, int y, NativeColor newColor);

		/// <summary>
		/// Replaces a pixel with the desired color.
		/// </summary>
		/// <param name="point">The point of the pixel to replace.</param>
		/// <param name="newColor">The new <see cref="NativeColor"/> value to replace this pixel with.</param>
		/// <returns>The original <see cref="NativeColor"/> of the pixel.</returns>
		NativeColor ReplacePixel(Point point, NativeColor newColor);
	}
}
