namespace Evvovik.Api.AppServices.V6.Types.Order
{
	/// <summary>
	/// Defines how a scan was treated by acquisition components of SIDEXIS.
	/// </summary>
	// ReSharper disable once InconsistentNaming
	public enum ScanMode
	{
		/// <summary>
		/// A standard scan.
		/// </summary>
		Standard = 0,

		/// <summary>
		/// A scan made by a authorized OEM partner.
		/// </summary>
		Oem = 1,

		/// <summary>
		/// A scan made by a service technician.
		/// </summary>
		Service = 2,

		/// <summary>
		/// A scan made by a service technician to provide the basis for further constancy checks.
		/// </summary>
		Acceptance = 3,

		/// <summary>
		/// A scan made by a service technician or dentist as a regular constancy check.
		/// </summary>
		Constancy = 4,

		/// <summary>
		/// A scan made by a service technician to provide the basis for further constancy checks.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1720:Identifiers should not contain type names")]
		Template = 5
	}
}
