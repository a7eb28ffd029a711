namespace Evvovik.Api.AppServices.V6.Types.Patient
{
	/// <summary>
	/// Search order of query.
	/// </summary>
	public enum SearchOrder
	{
		/// <summary>
		/// Ascending order.
		/// </summary>
		asc,

		/// <summary>
		/// Descending order.
		/// </summary>
		desc
	}
}
