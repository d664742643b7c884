using System.Drawing;
using System.Windows.Forms;

namespace SelteLor.Applications.Koala
{
	/// <summary>
	/// Represents a bitmap that works with the native colors of the device.
	/// </summary>
	public interface INativeBitmap
	{
		/// <summary>
		/// Gets the height of the <see cref="Image"/>.
		/// </summary>
		int Height { get; }

		/// <summary>
		/// Gets the width of the <see cref="Image"/>.
		/// </summary>
		int Width { get; }

		/// <summary>
		/// Updates the display with the native colors.
		/// </summary>
		/// <param name="pictureBox">The <see cref="PictureBox"/> to display the <see cref="Image"/> on.</param>
		void Display(PictureBox pictureBox);
	}
}
