namespace Evvovik.Api.AppServices.V6.Types.Media
{
	/// <summary>
	/// The temple width
	/// </summary>
	public enum TempleWidthEnum
	{
		/// <summary>
		/// templeWidth is  small
		/// </summary>
		Small,

		/// <summary>
		/// templeWidth is medium
		/// </summary>
		Medium,

		/// <summary>
		/// templeWidth is Large
		/// </summary>
		Large,
	}
}
