using System.Diagnostics.CodeAnalysis;

namespace Evvovik.Api.AppServices.V6.Types.Device
{
	/// <summary>
	/// Different scan modes supported by the device.
	/// </summary>
	[SuppressMessage("Usage", "CA2201:Do not raise reserved exception types", Justification = "Naming rule")]
	public enum ScanMode
	{
		/// <summary>
		/// Standard allows the device standard acqusition tasks.
		/// </summary>
		[SuppressMessage("Maintainability", "CA1500:Variable names should not match field names", Justification = "Not a field member.")]
		Standard,

		/// <summary>
		/// OEM scan mode allows the device to do every catched task.
		/// </summary>
		Oem
	}
}
