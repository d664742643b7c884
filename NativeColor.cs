using System.Drawing;

namespace SelteLor.Applications.Koala
{
	/// <summary>
	/// Represents the native colors used by the device.
	/// </summary>
	public struct NativeColor
	{
		#region Fields and Properties
		#region Instance
		#region Public Fields

		/// <summary>
		/// Immutable by design; a change of colour means building a new value.
		/// </summary>
		private readonly byte red;
		private readonly byte green;
		private readonly byte blue;

		#endregion
		#region Public Properties

		/// <summary>
		/// Gets the red amount of this color.
		/// </summary>
		public byte Red { get { return red; } }

		/// <summary>
		/// Gets the green amount of this color.
		/// </summary>
		public byte Green { get { return green; } }

		/// <summary>
		/// Gets the blue amount of this color.
		/// </summary>
		public byte Blue { get { return blue; } }
		#endregion
		#endregion
		#endregion

		#region Constructors

		/// <summary>
		/// Creates a new instance of the <see cref="NativeColor"/>.
		/// </summary>
		/// <param name="red">The red amount of this pixel.</param>
		/// <param name="green">The green amount of this pixel.</param>
		/// <param name="blue">The blue amount of this pixel.</param>
		public NativeColor(byte red, byte green, byte blue)
		{
			// Channels are stored in red, green, blue order, while NativeBitmap reads them from
			// memory in blue, green, red order.
			this.red = red;
			this.green = green;
			this.blue = blue;
		}
		#endregion

		#region Methods
		#region Public Methods
		#region Implicit Operator Constructors

		/// <summary>
		/// Converts a <see cref="NativeColor"/> to a <see cref="Color"/>.
		/// </summary>
		public static implicit operator Color(NativeColor native)
		{
			// Alpha is always opaque (255) here, because NativeColor has no alpha channel.
			return Color.FromArgb(native.Red, native.Green, native.Blue);
		}

		/// <summary>
		/// Converts a <see cref="Color"/> to a <see cref="NativeColor"/>.
		/// </summary>
		public static implicit operator NativeColor(Color color)
		{
			// Alpha is dropped, so converting a translucent Color and back gives an opaque one.
			return new NativeColor(color.R, color.G, color.B);
		}
		#endregion
		#endregion
		#endregion
	}
}
