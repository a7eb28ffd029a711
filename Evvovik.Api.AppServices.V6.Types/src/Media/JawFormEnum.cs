namespace Evvovik.Api.AppServices.V6.Types.Media
{
	/// <summary>
	/// Jaw shape used to arrange media dependend an a model
	/// </summary>
	public enum JawFormEnum
	{
		/// <summary>
		/// A medium jaw shape to be found in America, Asia and Europe
		/// </summary>
		Regular = 0,

		/// <summary>
		/// A less broad jaw shape which is predominantly found in Asia
		/// </summary>
		Pointed = 1,

		/// <summary>
		/// A broader jaw shape which is predominantly found in Europe and America
		/// </summary>
		Angular = 2
	}
}
