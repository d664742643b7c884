using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace SelteLor.Applications.Koala
{
	/// <summary>
	/// The exception that is thrown when a device was not recognized.
	/// </summary>
	[Serializable()]
	public class DeviceNotFoundException : Exception
	{
		#region Constructors

		/// <summary>
		/// Creates a new instance of the <see cref="DeviceNotFoundException"/>.
		/// </summary>
		public DeviceNotFoundException() : base() { }

		/// <summary>
		/// Creates a new instance of the <see cref="DeviceNotFoundException"/> with the specified message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public DeviceNotFoundException(string message) : base(message) { }

		/// <summary>
		/// Creates a new instance of the <see cref="DeviceNotFoundException"/> with the specified message and 
		/// a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="inner">The exception that is the cause of the current exception.</param>
		public DeviceNotFoundException(string message, Exception inner) : base(message, inner) { }

		/// <summary>
		/// Creates a new instance of the <see cref="DeviceNotFoundException"/>.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
		protected DeviceNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
		#endregion

		#region Methods
		#region Public Methods

		/// <summary>
		/// Overriding with the serialization demand keeps the permission check on this type; there
		/// are no extra fields, so the base data is all that needs storing.
		/// </summary>
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		[ExcludeFromCodeCoverage()]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Only base exception state is written, which matches the protected deserialization
			// constructor.
			base.GetObjectData(info, context);
		}
		#endregion
		#endregion
	}
}
