namespace SelteLor.Applications.Koala
{
	/// <summary>
	/// An image with native colors that can be written to.
	/// </summary>
	public interface INativeWriteableBitmap : INativeBitmap
	{
		/// <summary>
		/// Sets a pixel to a specified <see cref="NativeColor"/>.
		/// </summary>
		/// <param name="x">X location of the pixel to set.</param>
		/// <param name="y">Y location of the pixel to set.</param>
		/// <param name="color">The <see cref="NativeColor"/> value to set the pixel to.</param>
		void SetPixel(int x, int y, NativeColor color);

		/// <summary>
		/// Sets the values a pixel to red, green, blue of certain intensities.  A value that is null will
		/// keep that color the same.
		/// </summary>
		/// <param name="x">X location of the pixel to set.</param>
		/// <param name="y">Y location of the pixel to set.</param>
		/// <param name="red">The new red value of the pixel, or null to avoid changing this value.</param>
		/// <param name="green">The new green value of the pixel, or null to avoid changing this value.</param>
		/// <param name="blue">The new blue value of the pixel, or null to avoid changing this value.</param>
		void SetPixel(int x, int y, byte? red, byte? green, byte? blue);
	}
}
