using System.Diagnostics.CodeAnalysis;

namespace Evvovik.Api.AppServices.V6.Types.EntitySynchronisation
{
	/// <summary>
	/// Defines the authentication method used for the Sidexis Api calls.
	/// </summary>
	[SuppressMessage("Usage", "CA2201:Do not raise reserved exception types", Justification = "Enum member. No raising of an exception intended whatsoever.")]
	public enum CallbackAuthenticationMethod
	{
		/// <summary>
		/// No authentication method (e.g. when running a callback API on a server application)
		/// </summary>
		// ReSharper disable once InconsistentNaming
		None,

		/// <summary>
		/// Classic basic authentication with a user name and password as base-64 encoded message.
		/// </summary>
		Basic
	}
}
