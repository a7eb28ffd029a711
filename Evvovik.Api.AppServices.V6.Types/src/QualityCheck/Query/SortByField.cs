namespace Evvovik.Api.AppServices.V6.Types.QualityCheck.Query
{
	/// <summary>
	/// Defines possible values to sort the results by.
	/// </summary>
	public enum SortByField
    {
        /// <summary>
        /// Sorts results by its creation date
        /// </summary>
        CreationDate
    }
}
