namespace Evvovik.Api.AppServices.V6.Types.QualityCheck.Query
{
	/// <summary>
	/// Defines the type of a quality check.
	/// </summary>
	public enum QualityCheckType
	{
		/// <summary>
		/// Defines an acceptance quality check.
		/// </summary>
		Acceptance,

		/// <summary>
		/// Defines a constancy quality check.
		/// </summary>
		Constancy,
	}
}
