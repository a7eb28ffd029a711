namespace Evvovik.Api.AppServices.V6.Types.RemoteLogging
{
	/// <summary>
	/// Defines the severity of a log message.
	/// </summary>
	public enum RemoteLoggingSeverity
	{
		/// <summary>
		/// Undefined severity
		/// </summary>
		Undefined = 0,

		/// <summary>
		///  Debug severity
		/// </summary>
		Debug = 1,

		/// <summary>
		///  Information severity
		/// </summary>
		Info = 2,

		/// <summary>
		///  Warning severity
		/// </summary>
		Warn = 3,

		/// <summary>
		///  Error severity
		/// </summary>
		Error = 4,
	}
}
