using System.Diagnostics.CodeAnalysis;

namespace Evvovik.Api.AppServices.V6.Types.EntitySynchronisation
{
	/// <summary>
	/// Describes the type of a change operation.
	/// </summary>
	[SuppressMessage("Usage", "CA2201:Do not raise reserved exception types", Justification = "Enum member. No raising of an exception intended whatsoever.")]
	public enum ChangeOperationType
	{
		/// <summary>
		/// Undefined/unknown change created.
		/// </summary>
		Undefined = 0,

		/// <summary>
		/// Change created.
		/// </summary>
		[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Aptly named.")]
		Created = 1,

		/// <summary>
		/// Change updated.
		/// </summary>
		[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Aptly named.")]
		Updated = 2,

		/// <summary>
		/// Change deleted.
		/// </summary>
		[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Aptly named.")]
		Deleted = 3,
	}
}
