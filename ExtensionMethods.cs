using System.Drawing;

namespace SelteLor.Applications.Koala
{
	/// <summary>
	/// Extension helpers for System.Drawing images used by the bitmap wrappers.
	/// </summary>
	internal static class ExtensionMethods
	{
		#region Methods
		#region Public Methods

		/// <summary>
		/// Finds the rectangle created by an <see cref="Image"/>.
		/// </summary>
		/// <param name="image"></param>
		/// <returns>A <see cref="Rectangle"/> representing the area of an <see cref="Image"/>.</returns>
		public static Rectangle FindRectangle(this Image image)
		{
			// The rectangle always starts at the origin, so locking it covers the whole image.
			return new Rectangle(0, 0, image.Width, image.Height);
		}
		#endregion
		#endregion
	}
}
