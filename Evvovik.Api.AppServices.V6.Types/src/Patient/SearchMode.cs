namespace Evvovik.Api.AppServices.V6.Types.Patient
{
	/// <summary>
	/// Search mode for query.
	/// </summary>
	public enum SearchMode
	{
		/// <summary>
		/// Matches patients with empty strings in specified text columns as wildcards.
		/// </summary>
		lax,

		/// <summary>
		/// Matches patients where specified text columns are identical to the values of the respective <see cref="QueryCondition"/>.
		/// </summary>
		strict,
	}
}
