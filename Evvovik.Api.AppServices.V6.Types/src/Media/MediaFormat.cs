namespace Evvovik.Api.AppServices.V6.Types.Media
{
	/// <summary>
	/// Describes a format of media.
	/// </summary>
	public enum MediaFormat
	{
		/// <summary>
		/// Preview format.
		/// </summary>
		preview,

		/// <summary>
		/// PNG format.
		/// </summary>
		png,

		/// <summary>
		/// Filtered PNG format.
		/// </summary>
		filteredpng,

		/// <summary>
		/// JPEG format.
		/// </summary>
		jpg,

		/// <summary>
		/// TIFF format.
		/// </summary>
		tiff,

		/// <summary>
		/// basic volume format.
		/// </summary>
		genericvolume,

		/// <summary>
		/// STL
		/// </summary>
		stl
	}
}
