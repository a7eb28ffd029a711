using System;
using System.Diagnostics.CodeAnalysis;

namespace Evvovik.Api.AppServices.V6.Types.EntitySynchronisation
{
	/// <summary>
	/// Describes the type of a change operation.
	/// </summary>
	[Flags]
	[SuppressMessage(
		"Usage",
		"CA2201:Do not raise reserved exception types",
		Justification = "Enum member. No raising of an exception intended whatsoever.")]
	public enum AvailableTypes
	{
		/// <summary>
		/// A patient data object.
		/// </summary>
		[SuppressMessage(
			"Style",
			"IDE1006:Naming Styles",
			Justification = "Aptly named.")]
		Patient = 1 << 0,

		/// <summary>
		/// A media object.
		/// </summary>
		[SuppressMessage(
			"Style",
			"IDE1006:Naming Styles",
			Justification = "Aptly named.")]
		MediaBase = 1 << 1,

		/// <summary>
		/// An order object.
		/// </summary>
		[SuppressMessage(
			"Style",
			"IDE1006:Naming Styles",
			Justification = "Aptly named.")]
		Order = 3,
		
		/// <summary>
		/// A finding object.
		/// </summary>
		[SuppressMessage(
			"Style",
			"IDE1006:Naming Styles",
			Justification = "Aptly named.")]
		Finding = 4,

		/// <summary>
		/// Undefined/unknown type.
		/// </summary>
		[SuppressMessage(
			"Style",
			"IDE1006:Naming Styles",
			Justification = "Aptly named.")]
		Undefined = 1 << 28,
	}
}
