namespace Evvovik.Api.AppServices.V6.Types.Media
{
	/// <summary>
	/// The jaw region to find a specific image
	/// </summary>
	public enum JawRegion
	{
		/// <summary>
		/// Jaw region unspecified
		/// </summary>
		UNSPECIFIED,

		/// <summary>
		/// The upper jaw, when plugged out mouth open from outside, we See upper teeth
		/// </summary>
		UPPER_JAW,

		/// <summary>
		/// The lower jaw, when plugged out mouth open from outside, we see LOWER teeth
		/// </summary>
		LOWER_JAW,

		/// <summary>
		/// Buccal region, cheek
		/// </summary>
		BUCCAL,

		/// <summary>
		/// Other region
		/// </summary>
		OTHER,
	}
}
