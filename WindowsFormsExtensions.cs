using System;
using System.Windows.Forms;

namespace SelteLor.CodeBase.WindowsFormsExtensions
{
	/// <summary>
	/// Extension helpers for Windows Forms controls.
	/// </summary>
	public static class WindowsFormsExtensions
	{
		#region Methods
		#region Public Methods

		/// <summary>
		/// Runs an action on the thread that owns the control, waiting for it to finish.
		/// </summary>
		/// <param name="control">The control the action works on.</param>
		/// <param name="action">The action to run.</param>
		public static void InvokeIfRequired<T>(this T control, Action<T> action) where T : Control
		{
			if (control.InvokeRequired)
			{
				control.Invoke(action, control);
			}
			else
			{
				action(control);
			}
		}
		#endregion
		#endregion
	}
}
