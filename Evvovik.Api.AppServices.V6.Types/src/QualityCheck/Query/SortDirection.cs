namespace Evvovik.Api.AppServices.V6.Types.QualityCheck.Query
{
	/// <summary>
	/// Defines the direction the results are sorted in.
	/// </summary>
	public enum SortDirection
	{
		/// <summary>
		/// Results are sorted in ascending order.
		/// </summary>
		Ascending,

		/// <summary>
		/// Results are sorted in descending order.
		/// </summary>
		Descending
	}
}
