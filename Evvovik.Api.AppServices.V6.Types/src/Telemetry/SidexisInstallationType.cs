using System;

namespace Evvovik.Api.AppServices.V6.Types.Telemetry
{
	/// <summary>
	/// Describes the SIDEXIS installation type / configuration.
	/// </summary>
	[Flags]
	public enum SidexisInstallationType
	{
		/// <summary>
		/// Unknown
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// Installation on a server
		/// </summary>
		Server = 1 << 0,

		/// <summary>
		/// Installation on a client
		/// </summary>
		Client = 1 << 1,

		/// <summary>
		/// All-In-One installation of server and client
		/// </summary>
		AllInOne = Server | Client
	}
}
