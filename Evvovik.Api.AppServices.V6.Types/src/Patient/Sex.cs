namespace Evvovik.Api.AppServices.V6.Types.Patient
{
	/// <summary>
	/// The sex (or gender) of the patient.
	/// </summary>
	public enum Sex
	{
		/// <summary>
		/// Default case for unknown values.
		/// 
		/// <remarks>
		/// Value 0 is magic and should never be changed because C++ code bases will rely on this value.
		/// </remarks>
		/// 
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// The patient has been born a boy.
		/// </summary>
		Male = 1,

		/// <summary>
		/// The patient has been born a girl.
		/// </summary>
		Female = 2,
		
		/// <summary>
		/// Indicates a third or different gender.
		/// </summary>
		Diverse = 3,
	}
}
