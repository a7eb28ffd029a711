namespace Evvovik.Api.AppServices.V6.Types.Media
{
	/// <summary>
	/// Undefined is 0 and is treated as CenterCenter; Stretch is used for legacy stitching.
	/// </summary>
	public enum Alignment2D
	{
		/// <summary>
		/// Undefined default setting is <see cref="CenterCenter"/>
		/// </summary>
		Undefined = 0,

		/// <summary>
		/// The upper left/north-west corner
		/// </summary>
		TopLeft,

		/// <summary>
		/// The middle/north part
		/// </summary>
		TopCenter,

		/// <summary>
		/// The upper right/north-east corner
		/// </summary>
		TopRight,

		/// <summary>
		/// the left/west side
		/// </summary>
		CenterLeft,

		/// <summary>
		/// The middle ob both dimensions
		/// </summary>
		CenterCenter,

		/// <summary>
		/// The right/east side
		/// </summary>
		CenterRight,

		/// <summary>
		/// the lower left/south-west corner
		/// </summary>
		BottomLeft,

		/// <summary>
		/// the middle/south side
		/// </summary>
		BottomCenter,

		/// <summary>
		/// The lower right/.south-east corner
		/// </summary>
		BottomRight,

		/// <summary>
		/// default setting for legacy stitching
		/// </summary>
		Stretch
	}

}
