using System.Runtime.Serialization;

namespace Evvovik.Api.AppServices.V6.Types.Media
{
	/// <summary>
	/// Acquisition Type for historic purpose.
	/// 
	/// 
	/// During processing of media, codecs can change the classic take type from source media.
	/// One example is the construction of a bite wing picture using four acquired kV frames. Take a look into the "c:\{ProgramData}\Evvovik\SIDEXIS 4\Codecs\{version}" folder for detailed information on your codec system.
	/// </summary>
	public enum ClassicTakeType
	{
		/// <summary>
		/// Classic classic take type for intraoral x-rays
		/// </summary>
		[EnumMember(Value = "XI")]
		XrayIntraoral,

		/// <summary>
		/// Classic classic take type for any volume tomography
		/// </summary>
		[EnumMember(Value = "XV")]
		XrayVolume,

		/// <summary>
		/// Classic classic take type for extraoral ceph x-rays
		/// </summary>
		[EnumMember(Value = "XC")]
		XrayExtraoralCeph,

		/// <summary>
		/// Classic classic take type for panorama x-rays
		/// </summary>
		[EnumMember(Value = "XP")]
		XrayExtraoralPanorama,

		/// <summary>
		/// Classic classic take type for sagittal x-rays
		/// </summary>
		[EnumMember(Value = "XS")]
		XrayExtraoralSagital,
	}
}
